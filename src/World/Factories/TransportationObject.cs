using UnityEngine;
using World.Interfaces;

namespace World.Factories
{
	/// <summary>
	/// The world's side of a door, stair, edge or warp, and of the spot where the player spawned. The
	/// player's positions come from the object while its room is built; an edge gets them from the
	/// edge the player leaves by.
	/// </summary>
	public class TransportationObject : ITransportationObject
	{
		private Vector2 playerPosition;
		private Vector2 playerTransitionPosition;

		public TransportationObject(IRoomID roomID, TransportationObjectType type, Vector2 playerPosition = default(Vector2))
		{
			RoomID = roomID;
			TransportationType = type;
			this.playerPosition = playerTransitionPosition = playerPosition;
		}

		public ITransportationObject Target { get; set; }
		public IRoomID RoomID { get; private set; }
		public TransportationObjectType TransportationType { get; private set; }
		public IRoomObject Instance { get; set; }

		public IDoor Door { get { return Instance as IDoor; } }
		public IStair Stair { get { return Instance as IStair; } }
		public IEdgeScroll EdgeScroll { get { return Instance as IEdgeScroll; } }

		public Vector2 PlayerPosition
		{
			get { return Door != null ? Door.PlayerPosition : Stair != null ? Stair.PlayerPosition : playerPosition; }
		}

		public Vector2 PlayerTransitionPosition
		{
			get { return Door != null ? Door.PlayerTransitionPosition : Stair != null ? Stair.PlayerTransitionPosition : playerTransitionPosition; }
		}

		public void SetEdgeScrollPosition(Vector2 currentPosition, Vector2 newPosition)
		{
			playerTransitionPosition = currentPosition;
			playerPosition = newPosition;
		}
	}
}
