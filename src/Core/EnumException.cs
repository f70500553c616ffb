using System;

namespace Core {
    /// <summary>Thrown where a switch meets an enum value it has no case for.</summary>
    public class EnumException : Exception {
        public EnumException(object value) : base("Unexpected enum value: " + value) {}
    }
}
