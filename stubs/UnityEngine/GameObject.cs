// Stand-in for the Unity engine's GameObject: components, activation (Unity 3/4 style `active`,
// SetActive, SetActiveRecursively), Find by name or path, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelf = true;
        [NonSerialized] internal bool inScene;
        [NonSerialized] internal bool keepOnLoad;
        Transform _transform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _transform = new Transform();
            _transform.Attach(this);
            components.Add(_transform);
            if (inScene) AttachToScene();
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeInHierarchy { get { return activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>Unity 3/4 shortcut: reads whether the object is active in the hierarchy; setting it is SetActive.</summary>
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            var before = Subtree().ToDictionary(g => g, g => g.activeInHierarchy);
            activeSelf = value;
            Lifecycle.ActiveChanged(before);
        }

        public void SetActiveRecursively(bool state)
        {
            var before = Subtree().ToDictionary(g => g, g => g.activeInHierarchy);
            foreach (var g in before.Keys) g.activeSelf = state;
            Lifecycle.ActiveChanged(before);
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (var child in _transform.children.ToList())
                foreach (var g in child.gameObject.Subtree()) yield return g;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(string className)
        {
            return AddComponent(Lifecycle.FindType(className) ?? throw new ArgumentException("No component type " + className));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { req.m_Type0, req.m_Type1 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (inScene) Lifecycle.Added(c);
            return c;
        }

        public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Components are searched even when this object is inactive, unlike Unity, which sends
            // no messages to inactive objects.
            foreach (var c in components.OfType<MonoBehaviour>().ToList())
            {
                var method = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
                    .OrderByDescending(m => m.GetParameters().Length == (value == null ? 0 : 1)).FirstOrDefault();
                if (method == null) continue;
                received = true;
                Lifecycle.Invoke(c, method, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in EngineHook.SceneObjects.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineHook.SceneObjects.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
        }

        /// <summary>Copies this hierarchy (objects and empty components of the same types) for Instantiate.</summary>
        internal GameObject CloneTree(Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(name, false) { tag = tag, layer = layer, activeSelf = activeSelf };
            map[this] = copy;
            map[_transform] = copy._transform;
            foreach (var c in components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
            }
            copy._transform.SetParentRaw(parent);
            copy._transform.localPosition = _transform.localPosition;
            copy._transform.localRotation = _transform.localRotation;
            copy._transform.localScale = _transform.localScale;
            foreach (var child in _transform.children.ToList())
                child.gameObject.CloneTree(copy._transform, map);
            return copy;
        }

        /// <summary>Puts this hierarchy into the running scene: Awake and OnEnable run for what is active.</summary>
        internal void AttachToScene()
        {
            var all = Subtree().ToList();
            foreach (var g in all) { g.inScene = true; EngineHook.SceneObjects.Add(g); }
            foreach (var g in all)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.components.ToList()) Lifecycle.Added(c);
        }
    }
}
