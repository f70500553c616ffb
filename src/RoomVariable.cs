/// <summary>A value saved for one room: the zone, the floor and the room's index on it.</summary>
public class RoomVariable<T> {
    public RoomVariable(string zoneID, int floorIndex, int roomX, int roomY, T value) {
        ZoneID = zoneID;
        FloorIndex = floorIndex;
        RoomX = roomX;
        RoomY = roomY;
        Value = value;
    }

    public string ZoneID { get; private set; }
    public int FloorIndex { get; private set; }
    public int RoomX { get; private set; }
    public int RoomY { get; private set; }
    public T Value { get; private set; }
}
