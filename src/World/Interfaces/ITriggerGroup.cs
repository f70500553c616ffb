using System;
using System.Collections.Generic;
using UnityEngine;

namespace World.Interfaces
{
	/// <summary>
	/// Links a room's triggers to what they open. It is on when every trigger is on, or once it has
	/// been opened by a bomb, by killing the room's enemies or by the save.
	/// </summary>
	public interface ITriggerGroup
	{
		event Action<ITriggerGroup> AllTriggersActivated;
		int GroupID { get; }
		bool IsAllTriggersOn { get; }
		List<GameObject> PortalObjects { get; }
		List<ITriggerObject> TriggerObjects { get; }
		void ActivateByBomb();
		void ActivateByJennycide();
		void Reset();
	}

	/// <summary>One trigger of a group, held by a pressure pad, fire basin or crystal.</summary>
	public interface ITrigger
	{
		ITriggerGroup Group { get; }
		bool IsActivated { get; }
		bool IsGroupActivated { get; }
		bool HaveLinkedGates { get; }
		void Activate();
		void Deactivate();
	}

	/// <summary>A room object that holds a trigger.</summary>
	public interface ITriggerObject : IRoomObject
	{
		ITrigger Trigger { get; set; }
		Vector3 SparklePosition { get; }
	}

	/// <summary>A trigger group the save has opened.</summary>
	public interface ITriggerUnlocked
	{
		string ZoneID { get; }
		int FloorIndex { get; }
		int RoomX { get; }
		int RoomY { get; }
		int GroupID { get; }
	}

	/// <summary>Runs the command of a triggered event.</summary>
	public interface ITriggeredEventExecutor
	{
		void Execute(string command, ITriggerGroup triggerGroup);
	}
}
