/*
 * Lazily creates a single GameObject with this component, kept across scene loads, the first time
 * a listener is added. Unity's OnApplicationQuit then calls every added delegate.
 */
using UnityEngine;

/// <summary>Calls its listeners when the application quits.</summary>
public class QuitListener : MonoBehaviour {
    public delegate void OnQuitFunc();

    private static QuitListener instance;
    private OnQuitFunc listeners;

    private static QuitListener Instance {
        get {
            if (instance == null) {
                instance = new GameObject("QuitListener").AddComponent<QuitListener>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    public static void AddListener(OnQuitFunc listener) {
        Instance.listeners += listener;
    }

    public static void RemoveListener(OnQuitFunc listener) {
        // Removal checks the field, not Instance, so it never creates the object.
        if (instance != null) {
            instance.listeners -= listener;
        }
    }

    private void OnApplicationQuit() {
        if (listeners != null) {
            listeners();
        }
    }
}
