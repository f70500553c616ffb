/*
 * Copies the zone, floor and room coordinates of an integer room variable into read-only
 * properties, and exposes its stored value as GroupID.
 */
using World.Interfaces;

public class TriggerUnlocked : ITriggerUnlocked
{
    public TriggerUnlocked(RoomVariable<int> roomVariable)
    {
        ZoneID = roomVariable.ZoneID;
        FloorIndex = roomVariable.FloorIndex;
        RoomX = roomVariable.RoomX;
        RoomY = roomVariable.RoomY;
        // The int is copied once here, so later changes to the room variable are not reflected.
        GroupID = roomVariable.Value;
    }

    public string ZoneID
    {
        get;
        private set;
    }

    public int FloorIndex
    {
        get;
        private set;
    }

    public int RoomX
    {
        get;
        private set;
    }

    public int RoomY
    {
        get;
        private set;
    }

    public int GroupID
    {
        get;
        private set;
    }
}
