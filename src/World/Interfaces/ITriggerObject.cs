using UnityEngine;

namespace World.Interfaces {
    /// <summary>A trigger in a room (pressure pad, fire basin, crystal).</summary>
    public interface ITriggerObject {
        Vector3 SparklePosition { get; }
    }
}
