using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Utility;
using UnityEngine;
using World.Factories;
using World.Interfaces;
using World.Settings;

namespace World
{
	/// <summary>
	/// The built world: the active zone, floor and room, and the room change protocol. A change first
	/// runs the pre-transition on every world object and the old room, then either scrolls to the new
	/// room on the same floor or fades out, swaps floor and room and fades in; the old room is then
	/// destroyed. Rooms stream their objects in time-boxed batches while this runs. A door that leads
	/// nowhere is the door of Itan's shop: the shop runs until the player leaves it, and he comes out
	/// where it sends him.
	/// </summary>
	public class GameWorld : IWorld
	{
		const float PreTransitionTime = 0.25f;
		const float RoomTransitionTime = 0.6f;
		const float FadeOutTime = 0.4f;
		const float FadeInTime = 0.5f;

		enum Phase { None, Pre, Scroll, FadeOut, Load, FadeIn, Shop, ShopOutro }

		private readonly WorldFactorySettings settings;
		private readonly List<IWorldObject> worldObjects = new List<IWorldObject>();
		private Zone activeZone;
		private Floor activeFloor;

		private Phase phase;
		private float phaseTime;
		private bool restarting;
		private bool immediately;
		private bool scroll;
		private ITransportationObject triggeredObject;
		private ITransportationObject entryObject;
		private IRoom oldRoom;
		private IRoom newRoom;
		private StaticRoomObject shopDoor;

		public GameWorld(WorldFactorySettings settings, List<Zone> zones)
		{
			this.settings = settings;
			Zones = zones;
			// Until the player spawns, the first floor of the data counts as active.
			activeZone = zones[0];
			activeFloor = activeZone.Floors[0];
		}

		public List<Zone> Zones { get; private set; }
		public IZone ActiveZone { get { return activeZone; } }
		public IFloor ActiveFloor { get { return activeFloor; } }
		public IRoom ActiveRoom { get; private set; }
		public IRoomID ActiveRoomID { get { return ActiveRoom.RoomID; } }
		public int ActiveTilesetIndex { get { return activeFloor.TilesetIndex; } }
		public Texture RoomMeshTileset { get { return settings.GetRoomMeshTileset(ActiveTilesetIndex); } }
		public float TimeForLoadingPerFrame { get { return settings.TimeForLoadingPerFrame; } }
		public bool TransitionActive { get { return phase != Phase.None; } }
		public bool WaitingForRender { get; private set; }
		public ITransportationObject LastUsedEntryObject { get; private set; }
		public IItansShoppe ItansShoppe { get; set; }

		public void AddObject(IWorldObject obj)
		{
			worldObjects.Add(obj);
		}

		public void RemoveObject(IWorldObject obj)
		{
			worldObjects.Remove(obj);
		}

		public TileType GetTileTypeAt(Point tile)
		{
			return activeFloor.GetTileType(tile);
		}

		public int GetDecorationTypeAt(Point tile)
		{
			return activeFloor.GetDecorationType(tile);
		}

		public bool InsideCurrentRoom(Vector2 position)
		{
			var data = ActiveRoomID.Data;
			Vector2 origin = Core.Utility.Position.ToWorldPositionFromRoom(data.Index);
			return position.x >= origin.x && position.x < origin.x + data.Width
				&& position.y >= origin.y && position.y < origin.y + data.Height;
		}

		/// <summary>Builds the room, makes it active and has the spawner create the player in it.</summary>
		public void Spawn(RoomSetupData data, Point tile, IPlayerSpawn spawner)
		{
			var room = CreateRoom(data);
			room.LoadAll();
			LastUsedEntryObject = new TransportationObject(data, TransportationObjectType.Door, Core.Utility.Position.ToWorldFeetPosition(tile));
			spawner.SpawnPlayer(tile, room);
			room.EnterTransitionBegin(LastUsedEntryObject);
			room.EnterTransitionTick(1f);
			room.EnterTransitionEnd();
		}

