namespace World.Interfaces {
    /// <summary>A floor of a zone; Index counts from 0.</summary>
    public interface IFloor {
        int Index { get; }
        IZone Zone { get; }
    }
}
