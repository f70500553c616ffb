// The hook of the engine stand-in: the host and the tests drive the stand-in through this class
// (scene table, load a scene, step frames, set input, persistent folder, platform, language).
// It also holds the engine's running state: scene objects, behaviours, coroutines, pending destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHook
    {
        /// <summary>The fixed step of a frame, in seconds.</summary>
        public const float FrameStep = 1f / 60f;

        /// <summary>Scene name to the prefab paths (under Resources) that loading the scene instantiates.</summary>
        public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>();

        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> Destroys = new List<(Object, float)>();
        static readonly List<Routine> Routines = new List<Routine>();
        static readonly List<(string name, bool additive)> PendingLoads = new List<(string, bool)>();

        public static string PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "persistent");
        public static RuntimePlatform Platform = RuntimePlatform.WindowsPlayer;
        public static SystemLanguage Language = SystemLanguage.English;
        public static bool QuitRequested;
        public static int FrameCount { get; private set; }

        /// <summary>Every log line, as (text, type); the host prints them, tests can read them.</summary>
        public static event Action<string, LogType> Logged;
        internal static void Log(string text, LogType type) { Logged?.Invoke(text, type); }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
        public static void SetAxis(string name, float value) { Input.axes[name] = value; }
        public static void SetButton(string name, bool held) { Set(Input.buttons, name, held); }
        public static void SetKey(KeyCode key, bool held) { Set(Input.keys, key, held); }
        public static void SetMouse(Vector3 position, bool button0) { Input.mouse = position; SetKey(KeyCode.Mouse0, button0); }
        static void Set<T>(HashSet<T> set, T item, bool on) { if (on) set.Add(item); else set.Remove(item); }

        /// <summary>Loads a scene at once, as the first scene of the build is loaded.</summary>
        public static void LoadScene(string name, bool additive = false)
        {
            if (!Scenes.TryGetValue(name, out var prefabs))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (!additive)
                foreach (var g in SceneObjects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
                    DestroyNow(g);
            Application.loadedLevelName = name;
            foreach (var path in prefabs)
            {
                // A scene here is a list of prefabs loaded from Resources and instantiated in
                // order, unlike Unity, which loads the objects saved in the scene itself.
                var prefab = Resources.Load(path) as GameObject;
                if (prefab == null) { Debug.LogError("Scene " + name + ": no prefab " + path); continue; }
                var go = (GameObject)Object.Instantiate(prefab);
                go.name = prefab.name;
            }
        }

        internal static void RequestLoad(string name, bool additive) { PendingLoads.Add((name, additive)); }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, destroys, level loads.</summary>
        public static void Step()
        {
            // Every frame advances time by the same FrameStep (1/60 s), unlike Unity, where a
            // frame's time is the real time it took.
            Time.Advance(FrameStep);
            foreach (var mb in Live())
                if (!mb.started && mb.enabledState)
                {
                    mb.started = true;
                    if (Lifecycle.Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
                }
            // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
            // more times per frame to keep pace with its fixed timestep.
            foreach (var mb in Live()) if (mb.started && mb.enabledState && !mb.destroyed) Lifecycle.Send(mb, "FixedUpdate");
            foreach (var mb in Live()) if (mb.started && mb.enabledState && !mb.destroyed) Lifecycle.Send(mb, "Update");
            foreach (var r in Routines.ToList()) if (r.lastFrame != FrameCount) r.Resume();
            foreach (var mb in Live()) if (mb.started && mb.enabledState && !mb.destroyed) Lifecycle.Send(mb, "LateUpdate");
            foreach (var d in Destroys.Where(d => d.at <= Time.time).ToList())
            {
                Destroys.Remove(d);
                DestroyNow(d.obj);
            }
            var loads = PendingLoads.ToList();
            PendingLoads.Clear();
            foreach (var (name, additive) in loads) LoadScene(name, additive);
            Input.EndFrame();
            FrameCount++;
        }

        static List<MonoBehaviour> Live()
        {
            Behaviours.RemoveAll(b => b.destroyed);
            return Behaviours.ToList();
        }

        /// <summary>The end of the program: OnApplicationQuit on every behaviour, as the engine does on closing.</summary>
        public static void Quit()
        {
            foreach (var mb in Live()) Lifecycle.Send(mb, "OnApplicationQuit");
        }

        /// <summary>Empties the scene and the engine's state (for tests that start over).</summary>
        public static void Reset()
        {
            foreach (var g in SceneObjects.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            SceneObjects.Clear();
            Behaviours.Clear();
            Destroys.Clear();
            Routines.Clear();
            PendingLoads.Clear();
            Input.axes.Clear(); Input.buttons.Clear(); Input.keys.Clear(); Input.EndFrame();
            Application.logCallback = null;
            QuitRequested = false;
            Time.Reset();
            Random.seed = 0;
        }

        internal static void ScheduleDestroy(Object obj, float at) { Destroys.Add((obj, at)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (var o in g.Subtree().ToList())
                {
                    foreach (var c in o.components.ToList()) DestroyComponent(c);
                    o.destroyed = true;
                    SceneObjects.Remove(o);
                }
                g.transform.SetParentRaw(null);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Lifecycle.Disabled(c);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (mb.awoken) Lifecycle.Send(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner, body = routine };
            Routines.Add(r);
            r.Resume();
            return r;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var r in Routines.Where(r => r.owner == (object)owner).ToList()) { r.done = true; Routines.Remove(r); }
        }

        /// <summary>A Unity coroutine: resumes after Update each frame once what it yielded is over.</summary>
        sealed class Routine : Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int lastFrame = -1;
            object waitingFor;
            float wakeAt;

            public void Resume()
            {
                if (done) return;
                if (owner.destroyed || !owner.gameObject.activeInHierarchy) { Finish(); return; }
                if (Time.time < wakeAt) return;
                if (waitingFor is Coroutine c && !c.done) return;
                lastFrame = FrameCount;
                bool more;
                try { more = body.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (!more) { Finish(); return; }
                waitingFor = body.Current;
                wakeAt = body.Current is WaitForSeconds s ? Time.time + s.Seconds : 0f;
            }

            void Finish() { done = true; Routines.Remove(this); }
        }
    }
}
