using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using World.Interfaces;

namespace World.Factories
{
	/// <summary>
	/// A room's trigger group. It opens when its last trigger comes on, or by a bomb or the death of
	/// the room's enemies, and raises AllTriggersActivated each time it is opened.
	/// </summary>
	public class TriggerGroup : ITriggerGroup
	{
		private readonly List<Trigger> triggers = new List<Trigger>();
		private bool isOpen;

		public TriggerGroup(int groupID, bool isOpen = false)
		{
			GroupID = groupID;
			this.isOpen = isOpen;
			PortalObjects = new List<GameObject>();
			TriggerObjects = new List<ITriggerObject>();
		}

		public event Action<ITriggerGroup> AllTriggersActivated;

		public int GroupID { get; private set; }
		public bool IsAllTriggersOn { get { return isOpen; } }
		public List<GameObject> PortalObjects { get; private set; }
		public List<ITriggerObject> TriggerObjects { get; private set; }

		/// <summary>Gates close again whenever their room is built, so their group is re-armed then.</summary>
		public bool HaveLinkedGates { get; set; }

		public Trigger AddTrigger()
		{
			var trigger = new Trigger(this);
			triggers.Add(trigger);
			return trigger;
		}

		/// <summary>Opened by the save: on from the start, without the event.</summary>
		public void Unlock()
		{
			isOpen = true;
		}

		public void ActivateByBomb()
		{
			Open();
		}

		public void ActivateByJennycide()
		{
			Open();
		}

		public void Reset()
		{
			isOpen = false;
			foreach (var trigger in triggers)
				trigger.Deactivate();
		}

		internal void TriggerChanged()
		{
			if (!isOpen && triggers.All(t => t.IsActivated))
				Open();
		}

		private void Open()
		{
			isOpen = true;
			if (AllTriggersActivated != null)
				AllTriggersActivated(this);
		}
	}

	/// <summary>One trigger of a group.</summary>
	public class Trigger : ITrigger
	{
		private readonly TriggerGroup group;

		public Trigger(TriggerGroup group)
		{
			this.group = group;
		}

		public ITriggerGroup Group { get { return group; } }
		public bool IsActivated { get; private set; }
		public bool IsGroupActivated { get { return group.IsAllTriggersOn; } }
		public bool HaveLinkedGates { get { return group.HaveLinkedGates; } }

		public void Activate()
		{
			IsActivated = true;
			group.TriggerChanged();
		}

		public void Deactivate()
		{
			IsActivated = false;
		}
	}
}
