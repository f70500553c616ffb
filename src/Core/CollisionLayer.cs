using Core.Collision;

namespace Core {
    /// <summary>Masks of collision tags that make up one kind of collider.</summary>
    public static class CollisionLayer {
        public const CollisionTags Player = CollisionTags.Player;
    }
}
