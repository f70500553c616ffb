using Core;
using World.Interfaces;

namespace World.Factories
{
	/// <summary>Puts a wall shadow on every floor tile of a room that has a wall above it or to its left.</summary>
	public static class ShadowFactory
	{
		public static void CreateShadows(IRoomID id, WallShadowMap map)
		{
			var data = id.Data;
			var floor = (Floor)data.Floor;
			Point origin = Core.Utility.Position.ToTilePositionFromRoom(data.Index);
			int left = origin.X, top = origin.Y;
			for (int x = left; x < left + data.Width; x++)
				for (int y = top; y < top + data.Height; y++) {
					if (Floor.IsWall(floor.GetTileType(new Point(x, y))))
						continue;
					int shape = (Floor.IsWall(floor.GetTileType(new Point(x, y - 1))) ? 1 : 0)
						| (Floor.IsWall(floor.GetTileType(new Point(x - 1, y))) ? 2 : 0);
					if (shape != 0)
						map.Create(shape, new Point(x, y));
				}
		}
	}
}
