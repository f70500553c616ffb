using UnityEngine;

namespace Core.Utility {
    public static class Components {
        /// <summary>Logs an error when more than one active instance of a singleton component exists.</summary>
        public static void ShowErrorOnMultipleInstances<T>(T instance) where T : Component {
            if (Object.FindObjectsOfType(typeof(T)).Length > 1)
                Debug.LogError("More than one " + typeof(T).Name + " exists (" + instance.name + ").");
        }

        /// <summary>Makes a new GameObject of the given name under parent, with a T added.</summary>
        public static T CreateComponent<T>(string gameObjectName, Transform parent) where T : Component {
            var gameObject = new GameObject(gameObjectName);
            gameObject.transform.parent = parent;
            return gameObject.AddComponent<T>();
        }
    }
}
