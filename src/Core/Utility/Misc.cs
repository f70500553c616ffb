using UnityEngine;

namespace Core.Utility {
    /// <summary>Easing, interpolation and small helpers; t is clamped to [0, 1] where it weights two ends.</summary>
    public static class Misc {
        /// <summary>Hermite ease, 3t² - 2t³.</summary>
        public static float SmoothStep(float t) {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        public static float SmoothStep(float from, float to, float t) { return LinearStep(from, to, SmoothStep(t)); }
        public static Vector2 SmoothStep(Vector2 from, Vector2 to, float t) { return LinearStep(from, to, SmoothStep(t)); }
        public static Vector3 SmoothStep(Vector3 from, Vector3 to, float t) { return LinearStep(from, to, SmoothStep(t)); }
        public static Color SmoothStep(Color from, Color to, float t) { return from + (to - from) * SmoothStep(t); }

        public static float LinearStep(float from, float to, float t) { return Mathf.Lerp(from, to, t); }
        public static Vector2 LinearStep(Vector2 from, Vector2 to, float t) { return Vector2.Lerp(from, to, t); }
        public static Vector3 LinearStep(Vector3 from, Vector3 to, float t) { return Vector3.Lerp(from, to, t); }

        /// <summary>The point at t on the quadratic Bézier curve from p0 through control p1 to p2.</summary>
        public static float QuadraticBezierCurve(float p0, float p1, float p2, float t) {
            return (1f - t) * (1f - t) * p0 + 2f * (1f - t) * t * p1 + t * t * p2;
        }

        public static Vector2 QuadraticBezierCurve(Vector2 p0, Vector2 p1, Vector2 p2, float t) {
            return (1f - t) * (1f - t) * p0 + 2f * (1f - t) * t * p1 + t * t * p2;
        }

        public static Vector3 QuadraticBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, float t) {
            return (1f - t) * (1f - t) * p0 + 2f * (1f - t) * t * p1 + t * t * p2;
        }

        /// <summary>Cubic ease from a to b, slow at the start.</summary>
        public static Vector3 QubicEaseIn(Vector3 from, Vector3 to, float t) {
            t = Mathf.Clamp01(t);
            return from + (to - from) * (t * t * t);
        }

        /// <summary>Cubic ease from a to b, slow at the end.</summary>
        public static Vector3 QubicEaseOut(Vector3 from, Vector3 to, float t) {
            t = 1f - Mathf.Clamp01(t);
            return from + (to - from) * (1f - t * t * t);
        }

        public static void SetActiveRecursively(GameObject gameObject, bool active) {
            gameObject.SetActiveRecursively(active);
        }

        /// <summary>Does nothing; marks a value as used.</summary>
        public static void UnusedVariable<T>(T value) {}
    }
}
