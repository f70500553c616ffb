namespace Core.Collision {
    /// <summary>What a teleport target moves when its collider's Tag is one.</summary>
    public interface ITeleportable {
        void Teleport(Point tile);
    }
}
