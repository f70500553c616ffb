/*
 * Bit flags on a 64-bit base, one bit per tag, so a collider can carry several tags and react to
 * several; CollisionManager lets a pair interact when one side's CollisionTags share a bit with
 * the other's CollidesWithTags.
 */
using System;

namespace Core.Collision {
    /// <summary>What a collider is (RectCollider.CollisionTags) and what it reacts to (CollidesWithTags).</summary>
    [Flags]
    public enum CollisionTags : long {
        None = 0,
        /// <summary>
        /// Each tag is its own power of two; writing 1L matters from bit 32 on, since an int shift
        /// such as 1 &lt;&lt; 32 gives 1.
        /// </summary>
        Wall = 1L << 0, BlockingTile = 1L << 1, HiddenWall = 1L << 2, Solid = 1L << 3, Obstacle = 1L << 4,
        Block = 1L << 5, ANIMATEDTILE = 1L << 6, Spikes = 1L << 7, Sand = 1L << 8, WATER = 1L << 9,
        Thorns = 1L << 10, Player = 1L << 11, PlayerBody = 1L << 12, Character = 1L << 13,
        LivingBody = 1L << 14, Npc = 1L << 15, Enemy = 1L << 16, EnemyTouchDamage = 1L << 17,
        EnemyAttack = 1L << 18, EnemyDetonator = 1L << 19, EnemyFreezer = 1L << 20, Weapon = 1L << 21,
        MeleeWeapon = 1L << 22, Tool = 1L << 23, Bomb = 1L << 24, BombExplode = 1L << 25, Fire = 1L << 26,
        Fireball = 1L << 27, Freeze = 1L << 28, Ice = 1L << 29, AugerBall = 1L << 30, Freezable = 1L << 31,
        Meltable = 1L << 32, Destructable = 1L << 33, Breakable = 1L << 34, FROZENENEMY = 1L << 35,
        FROZENPLAYER = 1L << 36, Pushable = 1L << 37, PushBlock = 1L << 38, PushBlockReserve = 1L << 39,
        TeleportBlock = 1L << 40, InflatedTeleportBlock = 1L << 41, BouncerLauncher = 1L << 42,
        Mirror = 1L << 43, IceMirror = 1L << 44, Collectable = 1L << 45, Candle = 1L << 46,
        Torch = 1L << 47, NoFreeMovement = 1L << 48, AfterHedleyCantHurtYou = 1L << 49,
    }

    public static class CollisionTagsExtensions {
        /// <summary>
        /// True when any bit of the argument is set, so passing a multi-tag mask asks for any one
        /// of them, not all.
        /// </summary>
        public static bool IsBit(this CollisionTags tags, CollisionTags bit) { return (tags & bit) != 0; }
    }

    public static class CollisionTagMask {
        /// <summary>What the player's weapons and bombs hit with.</summary>
        public const CollisionTags PLAYER_ENEMY_DAMAGER = CollisionTags.MeleeWeapon | CollisionTags.Weapon | CollisionTags.Bomb;
    }
}
