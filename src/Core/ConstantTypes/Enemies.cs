/*
 * Serializable tuning classes, one per enemy kind, each extending Enemy and so Character with that
 * kind's own fields. FlopFlop and Cactus give defaults; every field of the other classes starts at
 * zero, or null for the array, until the serialized data sets it.
 */
using System;
using UnityEngine;

namespace Core.ConstantTypes.Enemies {
    /// <summary>Per-object data of a FlopFlop (serialized on the enemy).</summary>
    [Serializable]
    public class FlopFlop : Enemy {
        // Chance, 0..1, that a new walk heads for the player.
        public float MoveTowardsPlayerChance = 0.5f;
    }

    /// <summary>Per-object data of a Cactus (serialized on the enemy).</summary>
    [Serializable]
    public class Cactus : Enemy {
        /// <summary>
        /// Seconds, the unit Character uses for times.
        /// </summary>
        public float MinWalkTime = 1f;
        public float MaxWalkTime = 2f;
        // Radians per second.
        public float TurnSpeed = 3f;
        /// <summary>
        /// In tiles, the unit Character uses for lengths.
        /// </summary>
        public float WakeUpDistance = 4f;
    }

    [Serializable]
    public class Turnip : Enemy {
        public float FreezeShakeMinMagnitude;
        public float FreezeShakeMaxMagnitude;
    }

    [Serializable]
    public class Ghost : Enemy {
        public float AttackHeight;
        public float AttackRiseSpeed;
        public float KillAreaMultiplier;
        /// <summary>
        /// These two, like Volcano's FireDistanceSquared, hold squared lengths: a 3-tile reach is
        /// stored as 9.
        /// </summary>
        public float LengthBeforeRisingSqr;
        public float LengthBeforeFallingSqr;
        public float TransitionAnimationCooldown;
        public Vector2 PlayerOffset;
    }

    [Serializable]
    public class Jenny : Enemy {
        /// <summary>
        /// Seconds, like Cactus's walk times.
        /// </summary>
        public float MinWalkTime;
        public float MaxWalkTime;
        public float AttackCooldown;
        public float AttackRange;
        public float DirectionAttackRange;
    }

    [Serializable]
    public class PetalSlug : Enemy {
        public float MinWalkTime;
        public float MaxWalkTime;
    }

    [Serializable]
    public class Titan : Enemy {
        public float FlightHeight;
        public float FreezeFlyTime;
        public float FreezeFallTime;
        public float FreezeRaiseHeight;
        public float FallShakeStrength;
        public float FallShakeNegation;
    }

    [Serializable]
    public class Volcano : Enemy {
        public int ExplosionDamage;
        public float FireCooldown;
        public float FireDistanceSquared;
    }

    [Serializable]
    public class MechaItan : Enemy {
        public float IntroMoveSpeed;
        public float ShadowAlpha;
        // Health of each phase, indexed by MechaItan.Phases up to Num.
        public int[] PhaseHealths;
        public int FireMaxBombs;
        public int IceMaxBombs;
        public int IceMaxFishbuns;
        public int PortalMaxTitans;
        public int FirePortalMaxBombs;
        public int FirePortalMaxPetalslugs;
        public int FireIceMaxBombs;
        public int FireIceMaxPancakes;
        public int PortalIceMaxPetalslugs;
    }
}
