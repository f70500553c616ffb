using UnityEngine;

namespace World.Interfaces
{
	/// <summary>Something a sparkle trail can fly to (a living enemy).</summary>
	public interface ISparkleObject
	{
		Vector3 SparklePosition { get; }
	}
}
