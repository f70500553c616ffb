using System;
using UnityEngine;

namespace Core.ConstantTypes {
    using Core.Collision;

    /// <summary>Data of a pushable block: its collider tags, its slide speed in tiles per second and its dust particles.</summary>
    [Serializable]
    public class Pushable {
        public CollisionTags CollisionTags = CollisionTags.Pushable | CollisionTags.PushBlock | CollisionTags.Solid;
        // Walls, solid objects and the tiles other blocks have claimed stop a push or a slide.
        public CollisionTags CollidesWithTags = CollisionTags.Player | CollisionTags.Fire | CollisionTags.Weapon
            | CollisionTags.Wall | CollisionTags.Solid | CollisionTags.Block | CollisionTags.PushBlockReserve;
        public float MoveSpeed = 4f;
        public bool PushesDownPlates = true;
        public string ParticleHorizontalDust = "PushBlockDustHorizontal";
        public string ParticleVerticalDust = "PushBlockDustVertical";
    }

    [Serializable]
    public class Bomb : Pushable {
        public float FuseTime;
        public float BombNearExplosionTime;
        public float ChainReactionDelayTime;
        public float FreezeTime;
        public float FreezeShakeStartTime;
        public float FreezeShakeMinMagnitude;
        public float FreezeShakeMaxMagnitude;
        public float ExplosionShakeStrength;
        public float ExplosionShakeNegation;
        // The explosion area in tiles, centred on the bomb.
        public int ExplosionSizeX;
        public int ExplosionSizeY;
        public int IttleDamage;
        public int EnemyDamage;
        public float IttleExplosionKnockBackForce;
        public float EnemyExplosionKnockBackForce;
    }

    [Serializable]
    public class PushBlock : Pushable {
        public float DestroyShakeStrength;
        public float DestroyShakeNegation;
        public Vector2 MeltOffset;
    }
}
