using System;
using UnityEngine;

namespace Core.ConstantTypes {
    /// <summary>Data of a projectile: speed in tiles per second, life in seconds, damage in quarter hearts.</summary>
    [Serializable]
    public class Projectile {
        public float Speed = 6f;
        public float LiveTime = 3f;
        public int Damage = 1;
        // Local shadow placement under the transform (Unity space, y up).
        public Vector2 ShadowOffset = new Vector2(0f, -0.4f);
        public Vector3 ShadowScale = new Vector3(0.5f, 0.5f, 1f);
        public float ShadowAlpha = 0.5f;
    }

    [Serializable]
    public class Axe : Projectile {
        // Degrees per second.
        public float SpinSpeed;
    }
}
