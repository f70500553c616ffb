// Stand-in for the Unity engine's message dispatch: Awake, OnEnable, Start, Update, LateUpdate,
// FixedUpdate, OnDisable, OnDestroy and OnApplicationQuit, called by name on MonoBehaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Lifecycle
    {
        static bool scriptsLoaded;

        /// <summary>Loads the script assemblies beside the build, as the engine loads the game's scripts.</summary>
        static void LoadScriptAssemblies()
        {
            if (scriptsLoaded) return;
            scriptsLoaded = true;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (var dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                if (!loaded.Contains(System.IO.Path.GetFileNameWithoutExtension(dll)))
                    try { Assembly.LoadFrom(dll); } catch (Exception) { }
        }

        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public static MethodInfo Message(Type type, string name)
        {
            if (Messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return Messages[(type, name)] = m;
        }

        /// <summary>Calls a message if the behaviour has it; an exception is logged, as the engine does.</summary>
        public static object Send(Component c, string name)
        {
            var m = c is MonoBehaviour ? Message(c.GetType(), name) : null;
            return m == null ? null : Invoke(c, m, null);
        }

        public static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// <summary>A component now in the scene: Awake and OnEnable if its object is active.</summary>
        public static void Added(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour mb) EngineHook.Behaviours.Add(mb);
                Send(c, "Awake");
            }
            bool enabling = c is Behaviour b ? b.enabledSelf && !b.enabledState : !c.enabledState;
            if (!enabling || c.destroyed || !c.gameObject.activeInHierarchy) return;
            c.enabledState = true;
            Send(c, "OnEnable");
            if (c is IAutoPlay auto) auto.AutoPlay();
        }

        public static void Disabled(Component c)
        {
            if (!c.enabledState) return;
            c.enabledState = false;
            Send(c, "OnDisable");
        }

        public static void EnabledChanged(Behaviour b)
        {
            if (b.enabledSelf) Added(b);
            else Disabled(b);
        }

        public static void ActiveChanged(Dictionary<GameObject, bool> before)
        {
            foreach (var pair in before)
            {
                var g = pair.Key;
                if (!g.inScene || g.destroyed || g.activeInHierarchy == pair.Value) continue;
                foreach (var c in g.components.ToList())
                {
                    if (g.activeInHierarchy) Added(c);
                    else
                    {
                        Disabled(c);
                        if (c is MonoBehaviour mb) EngineHook.StopCoroutines(mb);
                    }
                }
            }
        }

        public static Type FindType(string name)
        {
            if (Types.TryGetValue(name, out var type)) return type;
            LoadScriptAssemblies();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            type = assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                ?? typeof(Object).Assembly.GetType("UnityEngine." + name)
                ?? assemblies.SelectMany(a =>
                {
                    try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                }).FirstOrDefault(t => t.Name == name && !t.IsNested);
            return Types[name] = type;
        }
    }
}
