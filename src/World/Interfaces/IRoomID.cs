using World.Factories;

namespace World.Interfaces {
    /// <summary>Names a room; Data describes it.</summary>
    public interface IRoomID {
        RoomSetupData Data { get; }
    }
}
