/*
 * Holds the game's tuning values as constants and static readonly fields, grouped into nested
 * static classes by subsystem, so callers read values such as Constants.Stick.Damage. Most object
 * settings are built with object initializers over ConstantTypes classes, so any field left out
 * keeps that class's default value. The four bosses share one set of defaults through Boss, which
 * only varies health and freezing. The lighting, tree and parallax tables are private arrays read
 * through small lookup methods that index them directly, with no range check.
 */
using System.Globalization;
using UnityEngine;

namespace Core {
    // Inside the namespace, so these types win over the global scripts of the same names.
    using Core.ConstantTypes;
    using Enemies = Core.ConstantTypes.Enemies;

    /// <summary>
    /// The game's tuning values. A tile is one world unit; speeds are in tiles per second, times in
    /// seconds, health and damage in quarter hearts (the HUD shows four points per heart).
    /// </summary>
    public static class Constants {
        /// <summary>The fixed step of one update, in seconds.</summary>
        public const float Elapsed = 1f / 60f;

        /// <summary>
        /// The invariant culture formats and parses numbers the same way on every machine, so 1.5
        /// is always written with a dot whatever the player's regional settings are.
        /// </summary>
        public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        // Initialize runs in ascending StartOrder, Tick in ascending UpdateOrder.
        public static class StartupOrder {
            /// <summary>
            /// Lower values initialize first, so Services at 0 precedes every other entry; the
            /// steps of 10 allow a new entry between two neighbours without renumbering the rest.
            /// </summary>
            public const int Services = 0;
            public const int AnimationManager = 10;
            public const int AudioManager = 20;
            public const int ParticleSystemManager = 30;
            public const int Sparks = 40;
            public const int HUDCamera = 50;
            public const int WorldCamera = 60;
            public const int LightMap = 70;
            public const int HUDManager = 80;
            public const int Player = 90;
            public const int Character = 100;
            public const int Trigger = 110;
            public const int Stair = 120;
            public const int EdgeScroll = 130;
            public const int Sign = 140;
            public const int TeleportTarget = 150;
            /// <summary>
            /// The shared Enemy value of 200 sorts before every enemy kind, from Turnip at 210 to
            /// Picerate at 270, so anything using it initializes before them.
            /// </summary>
            public const int Enemy = 200;
            public const int Turnip = 210;
            public const int FlopFlop = 220;
            public const int Cactus = 230;
            public const int Ghost = 240;
            public const int Jenny = 250;
            public const int PetalSlug = 260;
            public const int Picerate = 270;
            /// <summary>
            /// DynamicObjects at 300 comes before Bomb at 310 and Projectile at 320, after all the
            /// enemies.
            /// </summary>
            public const int DynamicObjects = 300;
            public const int Bomb = 310;
            public const int Projectile = 320;
        }

        /// <summary>
        /// World at 5 ticks before everything else here, and Sparks, the light map, the cameras and
        /// the HUD (400 to 800) come after every mover, so they read positions already updated in
        /// the same step.
        /// </summary>
        public static class UpdateOrder {
            public const int World = 5;
            public const int EdgeScroll = 10;
            public const int Stair = 20;
            public const int Trigger = 30;
            public const int Sign = 40;
            public const int TeleportTarget = 50;
            public const int Player = 100;
            public const int Character = 110;
            public const int Enemy = 200;
            public const int Turnip = 210;
            public const int FlopFlop = 220;
            public const int Cactus = 230;
            public const int Ghost = 240;
            public const int Jenny = 250;
            public const int PetalSlug = 260;
            public const int Picerate = 270;
            public const int DynamicObjects = 300;
            public const int Bomb = 310;
            public const int Projectile = 320;
            public const int Sparks = 400;
            public const int LightMap = 500;
            public const int WorldCamera = 600;
            public const int HUDCamera = 700;
            public const int HUDManager = 800;
        }

