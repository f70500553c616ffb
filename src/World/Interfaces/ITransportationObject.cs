using UnityEngine;

namespace World.Interfaces
{
	/// <summary>How a transport takes the player to the next room.</summary>
	public enum TransportationObjectType
	{
		Door,
		DoorOnly,
		DoorWithMapState,
		ManualDoor,
		EdgeScroll,
		Portal,
		Stairs,
	}

	/// <summary>
	/// The world's side of a door, stair, edge or warp: where it stands, where it leads and where the
	/// player walks in through it.
	/// </summary>
	public interface ITransportationObject
	{
		ITransportationObject Target { get; }
		IRoomID RoomID { get; }
		TransportationObjectType TransportationType { get; }
		Vector2 PlayerPosition { get; }
		Vector2 PlayerTransitionPosition { get; }
		IDoor Door { get; }
		IStair Stair { get; }
		IEdgeScroll EdgeScroll { get; }
		void SetEdgeScrollPosition(Vector2 currentPosition, Vector2 newPosition);
	}
}