		public void ChangeRoom(ITransportationObject triggeredObject)
		{
			if (TransitionActive)
				return;
			if (triggeredObject.Target != null) {
				Begin(triggeredObject, triggeredObject.Target, false, false);
				return;
			}
			// The door on a room's west wall has the shop on its west side: the player walks in from the right.
			shopDoor = FindObject((zone, room, obj) => obj.Transport == triggeredObject);
			ItansShoppe.CameFromTeleportRoom = shopDoor.Get<Direction>("Direction") == Direction.West;
			StartPhase(Phase.Shop);
			ItansShoppe.Initialize();
			ItansShoppe.Intro();
		}

		/// <summary>
		/// Where the player comes out of the shop: in front of the first door of a temple's first room,
		/// or of the shop door on the side he walked off.
		/// </summary>
		private TransportationObject ShopExit(ETeleportDestinations destination)
		{
			string zone = destination == ETeleportDestinations.Fire ? "FIRE"
				: destination == ETeleportDestinations.Ice ? "ICE"
				: destination == ETeleportDestinations.Portal ? "PORTAL" : null;
			Direction side = destination == ETeleportDestinations.PokemonGround ? Direction.East : Direction.West;
			var door = zone != null ? FindObject((z, room, obj) => z.Name == zone && room.Index.X == 0 && room.Index.Y == 0 && obj.Transport != null)
				: destination == ETeleportDestinations.PokemonGround || destination == ETeleportDestinations.SpecialRoom
				? FindObject((z, room, obj) => obj.Transport != null && obj.Transport.Target == null && obj.Get<Direction>("Direction") == side)
				: shopDoor;
			Vector2 front = door.Tile.ToWorldFeetPosition() - door.Get<Direction>("Direction").GetVectorFromDirection();
			return new TransportationObject(door.Transport.RoomID, TransportationObjectType.Door, front);
		}

		private StaticRoomObject FindObject(System.Func<Zone, RoomSetupData, StaticRoomObject, bool> match)
		{
			foreach (var zone in Zones)
				foreach (var floor in zone.Floors)
				foreach (RoomSetupData room in floor.Rooms)
					foreach (StaticRoomObject obj in room.StaticObjects)
						if (match(zone, room, obj))
							return obj;
			return null;
		}

		/// <summary>Replays the entry into the active room; immediately skips the waits (the screen is already black).</summary>
		public void RestartRoom(bool immediately = false)
		{
			if (!TransitionActive)
				Begin(LastUsedEntryObject, LastUsedEntryObject, true, immediately);
		}

		private void Begin(ITransportationObject trigger, ITransportationObject entry, bool restart, bool now)
		{
			triggeredObject = trigger;
			entryObject = entry;
			restarting = restart;
			immediately = now;
			oldRoom = ActiveRoom;
			newRoom = null;
			var type = trigger.TransportationType;
			scroll = !restart && entry.RoomID.Data.Floor == activeFloor
				&& type != TransportationObjectType.Stairs && type != TransportationObjectType.Portal;
			if (scroll)
				newRoom = CreateRoom(entry.RoomID.Data, false);

			StartPhase(Phase.Pre);
			foreach (var obj in worldObjects.ToArray())
				obj.PreRoomTransitionBegin(trigger, restart);
			oldRoom.PreExitBegin(trigger);
		}

