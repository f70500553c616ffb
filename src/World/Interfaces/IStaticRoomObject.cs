namespace World.Interfaces
{
	/// <summary>
	/// A room object as the world data describes it: it creates the object when its room loads,
	/// relays the room's transitions to it and destroys it with the room.
	/// </summary>
	public interface IStaticRoomObject : IRoomObjectTransitions
	{
		ObjectType Type { get; }
		IRoomObject CreateObject(IRoom room);
		void Destroy(IRoom room);
	}
}
