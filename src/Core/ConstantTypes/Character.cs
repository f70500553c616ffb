using System;
using UnityEngine;

namespace Core.ConstantTypes {
    /// <summary>
    /// Data of a character, read by the Character component. Lengths in tiles, speeds in tiles per second,
    /// times in seconds, health in quarter hearts.
    /// </summary>
    [Serializable]
    public class Character {
        public float MoveSpeed = 2f;
        public int StartingHealth = 2;
        public float InvincibleTime = 0.5f;
        public float KnockTime = 0.2f;
        public bool IsInvincible = false;
        public bool IsKnockable = true;
        public bool CanGlide = false;
        public bool ShouldDieOverSpikes = true;
        // Feet point from Position (the top-left of the body); (0.5, 0.5) keeps a character on its tile.
        public Vector2 FeetOffset = new Vector2(0.5f, 0.5f);
        // Local offset of the shadow under the transform (Unity space, y up).
        public Vector2 ShadowOffset = new Vector2(0.5f, -0.9f);
        public Vector3 ShadowScale = Vector3.one;
        // How far the body may overlap a corner and still glide around it.
        public float GlideOffsetTop = 0.3f;
        public float GlideOffsetBottom = 0.3f;
        public float GlideOffsetLeft = 0.3f;
        public float GlideOffsetRight = 0.3f;
    }

    /// <summary>
    /// Data of an enemy. Damage is in quarter hearts; KnockBackForce is the knock displacement in tiles.
    /// </summary>
    [Serializable]
    public class Enemy : Character {
        public int Damage = 1;
        public float KnockBackForce = 1f;
        // Zero makes the enemy immune to freezing.
        public float FreezeTime = 3f;
        public float FreezeShakeStartAtFraction = 0.7f;
        public bool CanFreeze = true;
        public float SpawnDelay = 0.5f;
        public float DieParticleDelay = 0.1f;
        public float DeathDelay = 0.5f;
        public float FlyTime = 0.5f;
        public float FlyDistance = 3f;
        public float DeathShakeStrength = 0f;
        public float DeathShakeNegation = 1f;
        // Each full 100 is one sure heart; the rest is the chance of one more.
        public float PercentageOfHeartDrops = 25f;
        // Unity-space offset from the transform to the body centre.
        public Vector2 DeathEffectOffset = new Vector2(0.5f, -0.5f);
        // World-space offsets (y down) from the position.
        public Vector2 FreezeParticleOffset = new Vector2(0.5f, 0.5f);
        public Vector2 MeltOffset = new Vector2(0.5f, 0.5f);
    }
}