        // A larger depth is nearer the viewer. Objects with auto depth lie between 0 and a few units
        // (Position2D.GetDepth); the ground layers lie behind them, the front layers before them and
        // below Position2D.MaxDepth.
        public static class DepthOrder {
            /// <summary>
            /// Floor at -10 is the farthest back of these values, and SpeechBubble at 99 is the
            /// nearest.
            /// </summary>
            public const float Floor = -10f;
            public const float Track = -3f;
            public const float Door = -2.5f;
            public const float Trigger = -2f;
            /// <summary>
            /// Sits 0.01 above Trigger, so the glow draws just in front of the pad without passing
            /// any other entry in the list; TeleportTargetFlatGlow uses the same 0.01 step over its
            /// flat target.
            /// </summary>
            public const float PressurePadGlow = -1.99f;
            public const float Gates = -1.8f;
            public const float TeleportTargetFlat = -1.5f;
            public const float TeleportTargetFlatGlow = -1.49f;
            /// <summary>
            /// BelowShadow and AboveShadow bracket Shadow at -0.5, with MagmaShadow just behind it
            /// and DeadEnemies just in front.
            /// </summary>
            public const float BelowShadow = -0.9f;
            public const float MagmaShadow = -0.6f;
            public const float Shadow = -0.5f;
            public const float DeadEnemies = -0.4f;
            public const float AboveShadow = -0.3f;
            public const float PushBlockDust = -0.2f;
            /// <summary>
            /// The particle and bubble depths of 90 to 99 belong to the front layers, in front of
            /// any auto depth.
            /// </summary>
            public const float EnemyFlySmokeParticle = 90f;
            public const float StickFireParticle = 95f;
            public const float SpeechBubble = 99f;
        }

        public static class Tile {
            /// <summary>
            /// One tile equals one world unit on both axes, so tile coordinates and world positions
            /// share a scale.
            /// </summary>
            public const float Width = 1f;
            public const float Height = 1f;
        }

        public static class Stair {
            /// <summary>
            /// Both exits sit half a tile across; they differ only in y, a quarter of the tile for
            /// up against three quarters for down.
            /// </summary>
            public static readonly Vector2 StairUpExitOffset = new Vector2(0.5f, 0.25f);
            public static readonly Vector2 StairDownExitOffset = new Vector2(0.5f, 0.75f);
        }

        public static class Camera {
            /// <summary>
            /// Half a tile on each axis, which is the middle of the player's tile.
            /// </summary>
            public static readonly Vector2 PlayerFollowOffset = new Vector2(0.5f, 0.5f);
            public const float FloorCurtainsCameraOffset = 0.5f;
        }

        public static class CameraEffects {
            public const int ShakeFrequency = 2;
        }

        public static class LocalDebug {
            /// <summary>
            /// Being const, each value is built into the code that reads it, so changing one needs
            /// a rebuild.
            /// </summary>
            public const bool AlwaysNewSaveFile = false;
            public const bool IgnoreCutscenes = false;
            public const bool StartWith900Gold = false;
            public const bool UnlockAllTools = false;
        }

        public static class UpdateLayer {
            /// <summary>
            /// WorldUnscaled ignores Time.timeScale, and Pauser holds it only in the PauseMenu,
            /// Tippsie and Map states, so the boss defeat cutscene keeps running through the Chest,
            /// PreCutscene and Cutscene states.
            /// </summary>
            public const Core.UpdateLayer BossDefeatCutscene = Core.UpdateLayer.WorldUnscaled;
        }

        public static class Lightings {
            /// <summary>
            /// Four settings with Mix 0 to 3, one for each lighting index.
            /// </summary>
            private static readonly ConstantTypes.Lightings.LightSettings[] settings = {
                new ConstantTypes.Lightings.LightSettings { Mix = 0f },
                new ConstantTypes.Lightings.LightSettings { Mix = 1f },
                new ConstantTypes.Lightings.LightSettings { Mix = 2f },
                new ConstantTypes.Lightings.LightSettings { Mix = 3f },
            };

            /// <summary>
            /// Valid indices are 0 to 3; index 2 gives the entry with Mix 2, and any other value
            /// throws IndexOutOfRangeException.
            /// </summary>
            public static ConstantTypes.Lightings.LightSettings GetLighting(int lightingIndex) {
                return settings[lightingIndex];
            }
        }

        public static class Trees {
            // Versions 1 to 3; the tree stands on the bottom middle of its tile.
            private static readonly Tree[] trees = {
                new Tree { MainOffset = new Vector2(0.5f, 1f), ColliderOffset = new Vector3(-0.4f, 0.8f, 0f), ColliderSize = new Vector2(0.8f, 0.8f) },
                new Tree { MainOffset = new Vector2(1f, 1f), Scaling = new Vector3(1.5f, 1.5f, 1f), ColliderOffset = new Vector3(-0.9f, 0.9f, 0f), ColliderSize = new Vector2(1.8f, 0.9f) },
                new Tree { MainOffset = new Vector2(0.5f, 1f), Scaling = new Vector3(0.75f, 0.75f, 1f), ColliderOffset = new Vector3(-0.3f, 0.6f, 0f), ColliderSize = new Vector2(0.6f, 0.6f) },
            };

