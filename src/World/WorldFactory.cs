using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Core;
using UnityEngine;
using World.Factories;
using World.Interfaces;
using World.Settings;

namespace World
{
	/// <summary>
	/// Builds the world from its settings and the world data, and spawns the player in it.
	/// The world data (JSON) lists zones, their floors and the rooms of each floor:
	///   { "zones": [ { "name": "MAINPATH", "floors": [ { "tileset": 0, "decorations": [[value, x, y, w, h]],
	///     "rooms": [ { "index": [x, y], "size": [screensX, screensY], "light": 0, "groups": [1, 2], "monster": 0,
	///       "objects": [ { "type": "StaticDoor", "prefab": "Door", "tile": [x, y], "id": "a", "link": "b",
	///         "transport": "DoorOnly", "group": 1, "set": { "Direction": "East" } } ] } ] } ] } ] }
	/// Tiles of objects are counted from the room's top-left tile, decorations from the floor's.
	/// "prefab" names the prefab when the object's data kind differs from it; "id" and "link" join a
	/// door, stair, edge or warp to the one it leads to; "group" is the trigger group a door, gate or
	/// event opens by, or the one a trigger belongs to (a door without one is open); "set" gives
	/// the object's properties. A room's monster group (id "monster", default 0) opens when its
	/// enemies are dead. The default start is the world's Player_Spawn object.
	/// </summary>
	public class WorldFactory
	{
		private readonly WorldFactorySettings settings;
		private GameWorld world;
		private StaticRoomObject defaultSpawn;

		public WorldFactory(WorldFactorySettings settings)
		{
			this.settings = settings;
		}

		/// <summary>Reads the world data (the built-in world, or the level file at path) and opens the saved trigger groups.</summary>
		public IWorld Build(List<ITriggerUnlocked> unlockedTriggers, Profile profile, string path)
		{
			string text = path == null ? settings.World : File.ReadAllText(path);
			string levelDirectory = path == null ? null : path.Substring(0, path.Length - 4);
			var zones = new List<Zone>();
			var transports = new Dictionary<string, TransportationObject>();
			var links = new List<KeyValuePair<TransportationObject, string>>();
			var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			using (var doc = JsonDocument.Parse(text, options)) {
				foreach (var z in doc.RootElement.GetProperty("zones").EnumerateArray()) {
					var zone = new Zone(z.GetProperty("name").GetString());
					zones.Add(zone);
					foreach (var f in z.GetProperty("floors").EnumerateArray()) {
						var decorations = f.TryGetProperty("decorations", out var d) ? d.EnumerateArray().Select(Ints).ToList() : new List<int[]>();
						var floor = new Floor(zone, zone.Floors.Count, Int(f, "tileset", 0), decorations, levelDirectory);
						zone.Floors.Add(floor);
						foreach (var r in f.GetProperty("rooms").EnumerateArray())
							floor.Rooms.Add(ReadRoom(r, floor, transports, links));
					}
				}
			}
			foreach (var link in links)
				link.Key.Target = transports[link.Value];

			world = new GameWorld(settings, zones);
			foreach (var unlocked in unlockedTriggers) {
				var group = FindRoom(unlocked.ZoneID, unlocked.FloorIndex, unlocked.RoomX, unlocked.RoomY)
					.TriggerGroups.Cast<TriggerGroup>().FirstOrDefault(g => g.GroupID == unlocked.GroupID);
				if (group != null && !group.HaveLinkedGates)
					group.Unlock();
			}
			return world;
		}

		/// <summary>Spawns the player at the world's default start.</summary>
		public void SpawnPlayer()
		{
			var data = world.Zones.SelectMany(z => z.Floors).SelectMany(f => f.Rooms)
				.First(r => r.StaticObjects.Contains(defaultSpawn));
			SpawnPlayer(data, defaultSpawn.Tile);
		}

		/// <summary>Spawns the player in the room whose top-left screen is (roomX, roomY), at a tile of the floor.</summary>
		public void SpawnPlayer(string zoneID, int floorIndex, int roomX, int roomY, Point tile)
		{
			SpawnPlayer(FindRoom(zoneID, floorIndex, roomX, roomY), tile);
		}

		private void SpawnPlayer(RoomSetupData data, Point tile)
		{
			var spawner = (PrefabListItem)UnityEngine.Object.Instantiate(settings.GetPrefab(ObjectType.Player_Spawn));
			world.Spawn(data, tile, (IPlayerSpawn)spawner);
			UnityEngine.Object.Destroy(spawner.gameObject);
		}

		private RoomSetupData FindRoom(string zoneID, int floorIndex, int roomX, int roomY)
		{
			var room = world.Zones.First(z => z.Name == zoneID).Floors[floorIndex].Rooms
				.FirstOrDefault(r => r.Index.X == roomX && r.Index.Y == roomY);
			if (room == null)
				throw new ArgumentException(string.Format("No room {0}-{1} on floor {2} of {3}", roomX, roomY, floorIndex, zoneID));
			return room;
		}

