namespace World.Interfaces {
    /// <summary>The world: its active zone and floor, and the objects that follow its room changes.</summary>
    public interface IWorld {
        IZone ActiveZone { get; }
        IFloor ActiveFloor { get; }
        int ActiveTilesetIndex { get; }
        void AddObject(IWorldObject worldObject);
    }
}
