using World.Factories;

namespace World.Interfaces
{
	/// <summary>Names a room of the world by its data.</summary>
	public interface IRoomID
	{
		RoomSetupData Data { get; }
	}
}