            /// <summary>
            /// Versions are 1-based, so version 1 reads trees[0] and a version of 0 or 4 throws
            /// IndexOutOfRangeException; every call returns the same Tree instance. In each entry
            /// the collider's x offset is minus half its width and its y offset equals its height,
            /// as in version 2 with width 1.8 and x offset -0.9.
            /// </summary>
            public static Tree GetTree(int version) {
                return trees[version - 1];
            }
        }

        public static class Crystal {
            public static readonly Vector2 FeetOffset = new Vector2(0.5f, 0.9f);
            public const float MaxActiveFPS = 24f;
            public const float MinActiveFPS = 4f;
        }

        public static class FireSword {
            /// <summary>
            /// Damage 2 is half a heart. The attack collider is live from 0.05 s to 0.25 s, inside
            /// the 0.35 s cooldown.
            /// </summary>
            public const int Damage = 2;
            public const float Cooldown = 0.35f;
            public const float CancelTime = 0.3f;
            public const float AttackColliderBegin = 0.05f;
            public const float AttackColliderEnd = 0.25f;
        }

        /// <summary>
        /// Same shape as FireSword with half its damage, a quarter heart, and a collider window
        /// ending at 0.2 s within a 0.3 s cooldown.
        /// </summary>
        public static class Stick {
            public const int Damage = 1;
            public const float Cooldown = 0.3f;
            public const float CancelTime = 0.25f;
            public const float AttackColliderBegin = 0.05f;
            public const float AttackColliderEnd = 0.2f;
            public const float BurnTime = 5f;
            public const float FireParticleDepthOffset = 0.1f;
            // From the player's transform, in Unity space (y up).
            public static readonly DirectionalOffset AttackParticleOffset = new DirectionalOffset(
                new Vector2(1.1f, -0.5f), new Vector2(0.5f, 0.1f), new Vector2(-0.1f, -0.5f), new Vector2(0.5f, -1.1f));
        }

        public static class IceWand {
            public const float Cooldown = 0.5f;
            public const float CancelTime = 0.3f;
            /// <summary>
            /// The bullet delay of 0.15 s falls before the 0.3 s cancel time and the 0.5 s
            /// cooldown; TeleportWand uses the same three values.
            /// </summary>
            public const float BulletCreationDelay = 0.15f;
            public const float WallFreezeTime = 5f;
            public const float DestroyShakeStrength = 0.2f;
            public const float DestroyShakeNegation = 1f;
        }

        public static class TeleportWand {
            public const float Cooldown = 0.5f;
            public const float CancelTime = 0.3f;
            public const float BulletCreationDelay = 0.15f;
        }

        public static class TeleportWandTarget {
            public const float Cooldown = 0.5f;
            public const float CancelTime = 0.3f;
            public const float PlacementDelay = 0.2f;
            public static readonly Vector2 IceBulletTeleportOffset = new Vector2(0.25f, 0.25f);
            public static readonly Vector2 SandBlastOffset = new Vector2(-0.5f, -0.5f);
        }

        public static class ItansShoppe {
            // No prefab is set, so the container is loaded from ContainerResource.
            public static readonly GameObject ContainerPrefab = null;
            public const string ContainerResource = "ItansShoppe";
            public const float FadeTime = 0.5f;
            public const float IntroOutroTime = 2f;
            public const float MoveSpeed = 3f;
            // Layer1 (the back) to Layer7 (the front).
            private static readonly float[] paralaxAmounts = { 0f, 0.25f, 0.5f, 1f, 1.5f, 2f, 3f };

            /// <summary>
            /// Takes a 0-based index, so Layer1 is 0 and Layer7 is 6; index 3 (Layer4) gives 1, and
            /// 7 or more throws IndexOutOfRangeException.
            /// </summary>
            public static float GetParalaxAmount(int layer) {
                return paralaxAmounts[layer];
            }
        }

