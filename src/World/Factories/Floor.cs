using System;
using System.Collections.Generic;
using System.IO;
using Core;
using UI.HUD;
using UnityEngine;
using World.Interfaces;

namespace World.Factories
{
	/// <summary>
	/// A floor of the world data: its rooms, tileset, HUD map, and the tile types and decorations
	/// of its tiles. Tile types come from each screen's collision text, read when first asked.
	/// </summary>
	public class Floor : IFloor
	{
		const int ScreenWidth = 17;
		const int ScreenHeight = 13;

		private readonly string levelDirectory;
		private readonly Dictionary<Point, TileType[,]> screens = new Dictionary<Point, TileType[,]>();
		private readonly List<int[]> decorations;

		public Floor(Zone zone, int index, int tilesetIndex, List<int[]> decorations, string levelDirectory)
		{
			Zone = zone;
			Index = index;
			TilesetIndex = tilesetIndex;
			this.decorations = decorations;
			this.levelDirectory = levelDirectory;
			// 9x9 screens and a border of one tile all around.
			MapTiles = new MapTile[9 * ScreenWidth + 2, 9 * ScreenHeight + 2];
			Rooms = new List<RoomSetupData>();
		}

		public int Index { get; private set; }
		public IZone Zone { get; private set; }
		public MapTile[,] MapTiles { get; private set; }
		public int TilesetIndex { get; private set; }
		public List<RoomSetupData> Rooms { get; private set; }

		/// <summary>The folder name of the floor's assets, e.g. "castle2".</summary>
		public string Folder { get { return Zone.Name.ToLower() + (Index + 1); } }

		public TileType GetTileType(Point tile)
		{
			var screen = new Point(FloorDiv(tile.X, ScreenWidth), FloorDiv(tile.Y, ScreenHeight));
			TileType[,] types;
			if (!screens.TryGetValue(screen, out types))
				screens[screen] = types = ReadScreen(screen);
			return types[tile.X - screen.X * ScreenWidth, tile.Y - screen.Y * ScreenHeight];
		}

		public static bool IsWall(TileType type)
		{
			return type >= TileType.Wall && type <= TileType.HiddenWall;
		}

		/// <summary>The last decoration rectangle ([value, x, y, width, height]) holding the tile, else -1.</summary>
		public int GetDecorationType(Point tile)
		{
			int result = -1;
			foreach (var d in decorations)
				if (tile.X >= d[1] && tile.X < d[1] + d[3] && tile.Y >= d[2] && tile.Y < d[2] + d[4])
					result = d[0];
			return result;
		}

		/// <summary>Lines "Type x y width height"; Wall, Spikes, Sand and every other TileType name mark tiles.</summary>
		private TileType[,] ReadScreen(Point screen)
		{
			var types = new TileType[ScreenWidth, ScreenHeight];
			string[] lines = null;
			string name = string.Format("col_room{0}-{1}", screen.X, screen.Y);
			if (levelDirectory != null) {
				string file = Path.Combine(levelDirectory, name + ".txt");
				if (File.Exists(file))
					lines = File.ReadAllLines(file);
			} else {
				var text = Resources.Load("Rooms/" + Folder + "/" + name, typeof(TextAsset)) as TextAsset;
				if (text != null)
					lines = text.text.Split('\n');
			}
			foreach (var line in lines ?? new string[0]) {
				string[] words = line.Trim().Split(' ');
				TileType type;
				if (words.Length < 5)
					continue;
				if (words[0] == "Spikes")
					type = TileType.Spike;
				else if (!Enum.TryParse(words[0], out type))
					continue;
				int x = int.Parse(words[1]), y = int.Parse(words[2]), w = int.Parse(words[3]), h = int.Parse(words[4]);
				for (int i = Math.Max(x, 0); i < Math.Min(x + w, ScreenWidth); i++)
					for (int j = Math.Max(y, 0); j < Math.Min(y + h, ScreenHeight); j++)
						types[i, j] = type;
			}
			return types;
		}

		private static int FloorDiv(int a, int b)
		{
			return a >= 0 ? a / b : (a - b + 1) / b;
		}
	}
}