		public void Tick()
		{
			WaitingForRender = false;
			if (phase == Phase.None)
				return;
			if (newRoom != null && !newRoom.HaveFinishedLoading) {
				newRoom.LoadNextBatch();
				WaitingForRender = true;
			}
			phaseTime += Constants.Elapsed;
			float f = Progress;
			bool loaded = newRoom == null || newRoom.HaveFinishedLoading;
			var objects = worldObjects.ToArray();

			switch (phase) {
				case Phase.Shop:
					if (ItansShoppe.Tick()) {
						ItansShoppe.Outro();
						StartPhase(Phase.ShopOutro);
					}
					break;

				case Phase.ShopOutro:
					if (!ItansShoppe.IsAnimating) {
						phase = Phase.None;
						ItansShoppe.Cleanup();
						if (!ItansShoppe.QuitToOutro) {
							var exit = ShopExit(ItansShoppe.TeleportDestination);
							Begin(exit, exit, true, false);
						}
					}
					break;

				case Phase.Pre:
					foreach (var obj in objects)
						obj.PreRoomTransitionTick(f);
					oldRoom.PreExitTick(f);
					if (f >= 1f && loaded)
						EndPreTransition(objects);
					break;

				case Phase.Scroll:
					foreach (var obj in objects)
						obj.RoomTransitionTick(f);
					oldRoom.ExitTransitionTick(f);
					newRoom.EnterTransitionTick(f);
					if (f >= 1f) {
						phase = Phase.None;
						foreach (var obj in objects)
							obj.RoomTransitionEnd();
						oldRoom.ExitTransitionEnd();
						newRoom.EnterTransitionEnd();
						DestroyRoom(oldRoom, false);
					}
					break;

				case Phase.FadeOut:
					foreach (var obj in objects)
						obj.ZoneTransitionFadeOutTick(f);
					oldRoom.ExitTransitionTick(f);
					if (f >= 1f) {
						StartPhase(Phase.Load);
						foreach (var obj in objects)
							obj.ZoneTransitionFadeOutEnd();
						oldRoom.ExitTransitionEnd();
						DestroyRoom(oldRoom, true);
						newRoom = CreateRoom(entryObject.RoomID.Data);
					}
					break;

				case Phase.Load:
					if (loaded) {
						StartPhase(Phase.FadeIn);
						newRoom.EnterTransitionBegin(entryObject);
						foreach (var obj in objects)
							obj.ZoneTransitionFadeInBegin();
					}
					break;

				case Phase.FadeIn:
					foreach (var obj in objects)
						obj.ZoneTransitionFadeInTick(f);
					newRoom.EnterTransitionTick(f);
					if (f >= 1f) {
						phase = Phase.None;
						foreach (var obj in objects)
							obj.ZoneTransitionEnd();
						newRoom.EnterTransitionEnd();
					}
					break;
			}
		}

		private void EndPreTransition(IWorldObject[] objects)
		{
			StartPhase(scroll ? Phase.Scroll : Phase.FadeOut);
			foreach (var obj in objects)
				obj.PreRoomTransitionEnd();
			oldRoom.PreExitEnd();
			if (scroll) {
				ActiveRoom = newRoom;
				LastUsedEntryObject = entryObject;
				foreach (var obj in objects)
					obj.RoomTransitionBegin(triggeredObject);
				oldRoom.ExitTransitionBegin(triggeredObject);
				newRoom.EnterTransitionBegin(entryObject);
			} else {
				foreach (var obj in objects)
					obj.ZoneTransitionBegin(triggeredObject, restarting);
				oldRoom.ExitTransitionBegin(triggeredObject);
			}
		}

		private float Progress
		{
			get {
				float duration = immediately ? 0f
					: phase == Phase.Pre ? PreTransitionTime
					: phase == Phase.Scroll ? RoomTransitionTime
					: phase == Phase.FadeOut ? FadeOutTime
					: phase == Phase.FadeIn ? FadeInTime : 0f;
				return duration > 0f ? Mathf.Clamp01(phaseTime / duration) : 1f;
			}
		}

		private void StartPhase(Phase next)
		{
			phase = next;
			phaseTime = 0f;
		}

		/// <summary>
		/// Builds a room from its data. A room on another floor makes that floor active first, since
		/// the room and its objects take the floor's tileset. Gates and auto-solid doors close again
		/// whenever their room is built, so their groups are re-armed.
		/// </summary>
		private IRoom CreateRoom(RoomSetupData data, bool activate = true)
		{
			if (activate) {
				activeFloor = (Floor)data.Floor;
				activeZone = (Zone)activeFloor.Zone;
				activeZone.ActiveFloorIndex = activeFloor.Index;
			}
			foreach (TriggerGroup group in data.TriggerGroups)
				if (group.HaveLinkedGates || data.StaticObjects.Cast<StaticRoomObject>().Any(o => o.Group == group && o.Get<bool>("IsAutoSolid")))
					group.Reset();
			var room = (IRoom)Object.Instantiate(settings.GetPrefab(ObjectType.Room));
			room.Transform.name = string.Format("Room {0} {1}-{2}", activeFloor.Folder, data.Index.X, data.Index.Y);
			room.Initialize(data);
			if (activate) {
				ActiveRoom = room;
				LastUsedEntryObject = entryObject;
			}
			return room;
		}

		private void DestroyRoom(IRoom room, bool withMaterials)
		{
			room.Destroy(withMaterials);
			Object.Destroy(room.Transform.gameObject);
		}
	}
}
