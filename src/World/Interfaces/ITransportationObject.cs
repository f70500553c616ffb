namespace World.Interfaces {
    /// <summary>A door, stair, edge or warp as the world links it: the room it stands in and where it leads.</summary>
    public interface ITransportationObject {
        ITransportationObject Target { get; }
        IRoomID RoomID { get; }
    }
}
