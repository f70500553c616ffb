namespace World
{
	/// <summary>
	/// The behaviour of a floor tile. Wall to HiddenWall is the range of walls an ice bullet freezes
	/// on, so those values stay together.
	/// </summary>
	public enum TileType
	{
		Floor,
		Wall,
		ReflectiveLeftUp,
		ReflectiveLeftDown,
		ReflectiveRightUp,
		ReflectiveRightDown,
		HiddenWall,
		Water,
		Ice,
		Sand,
		Spike,
		Rail,
		TrackStarter,
		FIRE,
		DUNEABOSSROOMENTRANCE,
		LUTANIABOSSROOM,
		VOLCANOESCAPE_ENTRANCE,
		VOLCANOESCAPE_EXIT,
	}
}
