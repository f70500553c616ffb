namespace World.Interfaces {
    /// <summary>A zone of the world, by its upper-case name (MAINPATH, CASTLE...).</summary>
    public interface IZone {
        string Name { get; }
    }
}
