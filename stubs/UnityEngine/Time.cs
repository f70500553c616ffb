// Stand-in for the Unity engine's Time, Screen and Input: values the hook sets for each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return EngineHook.FrameCount; } }

        /// <summary>
        /// The clock moves only by the step the hook passes, so realtimeSinceStartup counts
        /// simulated seconds rather than the wall clock Unity reads.
        /// </summary>
        internal static void Advance(float step)
        {
            deltaTime = step * timeScale;
            time += deltaTime;
            realtimeSinceStartup += step;
        }

        internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0f; timeScale = 1f; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        /// <summary>
        /// Setting it only stores the flag; Unity switches the window mode.
        /// </summary>
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; } = true;
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttons = new HashSet<string>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static Vector3 mouse;
        static readonly HashSet<string> lastButtons = new HashSet<string>();
        static readonly HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();

        internal static void EndFrame()
        {
            lastButtons.Clear(); lastButtons.UnionWith(buttons);
            lastKeys.Clear(); lastKeys.UnionWith(keys);
        }

        public static Vector3 mousePosition { get { return mouse; } }
        public static bool anyKey { get { return buttons.Count > 0 || keys.Count > 0; } }

        /// <summary>
        /// Gives the same value as GetAxis here, whereas Unity smooths GetAxis over frames and not
        /// GetAxisRaw.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out var v) ? v : buttons.Contains(axisName) ? 1f : 0f;
        }

        public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return buttons.Contains(buttonName) && !lastButtons.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !buttons.Contains(buttonName) && lastButtons.Contains(buttonName); }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && lastKeys.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
    }
}
