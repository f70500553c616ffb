// Stand-in for the Unity engine's Application and Debug: scene loading through the hook's scene
// table, the persistent data folder, platform and language as the hook sets them, logging.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback logCallback;

        public static string persistentDataPath
        {
            get { System.IO.Directory.CreateDirectory(EngineHook.PersistentDataPath); return EngineHook.PersistentDataPath; }
        }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static RuntimePlatform platform { get { return EngineHook.Platform; } }
        public static SystemLanguage systemLanguage { get { return EngineHook.Language; } }
        /// <summary>
        /// isEditor is always false and isPlaying always true here, unlike Unity, where they are
        /// true in the editor and false in edit mode respectively.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string loadedLevelName { get; internal set; } = "";
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void LoadLevel(string name) { EngineHook.RequestLoad(name, false); }
        public static void LoadLevelAdditive(string name) { EngineHook.RequestLoad(name, true); }
        /// <summary>
        /// The stub only logs the URL, unlike Unity, which opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void Quit() { EngineHook.QuitRequested = true; }
        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        /// <summary>
        /// The context object is ignored here, unlike Unity, which uses it to highlight that object
        /// in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace); }
        /// <summary>
        /// The stub only logs Break, unlike Unity, which pauses the editor.
        /// </summary>
        public static void Break() { Write("Debug.Break", LogType.Log); }
        public static bool isDebugBuild { get { return true; } }

        static void Write(object message, LogType type, string stackTrace = null)
        {
            var text = message == null ? "Null" : message.ToString();
            EngineHook.Log(text, type);
            Application.logCallback?.Invoke(text, stackTrace ?? Environment.StackTrace, type);
        }
    }
}
