using System;

namespace Core.ConstantTypes {
    /// <summary>Character data of the player, with the player's own movement and transition values.</summary>
    [Serializable]
    public class Player : Character {
        // The move vector is divided by it when two axes are held.
        public float DiagonalSpeedFactor;
        public float AttackKnockBackStrength;
        // Bands of the player's offset from a block, across the push, in which a push counts.
        public float PushHorizontalMin;
        public float PushHorizontalMax;
        public float PushVerticalMin;
        public float PushVerticalMax;
        public float PushWaitTime;
        // Fractions of a room transition (0..1).
        public float DoorFadeInTime;
        public float StairFadeInDelay;
        public float StairFadeInTime;
    }
}
