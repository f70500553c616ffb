namespace World.Interfaces
{
	/// <summary>A zone of the world (MAINPATH, CAVE, ...): its floors and the one the player is on.</summary>
	public interface IZone
	{
		string Name { get; }
		int ActiveFloorIndex { get; }
	}
}
