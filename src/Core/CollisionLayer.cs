using Core.Collision;

namespace Core {
    /// <summary>Masks of collision tags that make up one kind of collider, and tests for them.</summary>
    public static class CollisionLayer {
        public const CollisionTags Player = CollisionTags.Player;

        public static bool IsPlayer(CollisionTags tags) { return (tags & CollisionTags.Player) != 0; }
        public static bool IsEnemyBody(CollisionTags tags) { return (tags & CollisionTags.Enemy) != 0; }
    }
}