        public static class MagmaBall {
            public const float Time = 1.2f;
            public const float Height = 3f;
            public const float MinHeight = 0.5f;
            public const float ShadowAlpha = 0.5f;
            public static readonly Vector2 ShadowOffset = new Vector2(0.25f, -0.5f);
            public static readonly Vector3 ShadowScale = new Vector3(0.6f, 0.6f, 1f);
            /// <summary>
            /// Half of ShadowScale on x and y, while z stays 1 in both.
            /// </summary>
            public static readonly Vector3 SmallShadowScale = new Vector3(0.3f, 0.3f, 1f);
        }

        public static class OldMan {
            public const float FreezeTime = 3f;
            /// <summary>
            /// A fraction of FreezeTime rather than a time in seconds: 0.7 × 3 s starts the shake
            /// at 2.1 s.
            /// </summary>
            public const float FreezeShakeStartFraction = 0.7f;
            public const float BurnTimeBeforeImminentDeath = 2f;
            public const float FlyTime = 0.75f;
            public const float FlyHeight = 3f;
            public static readonly Vector3 ExplosionOffset = new Vector3(0.5f, -0.5f, 0f);
            public static readonly Vector3 SpeechBubbleOffset = new Vector3(0f, 1.2f, 0f);
        }

        public static class Sign {
            // Squared distance.
            public const float ActivationRange = 1f;
            public const float ActivationSpread = 0.5f;
            public static readonly Vector3 SpeechBubbleOffset = new Vector3(0f, 0.9f, 0f);
        }

        /// <summary>
        /// Starting health 4 is one heart, and DiagonalSpeedFactor is the square root of 2. The
        /// push window runs from -0.25 to 0.25 on both axes.
        /// </summary>
        public static readonly ConstantTypes.Player Player = new ConstantTypes.Player {
            MoveSpeed = 4f,
            StartingHealth = 4,
            InvincibleTime = 1f,
            CanGlide = true,
            ShouldDieOverSpikes = false,
            DiagonalSpeedFactor = 1.41421356f,
            AttackKnockBackStrength = 1f,
            PushHorizontalMin = -0.25f,
            PushHorizontalMax = 0.25f,
            PushVerticalMin = -0.25f,
            PushVerticalMax = 0.25f,
            PushWaitTime = 0.3f,
            DoorFadeInTime = 0.5f,
            StairFadeInDelay = 0.4f,
            StairFadeInTime = 0.4f,
        };

        /// <summary>
        /// Every direction lists the same run dust frames, 1 and 5.
        /// </summary>
        public static readonly ConstantTypes.PlayerAnimator PlayerAnimator = new ConstantTypes.PlayerAnimator {
            RunDustFramesRight = new[] { 1, 5 },
            RunDustFramesUp = new[] { 1, 5 },
            RunDustFramesLeft = new[] { 1, 5 },
            RunDustFramesDown = new[] { 1, 5 },
        };

        // Enemies

        public static readonly Enemies.Turnip Turnip = new Enemies.Turnip {
            FreezeShakeMinMagnitude = 0.02f,
            FreezeShakeMaxMagnitude = 0.1f,
        };

        /// <summary>
        /// Only MoveSpeed is set, so health, damage and freezing keep the Enemy defaults.
        /// </summary>
        public static readonly Enemy Fishbun = new Enemy { MoveSpeed = 2.5f };

        /// <summary>
        /// 3 health is three quarters of a heart.
        /// </summary>
        public static readonly Enemy Pancake = new Enemy { MoveSpeed = 1.5f, StartingHealth = 3 };

        public static readonly Enemies.PetalSlug PetalSlug = new Enemies.PetalSlug {
            MoveSpeed = 1f,
            MinWalkTime = 1f,
            MaxWalkTime = 3f,
            CanFreeze = false,
        };

        public static readonly Enemy Picerate = new Enemy { StartingHealth = 3, CanFreeze = false };

        /// <summary>
        /// The two Sqr values are squared lengths, so 4 and 9 stand for 2 and 3 tiles.
        /// </summary>
        public static readonly Enemies.Ghost Ghost = new Enemies.Ghost {
            MoveSpeed = 1.5f,
            StartingHealth = 3,
            IsKnockable = false,
            CanFreeze = false,
            AttackHeight = 0.5f,
            AttackRiseSpeed = 2f,
            KillAreaMultiplier = 100f,
            LengthBeforeRisingSqr = 4f,
            LengthBeforeFallingSqr = 9f,
            TransitionAnimationCooldown = 0.5f,
            PlayerOffset = new Vector2(0.5f, -0.5f),
        };

