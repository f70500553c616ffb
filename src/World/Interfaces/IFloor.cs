using UI.HUD;

namespace World.Interfaces
{
	/// <summary>A floor of a zone: a grid of 17x13-tile screens, and its map for the HUD.</summary>
	public interface IFloor
	{
		int Index { get; }
		IZone Zone { get; }
		MapTile[,] MapTiles { get; }
	}
}
