/*
 * Declares what the world exposes: the active zone, floor and room, its tileset and loading
 * budget, room changes started from a transport, restarts, and tile queries by Point.
 */
using Core;
using UnityEngine;

namespace World.Interfaces
{
	/// <summary>The world: the active zone, floor and room, the room change protocol and the tile queries.</summary>
	public interface IWorld
	{
		IZone ActiveZone { get; }
		IFloor ActiveFloor { get; }
		IRoom ActiveRoom { get; }
		IRoomID ActiveRoomID { get; }
		int ActiveTilesetIndex { get; }
		Texture RoomMeshTileset { get; }
		float TimeForLoadingPerFrame { get; }
		bool TransitionActive { get; }
		bool WaitingForRender { get; }
		ITransportationObject LastUsedEntryObject { get; }
		/// <summary>
		/// ItansShoppe is the only writable member here, so the shop is handed to the world from
		/// outside.
		/// </summary>
		IItansShoppe ItansShoppe { get; set; }

		void Tick();
		void AddObject(IWorldObject obj);
		void RemoveObject(IWorldObject obj);
		void ChangeRoom(ITransportationObject triggeredObject);
		void RestartRoom(bool immediately = false);
		TileType GetTileTypeAt(Point tile);
		int GetDecorationTypeAt(Point tile);
		bool InsideCurrentRoom(Vector2 position);
	}
}
