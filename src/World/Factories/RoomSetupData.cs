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
		public RoomSetupData(IFloor floor, Point index, int width, int height, int lightIndex)
		{
			Floor = floor;
			Index = index;
			Width = width;
			Height = height;
			LightIndex = lightIndex;
			StaticObjects = new List<IStaticRoomObject>();
			TriggerGroups = new List<ITriggerGroup>();
		}

		public IRoomID ID { get { return this; } }
		public RoomSetupData Data { get { return this; } }
		public IFloor Floor { get; private set; }
		public Point Index { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int LightIndex { get; private set; }
		public List<IStaticRoomObject> StaticObjects { get; private set; }
		public List<ITriggerGroup> TriggerGroups { get; private set; }
		public ITriggerGroup MonsterTriggerGroup { get; set; }
	}
}