        public static readonly Enemies.Jenny JennyRichBlue = new Enemies.Jenny {
            StartingHealth = 4,
            MinWalkTime = 1f,
            MaxWalkTime = 3f,
            AttackCooldown = 2f,
        };

        /// <summary>
        /// Unlike the blue and yellow Jennies, no AttackCooldown is set here, so the Jenny default
        /// applies.
        /// </summary>
        public static readonly Enemies.Jenny JennyRichGreen = new Enemies.Jenny {
            StartingHealth = 4,
            MinWalkTime = 1f,
            MaxWalkTime = 3f,
        };

        /// <summary>
        /// Damage 2 is half a heart; the other two Jennies keep the default damage.
        /// </summary>
        public static readonly Enemies.Jenny JennyRichYellow = new Enemies.Jenny {
            StartingHealth = 4,
            Damage = 2,
            MinWalkTime = 1f,
            MaxWalkTime = 3f,
            AttackCooldown = 2f,
            AttackRange = 4f,
            DirectionAttackRange = 0.5f,
        };

        public static readonly Enemies.Titan Titan = new Enemies.Titan {
            MoveSpeed = 3f,
            StartingHealth = 4,
            Damage = 2,
            KnockBackForce = 1.5f,
            FlightHeight = 0.5f,
            FreezeFlyTime = 0.5f,
            FreezeFallTime = 0.3f,
            FreezeRaiseHeight = 1f,
            FallShakeStrength = 0.5f,
            FallShakeNegation = 2f,
        };

        /// <summary>
        /// FireDistanceSquared 36 is a distance of 6 tiles.
        /// </summary>
        public static readonly Enemies.Volcano Volcano = new Enemies.Volcano {
            MoveSpeed = 1.5f,
            StartingHealth = 4,
            ExplosionDamage = 2,
            FireCooldown = 3f,
            FireDistanceSquared = 36f,
            // Not tile based, so the feet stay above the tile's middle and the rail checks read its own row.
            FeetOffset = new Vector2(0.5f, 0.45f),
        };

        // Bosses

        // Fishbunjin's phases end at 10 and 5 health (its _phase1Hp and _phase2Hp), so it starts
        // above both. The Ruby leaps after each bomb, hit or missed, and drops the minions of its
        // health then: 3 (a miss at full health), 2 and 1.
        public static readonly Enemy Fishbunjin = Boss(15);
        // Ice puts out the Lichous Turnip's burning orbs (its Freeze), so ice reaches it.
        public static readonly Enemy TheLichousTurnip = Boss(10, true);
        /// <summary>
        /// 12 health is three hearts; Boss fills in the other fields.
        /// </summary>
        public static readonly Enemy DeerJenny = Boss(12);
        public static readonly Enemy TheRuby = Boss(3);

        /// <summary>
        /// StartingHealth 6 equals the first of the eight PhaseHealths, which add up to 62 across
        /// all phases.
        /// </summary>
        public static readonly Enemies.MechaItan MechaItan = new Enemies.MechaItan {
            MoveSpeed = 3f,
            StartingHealth = 6,
            Damage = 2,
            KnockBackForce = 1.5f,
            IsKnockable = false,
            CanFreeze = false,
            FreezeTime = 0f,
            PercentageOfHeartDrops = 0f,
            IntroMoveSpeed = 1.5f,
            ShadowAlpha = 0.5f,
            PhaseHealths = new[] { 6, 6, 6, 8, 8, 8, 10, 10 },
            FireMaxBombs = 4,
            IceMaxBombs = 2,
            IceMaxFishbuns = 3,
            PortalMaxTitans = 2,
            FirePortalMaxBombs = 3,
            FirePortalMaxPetalslugs = 3,
            FireIceMaxBombs = 2,
            FireIceMaxPancakes = 3,
            PortalIceMaxPetalslugs = 3,
        };

        // Projectiles

