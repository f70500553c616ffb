using UnityEngine;

namespace World.Interfaces {
    /// <summary>A target hint sparkles fly to.</summary>
    public interface ISparkleObject {
        Vector3 SparklePosition { get; }
    }
}
