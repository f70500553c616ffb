// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the component lookups,
// the Unity 4 shortcut properties, enabling, and MonoBehaviour coroutines.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] GameObject _gameObject;
        [NonSerialized] internal bool awoken, enabledState, started;

        internal void Attach(GameObject owner) { _gameObject = owner; }

        public GameObject gameObject { get { return _gameObject; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
        public Transform transform { get { return _gameObject.transform; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledSelf = true;

        public bool enabled
        {
            get { return enabledSelf; }
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (gameObject != null && gameObject.inScene) Lifecycle.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The coroutine runs at once up to its first yield, as in Unity. Any yielded value other
        /// than WaitForSeconds or another coroutine waits only until after Update of the next
        /// frame, unlike Unity, where WaitForFixedUpdate and WaitForEndOfFrame resume at those
        /// points of the frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHook.StartCoroutine(this, routine); }
        public void StopAllCoroutines() { EngineHook.StopCoroutines(this); }
        public bool useGUILayout { get; set; }

        public static void print(object message) { Debug.Log(message); }
    }
}