		private RoomSetupData ReadRoom(JsonElement r, Floor floor, Dictionary<string, TransportationObject> transports,
			List<KeyValuePair<TransportationObject, string>> links)
		{
			var index = Ints(r.GetProperty("index"));
			var size = r.TryGetProperty("size", out var s) ? Ints(s) : new[] { 1, 1 };
			var data = new RoomSetupData { Floor = floor, Index = new Point(index[0], index[1]), Width = size[0] * Core.Utility.Position.RoomWidth, Height = size[1] * Core.Utility.Position.RoomHeight, LightIndex = Int(r, "light", 0) };

			var groups = new Dictionary<int, TriggerGroup>();
			int monster = Int(r, "monster", 0);
			foreach (int id in (r.TryGetProperty("groups", out var g) ? Ints(g) : new int[0]).Concat(new[] { monster }).Distinct()) {
				groups[id] = new TriggerGroup(id);
				data.TriggerGroups.Add(groups[id]);
			}
			data.MonsterTriggerGroup = groups[monster];

			foreach (var o in r.GetProperty("objects").EnumerateArray()) {
				var type = Enum.Parse<ObjectType>(o.GetProperty("type").GetString());
				var prefab = settings.GetPrefab(o.TryGetProperty("prefab", out var p) ? Enum.Parse<ObjectType>(p.GetString()) : type);
				var tile = o.TryGetProperty("tile", out var t) ? Ints(t) : new[] { 0, 0 };
				var properties = new Dictionary<PropertyInfo, object>();
				if (o.TryGetProperty("set", out var set))
					foreach (var property in set.EnumerateObject()) {
						var info = prefab.GetType().GetProperty(property.Name)
							?? throw new ArgumentException(prefab.GetType().Name + " has no property " + property.Name);
						properties[info] = Value(property.Value, info.PropertyType);
					}
				var obj = new StaticRoomObject(type, prefab, data, Core.Utility.Position.ToTilePositionFromRoom(data.Index) + new Point(tile[0], tile[1]), properties);
				data.StaticObjects.Add(obj);
				if (type == ObjectType.Player_Spawn && defaultSpawn == null)
					defaultSpawn = obj;

				TriggerGroup group = null;
				if (o.TryGetProperty("group", out var groupID))
					group = groups[groupID.GetInt32()];
				if (prefab is ITriggerObject)
					obj.Trigger = group.AddTrigger();
				else
					obj.Group = group ?? new TriggerGroup(-1, true);
				if (prefab is IGate)
					group.HaveLinkedGates = true;
				// The HUD map's tiles (read by Map.ClearMap): chests, stairs and doors locked by a group, at
				// their tile's map spot, one border tile in and y mirrored, as NewDoor changes them.
				int mapTile = type == ObjectType.Chest ? 61 : prefab is IStair ? 62 : prefab.Type == ObjectType.Door && group != null ? (int)UI.HUD.MapTile.DCV_Horizontal_Locked : 0;
				if (mapTile != 0)
					floor.MapTiles[obj.Tile.X + 1, 117 - obj.Tile.Y] = (UI.HUD.MapTile)mapTile;

				if (prefab is IDoor || prefab is IStair || prefab is IEdgeScroll) {
					var transport = o.TryGetProperty("transport", out var tt) ? Enum.Parse<TransportationObjectType>(tt.GetString())
						: prefab is IStair ? TransportationObjectType.Stairs
						: prefab is IEdgeScroll ? TransportationObjectType.EdgeScroll
						: prefab.Type == ObjectType.Door || prefab.Type == ObjectType.ZoneDoor
							? (o.TryGetProperty("link", out _) ? TransportationObjectType.DoorOnly : TransportationObjectType.Door)
						: TransportationObjectType.Portal;
					obj.Transport = new TransportationObject(data, transport);
					if (o.TryGetProperty("id", out var id))
						transports.Add(id.GetString(), obj.Transport);
					if (o.TryGetProperty("link", out var link))
						links.Add(new KeyValuePair<TransportationObject, string>(obj.Transport, link.GetString()));
				}
			}
			return data;
		}

		private static object Value(JsonElement e, Type type)
		{
			if (type.IsEnum)
				return Enum.Parse(type, e.GetString());
			if (type == typeof(string))
				return e.GetString();
			if (type == typeof(bool))
				return e.GetBoolean();
			if (type == typeof(Color)) {
				var c = e.EnumerateArray().Select(v => v.GetSingle()).ToArray();
				return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
			}
			return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
		}

		private static int[] Ints(JsonElement e)
		{
			return e.EnumerateArray().Select(v => v.GetInt32()).ToArray();
		}

		private static int Int(JsonElement e, string name, int fallback)
		{
			return e.TryGetProperty(name, out var v) ? v.GetInt32() : fallback;
		}
	}
}
