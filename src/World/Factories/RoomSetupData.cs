using System.Collections.Generic;
using Core;
using World.Interfaces;

namespace World.Factories
{
	/// <summary>
	/// One room of the world data: its top-left screen on the floor, its size in tiles (17x13 per
	/// screen), its lighting, static objects and trigger groups. It is also the room's ID.
	/// </summary>
	public class RoomSetupData : IRoomID
	{
		public RoomSetupData()
		{
			StaticObjects = new List<IStaticRoomObject>();
			TriggerGroups = new List<ITriggerGroup>();
		}

		public IRoomID ID { get { return this; } }
		public RoomSetupData Data { get { return this; } }
		public IFloor Floor { get; set; }
		public Point Index { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int LightIndex { get; set; }
		public List<IStaticRoomObject> StaticObjects { get; private set; }
		public List<ITriggerGroup> TriggerGroups { get; private set; }
		public ITriggerGroup MonsterTriggerGroup { get; set; }
	}
}
