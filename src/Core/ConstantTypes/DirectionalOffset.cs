/*
 * Holds one serializable Vector2 offset per facing, and FromDirection returns the one matching a
 * Direction.
 */
using System;
using UnityEngine;

namespace Core.ConstantTypes {
    /// <summary>An offset for each of the four facings.</summary>
    [Serializable]
    public class DirectionalOffset {
        public Vector2 Right;
        public Vector2 Up;
        public Vector2 Left;
        public Vector2 Down;

        /// <summary>
        /// Leaves all four offsets at zero, as the PlayerAnimator field defaults build it.
        /// </summary>
        public DirectionalOffset() {
        }

        public DirectionalOffset(Vector2 right, Vector2 up, Vector2 left, Vector2 down) {
            Right = right;
            Up = up;
            Left = left;
            Down = down;
        }

        public Vector2 FromDirection(Direction direction) {
            switch (direction) {
            case Direction.Right: return Right;
            case Direction.Up: return Up;
            case Direction.Left: return Left;
            case Direction.Down: return Down;
            // Any value other than the four facings throws instead of falling back to zero.
            default: throw new EnumException(direction);
            }
        }
    }
}
