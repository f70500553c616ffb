/*
 * Keeps one room object's data, and the live instance that CreateObject built from it.
 * CreateObject instantiates the prefab, copies the data's property values onto it by reflection,
 * and gives it the transport, group or trigger that fits the interfaces it implements. Visuals are
 * created last. Destroy undoes this. Transition calls reach the instance only while it exists.
 */
using System.Collections.Generic;
using System.Reflection;
using Core;
using UnityEngine;
using World.Interfaces;
using World.Settings;

namespace World.Factories
{
	/// <summary>
	/// A room object of the world data. When its room loads it instantiates its prefab, sets the
	/// properties the data gives, links it to its transport, trigger group or trigger, and creates its
	/// visuals; it relays the room's transitions to it and destroys it with the room.
	/// </summary>
	public class StaticRoomObject : IStaticRoomObject
	{
		private readonly PrefabListItem prefab;
		private readonly RoomSetupData room;
		private readonly Point tile;
		private readonly Dictionary<PropertyInfo, object> properties;
		private IRoomObject instance;

		public StaticRoomObject(ObjectType type, PrefabListItem prefab, RoomSetupData room, Point tile, Dictionary<PropertyInfo, object> properties)
		{
			Type = type;
			this.prefab = prefab;
			this.room = room;
			this.tile = tile;
			this.properties = properties;
		}

		public ObjectType Type { get; private set; }
		public Point Tile { get { return tile; } }
		public TransportationObject Transport { get; set; }
		public ITriggerGroup Group { get; set; }
		public Trigger Trigger { get; set; }

		/// <summary>The value the data sets on a property of the object, else the type's default.</summary>
		public T Get<T>(string property)
		{
			// A linear scan by property name that returns the first match. For example,
			// Get<bool>("IsAutoSolid") gives false when the data sets no such property.
			foreach (var p in properties)
				if (p.Key.Name == property)
					return (T)p.Value;
			return default(T);
		}

		public IRoomObject CreateObject(IRoom owningRoom)
		{
			// The prefab has to be both a PrefabListItem and an IRoomObject, or these casts throw.
			var item = (PrefabListItem)Object.Instantiate(prefab);
			instance = (IRoomObject)item;
			// Data values are set before any linking, so CreateVisuals sees them.
			foreach (var property in properties)
				property.Key.SetValue(item, property.Value, null);

			// Storing the instance lets the transport read player positions from the live door or
			// stair.
			if (Transport != null)
				Transport.Instance = instance;
			var door = instance as IDoor;
			// Doors, stairs and edges read Transport.Target directly, so they require a Transport.
			if (door != null) {
				door.Me = Transport;
				door.LinkedDoor = Transport.Target;
				door.TriggerGroup = Group;
			}
			var stair = instance as IStair;
			if (stair != null) {
				stair.Me = Transport;
				stair.LinkedStair = Transport.Target;
			}
			var edge = instance as IEdgeScroll;
			if (edge != null) {
				edge.Me = Transport;
				edge.LinkedObject = Transport.Target;
				// The edge gets the room's size in tiles.
				edge.RoomWidth = room.Width;
				edge.RoomHeight = room.Height;
			}
			var gate = instance as IGate;
			if (gate != null)
				gate.TriggerGroup = Group;
			var triggeredEvent = instance as ITriggeredEvent;
			if (triggeredEvent != null)
				triggeredEvent.TriggerGroup = Group;
			var triggerObject = instance as ITriggerObject;
			if (triggerObject != null)
				triggerObject.Trigger = Trigger;

			instance.CreateVisuals(tile, owningRoom);
			return instance;
		}

		public void Destroy(IRoom owningRoom)
		{
			// Does nothing before CreateObject, or on a second call, because the instance is
			// cleared afterwards.
			if (instance == null)
				return;
			instance.DestroyVisuals(owningRoom);
			Object.Destroy(((Component)instance).gameObject);
			instance = null;
		}

		/// <summary>
		/// Before CreateObject or after Destroy, these calls do nothing.
		/// </summary>
		public void EnterTransitionBegin() { if (instance != null) instance.EnterTransitionBegin(); }
		public void EnterTransitionTick(float f) { if (instance != null) instance.EnterTransitionTick(f); }
		public void EnterTransitionEnd() { if (instance != null) instance.EnterTransitionEnd(); }
		public void PreExitBegin() { if (instance != null) instance.PreExitBegin(); }
		public void PreExitTick(float f) { if (instance != null) instance.PreExitTick(f); }
		public void PreExitEnd() { if (instance != null) instance.PreExitEnd(); }
		public void ExitTransitionBegin() { if (instance != null) instance.ExitTransitionBegin(); }
		public void ExitTransitionTick(float f) { if (instance != null) instance.ExitTransitionTick(f); }
		public void ExitTransitionEnd() { if (instance != null) instance.ExitTransitionEnd(); }
	}
}