        public static readonly Axe Axe = new Axe { Speed = 5f, Damage = 2, SpinSpeed = 720f };
        public static readonly Projectile Thorn = new Projectile { Speed = 6f };
        public static readonly Projectile Laser = new Projectile { Speed = 10f };
        /// <summary>
        /// A speed of 8 for 2 s carries the bullet at most 16 tiles; TeleportWandBullet and
        /// FishbunjinDumbbell use the same speed and live time.
        /// </summary>
        public static readonly Projectile IceBullet = new Projectile { Speed = 8f, LiveTime = 2f };
        public static readonly Projectile TeleportWandBullet = new Projectile { Speed = 8f, LiveTime = 2f };
        /// <summary>
        /// No LiveTime is set, so the Projectile default applies; the same holds for Thorn, Laser
        /// and TheLichousFireBall.
        /// </summary>
        public static readonly Projectile MagicOrbBullet = new Projectile { Speed = 4f };
        public static readonly Projectile FishbunjinDumbbell = new Projectile { Speed = 8f, LiveTime = 2f, Damage = 2 };
        // The bosses' magic balls last long enough to cross a room and come back from a mirror.
        public static readonly Projectile DeerJennyMagicBall = new Projectile { Speed = 4f, LiveTime = 10f };
        public static readonly Projectile TheLichousFireBall = new Projectile { Speed = 4f };
        /// <summary>
        /// At 4 tiles per second for 10 s, the ball travels up to 40 tiles.
        /// </summary>
        public static readonly Projectile TheLichousMagicBall = new Projectile { Speed = 4f, LiveTime = 10f };

        // Pushables

        public static readonly PushBlock PushBlock = new PushBlock {
            DestroyShakeStrength = 0.3f,
            DestroyShakeNegation = 2f,
            MeltOffset = new Vector2(0.5f, 0.5f),
        };

        /// <summary>
        /// Swaps the PushBlock tag for TeleportBlock and keeps the Pushable defaults for
        /// CollidesWithTags, speed and dust.
        /// </summary>
        public static readonly Pushable TeleportBlock = new Pushable {
            CollisionTags = Collision.CollisionTags.Pushable | Collision.CollisionTags.TeleportBlock | Collision.CollisionTags.Solid,
        };

        /// <summary>
        /// Has only Pushable and Solid, so it carries neither the PushBlock nor the TeleportBlock
        /// tag.
        /// </summary>
        public static readonly Pushable TitanBlock = new Pushable {
            CollisionTags = Collision.CollisionTags.Pushable | Collision.CollisionTags.Solid,
        };

        /// <summary>
        /// Bombs carry Block instead of Solid, and the default CollidesWithTags includes Block, so
        /// other pushables that keep the default stop at a bomb. The 3 by 3 area centred on the
        /// bomb covers its own tile and the eight around it. EnemyDamage 4 is one heart and
        /// IttleDamage 2 is half a heart.
        /// </summary>
        public static readonly ConstantTypes.Bomb Bomb = new ConstantTypes.Bomb {
            CollisionTags = Collision.CollisionTags.Pushable | Collision.CollisionTags.Block,
            ParticleHorizontalDust = "BombDustHorizontal",
            ParticleVerticalDust = "BombDustVertical",
            FuseTime = 2f,
            BombNearExplosionTime = 0.75f,
            ChainReactionDelayTime = 0.15f,
            FreezeTime = 4f,
            FreezeShakeStartTime = 1f,
            FreezeShakeMinMagnitude = 0.01f,
            FreezeShakeMaxMagnitude = 0.06f,
            ExplosionShakeStrength = 0.5f,
            ExplosionShakeNegation = 2f,
            ExplosionSizeX = 3,
            ExplosionSizeY = 3,
            IttleDamage = 2,
            EnemyDamage = 4,
            IttleExplosionKnockBackForce = 1.5f,
            EnemyExplosionKnockBackForce = 1.5f,
        };

        /// <summary>
        /// Every boss gets 2 damage, no knockback, no freeze time, no heart drops and the same
        /// death shake. Only canFreeze varies, and of the four bosses here only TheLichousTurnip
        /// passes true.
        /// </summary>
        private static Enemy Boss(int health, bool canFreeze = false) {
            return new Enemy {
                StartingHealth = health,
                Damage = 2,
                IsKnockable = false,
                CanFreeze = canFreeze,
                FreezeTime = 0f,
                PercentageOfHeartDrops = 0f,
                DeathShakeStrength = 1f,
                DeathShakeNegation = 2f,
            };
        }
    }
}
