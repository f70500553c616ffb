/*
 * Keeps a registry from command strings to executor lists and sends each command to every executor
 * listed for it. Awake creates the dictionary and joins UpdateManager. Initialize then publishes
 * the static instance and, one frame later, adds the manager to the world. Cleanup clears the
 * instance again. The static Add, Remove and RunCommand all go through that instance, so they need
 * Initialize to have run and Cleanup not yet.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Utility;
using UnityEngine;
using Object = UnityEngine.Object;
using World.Interfaces;

/// <summary>
/// Manages world-global event.
/// </summary>
public class EventManager : MonoBehaviour, IUpdatable, IWorldObject
{
	#region Fields
	#region Singleton Instance
	/// <summary>
	/// Set in Initialize and cleared in Cleanup; the static methods read it without a null check.
	/// </summary>
	private static EventManager instance = null;
	#endregion

	/// <summary>
	/// Each list holds distinct executors in the order they were added, which is the order
	/// RunCommand calls them.
	/// </summary>
	private Dictionary<string, List<ITriggeredEventExecutor>> executors;
	#endregion


	#region Properties
	#region IUpdatable Properties
	/// <see cref="IUpdatable.UpdateOrder"/>
	public int UpdateOrder { get { return this.StartOrder; } }
	/// <see cref="IStartable.StartOrder"/>
	public int StartOrder { get { return Constants.StartupOrder.AudioManager; } }
	#endregion
	#endregion


	#region Methods
	#region Public Methods
	#region MonoBehaviour Methods
	private void Awake()
	{
		Components.ShowErrorOnMultipleInstances<EventManager>(this);
		UpdateManager.Add(this);

		// Built in Awake, so it already exists when Initialize publishes the instance.
		this.executors = new Dictionary<string, List<ITriggeredEventExecutor>>();
	}
	#endregion

	#region IStartable Methods
	/// <see cref="IStartable.Initialize"/>
	public void Initialize()
	{
		EventManager.instance = this;
		StartCoroutine(Init());
	}

	private IEnumerator Init()
	{
		// Wait one frame before registering with the world
		yield return null;
		Services.World.AddObject(this);
	}

	/// <see cref="IStartable.Cleanup"/>
	public void Cleanup()
	{
		EventManager.instance = null;
	}
	#endregion

	#region IUpdatable Methods
	/// <see cref="IUpdatable.Tick"/>
	public void Tick() { }

	/// <see cref="IUpdatable.LateTick"/>
	public void LateTick() { }
	#endregion

	#region IWorldObject Methods
	/// <see cref="IWorldObject.PreRoomTransitionBegin"/>
	public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) { }

	/// <see cref="IWorldObject.PreRoomTransitionTick"/>
	public void PreRoomTransitionTick(float f) { }

	/// <see cref="IWorldObject.PreRoomTransitionEnd"/>
	public void PreRoomTransitionEnd() { }
	
	/// <see cref="IWorldObject.RoomTransitionBegin"/>
	public void RoomTransitionBegin(ITransportationObject triggeredObject) { }
	
	/// <see cref="IWorldObject.RoomTransitionTick"/>
	public void RoomTransitionTick(float f) { }
	
	/// <see cref="IWorldObject.RoomTransitionEnd"/>
	public void RoomTransitionEnd() { }


	/// <see cref="IWorldObject.ZoneTransitionBegin"/>
	public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) { }

	/// <see cref="IWorldObject.ZoneTransitionFadeOutTick"/>
	public void ZoneTransitionFadeOutTick(float f) { }

	/// <see cref="IWorldObject.ZoneTransitionFadeOutEnd"/>
	public void ZoneTransitionFadeOutEnd() { }

	/// <see cref="IWorldObject.ZoneTransitionFadeInBegin"/>
	public void ZoneTransitionFadeInBegin() { }

	/// <see cref="IWorldObject.ZoneTransitionFadeInTick"/>
	public void ZoneTransitionFadeInTick(float f) { }

	/// <see cref="IWorldObject.ZoneTransitionEnd"/>
	public void ZoneTransitionEnd() { }
	#endregion

	#region EventManager Methods
	/// <see cref="executors"/>
	public static void Add(string command, ITriggeredEventExecutor executor)
	{
		// An executor already listed for this command is not added again, so repeated Add calls
		// leave one entry.
		if (instance.executors.ContainsKey(command))
		{
			if (!instance.executors[command].Contains(executor))
			{
				instance.executors[command].Add(executor);
			}
		}
		else
		{
			// The first executor for a command creates its list; for example, adding a, then a,
			// then b under one command gives the list [a, b].
			instance.executors.Add(command, new List<ITriggeredEventExecutor>());
			instance.executors[command].Add(executor);
		}
	}

	/// <see cref="executors"/>
	public static void Remove(string command, ITriggeredEventExecutor executor)
	{
		// Removing a pair that was never added does nothing, and an emptied list keeps its key, so
		// RunCommand then calls no one and logs nothing.
		if (instance.executors.ContainsKey(command) && instance.executors[command].Contains(executor))
		{
			instance.executors[command].Remove(executor);
		}
	}

	public static void RunCommand(string command, ITriggerGroup triggerGroup)
	{
		if (instance.executors.ContainsKey(command))
		{
			// Execute must not Add or Remove under the same command, since changing a List<T>
			// during foreach throws InvalidOperationException.
			foreach (ITriggeredEventExecutor executor in instance.executors[command])
			{
				executor.Execute(command, triggerGroup);
			}
		}
		else
		{
			// Reached only for commands that have never been added.
			Debug.Log(string.Format("No listeners for the [{0}] event.", command));
		}
	}
	#endregion
	#endregion
	#endregion
}
