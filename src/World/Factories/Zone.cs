using System.Collections.Generic;
using World.Interfaces;

namespace World.Factories
{
	/// <summary>A zone of the world data and its floors.</summary>
	public class Zone : IZone
	{
		public Zone(string name)
		{
			Name = name;
			Floors = new List<Floor>();
		}

		public string Name { get; private set; }
		public int ActiveFloorIndex { get; set; }
		public List<Floor> Floors { get; private set; }
	}
}
