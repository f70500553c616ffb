using System;

namespace Core.ConstantTypes.Lightings {
    /// <summary>A lighting preset of a room.</summary>
    [Serializable]
    public class LightSettings {
        // Widens each light's reach by Mix - 1 tiles.
        public float Mix = 1f;
    }
}
