using Core;
using World.Interfaces;

namespace World.Factories {
    /// <summary>Describes a room: its floor and its top-left screen on the floor's grid.</summary>
    public class RoomSetupData {
        public IFloor Floor { get; set; }
        public Point Index { get; set; }
    }
}
