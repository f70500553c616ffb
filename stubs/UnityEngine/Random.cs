// Stand-in for the Unity engine's Random type.
using System;

namespace UnityEngine
{
    /// <summary>One generator seeded 0 at start, so runs are repeatable.</summary>
    public static class Random
    {
        static int s_seed;
        static System.Random s_rng = new System.Random(0);

        /// <summary>Setting it restarts the generator from that seed.</summary>
        public static int seed
        {
            get => s_seed;
            set { s_seed = value; s_rng = new System.Random(value); }
        }

        const int Steps = 1 << 24;

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        public static float value => s_rng.Next(0, Steps + 1) / (float)Steps;

        /// <summary>Uniform in [min, max], both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>Uniform in [min, max); min when min >= max.</summary>
        public static int Range(int min, int max) => min >= max ? min : s_rng.Next(min, max);

        /// <summary>Uniform point inside the unit disc.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_rng.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(value);
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }

        /// <summary>Uniform point on the unit sphere.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = 2.0 * value - 1.0;
                double angle = s_rng.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        /// <summary>Uniform point inside the unit ball.</summary>
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);
    }
}
