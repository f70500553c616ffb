/*
 * Declares the room-object kinds the world tells apart by prefab type. Doors, stairs and edge
 * scrolls each hold their own transport as Me plus a link to another transport. Gates and
 * triggered events each hold a trigger group that opens or runs them. One crystal kind holds a
 * trigger, and the player spawn places the player. Most remaining kinds add no members.
 */
using Core;
using UnityEngine;

namespace World.Interfaces
{
	/// <summary>A door, warp or teleport destination: the factory links it and gives it its group.</summary>
	public interface IDoor : IRoomObject
	{
		ITransportationObject Me { get; set; }
		ITransportationObject LinkedDoor { get; set; }
		ITriggerGroup TriggerGroup { get; set; }
		Direction Direction { get; }
		Vector2 PlayerPosition { get; }
		Vector2 PlayerTransitionPosition { get; }
	}

	public interface IStair : IRoomObject
	{
		ITransportationObject Me { get; set; }
		ITransportationObject LinkedStair { get; set; }
		bool GoingUp { get; }
		Vector2 PlayerPosition { get; }
		Vector2 PlayerTransitionPosition { get; }
	}

	public interface IEdgeScroll : IRoomObject
	{
		ITransportationObject Me { get; set; }
		ITransportationObject LinkedObject { get; set; }
		Direction Direction { get; }
		int RoomWidth { get; set; }
		int RoomHeight { get; set; }
	}

	/// <summary>A gate or triggered event, opened or run by its trigger group.</summary>
	public interface IGate : IRoomObject
	{
		/// <summary>
		/// WorldFactory marks a gate's group HaveLinkedGates, and when the save is loaded, such
		/// groups are skipped rather than unlocked.
		/// </summary>
		ITriggerGroup TriggerGroup { get; set; }
	}

	public interface ITriggeredEvent : IRoomObject
	{
		ITriggerGroup TriggerGroup { get; set; }
	}

	/// <summary>
	/// ICrystal is the only kind in this file that holds a trigger; the marker kinds below differ
	/// by type alone.
	/// </summary>
	public interface ICrystal : ITriggerObject { }
	public interface IChest : IRoomObject { }
	public interface ISign : IRoomObject { }
	public interface IRemarkable : IRoomObject { }
	public interface IOldMan : IRoomObject { }
	public interface ICutTrigger : IRoomObject { }
	public interface IMainGate : IRoomObject { }
	public interface IStatue : IRoomObject { }
	public interface ILightBlock : IRoomObject { }
	public interface IMirror : IRoomObject { }
	public interface ITrack : IRoomObject { }
	public interface ITree : IRoomObject { }
	public interface IAnimatedTile : IRoomObject { }

	/// <summary>Creates the player in the starting room.</summary>
	public interface IPlayerSpawn : IRoomObject
	{
		void SpawnPlayer(Point tilePosition, IRoom startingRoom);
	}
}
