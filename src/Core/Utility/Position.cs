using UnityEngine;

namespace Core.Utility {
    /// <summary>
    /// Conversions between tiles, rooms, world positions and directions. The world is the game's 2D
    /// space: one unit per tile (Constants.Tile), y growing downward, rooms of 17 x 13 tiles, room index
    /// (0, 0) one room from the origin (the map's grid has a border room all around). A tile's world position is its top-left corner, its feet position its centre.
    /// </summary>
    public static class Position {
        public const int RoomWidth = 17;
        public const int RoomHeight = 13;

        public static Vector2 ToWorldPosition(Point tile) {
            return new Vector2(tile.X * Constants.Tile.Width, tile.Y * Constants.Tile.Height);
        }

        public static Vector2 ToWorldFeetPosition(this Point tile) {
            return ToWorldPosition(tile) + new Vector2(Constants.Tile.Width / 2f, Constants.Tile.Height / 2f);
        }

        /// <summary>The tile under a world position; the casts truncate toward zero.</summary>
        public static Point ToTilePosition(this Vector2 position) {
            return new Point((int)(position.x / Constants.Tile.Width), (int)(position.y / Constants.Tile.Height));
        }

        /// <summary>The top-left tile of a room.</summary>
        public static Point ToTilePositionFromRoom(Point roomIndex) {
            return new Point((roomIndex.X + 1) * RoomWidth, (roomIndex.Y + 1) * RoomHeight);
        }

        public static Vector2 ToWorldPositionFromRoom(Point roomIndex) {
            return ToWorldPosition(ToTilePositionFromRoom(roomIndex));
        }

        public static Point ToRoomIndex(Point tile) {
            return new Point(Mathf.FloorToInt((float)tile.X / RoomWidth) - 1, Mathf.FloorToInt((float)tile.Y / RoomHeight) - 1);
        }

        public static Point ToRoomIndex(Vector2 position) {
            return new Point(Mathf.FloorToInt(position.x / Constants.Tile.Width / RoomWidth) - 1,
                Mathf.FloorToInt(position.y / Constants.Tile.Height / RoomHeight) - 1);
        }

        /// <summary>The unit step of a direction in world axes (Up is -y); zero for None.</summary>
        public static Vector2 GetVectorFromDirection(this Direction direction) {
            Point step = GetPointFromDirection(direction);
            return new Vector2(step.X, step.Y);
        }

        public static Point GetPointFromDirection(Direction direction) {
            switch (direction) {
                case Direction.Right: return new Point(1, 0);
                case Direction.Up: return new Point(0, -1);
                case Direction.Left: return new Point(-1, 0);
                case Direction.Down: return new Point(0, 1);
                case Direction.NorthWest: return new Point(-1, -1);
                default: return Point.Zero;
            }
        }

        /// <summary>The neighbour of a tile in a direction.</summary>
        public static Point GetPointFromDirection(Direction direction, Point tile) {
            return tile + GetPointFromDirection(direction);
        }

        /// <summary>The 4-way direction of the longer axis of a world vector; a tie goes to the vertical.</summary>
        public static Direction GeneralDirectionFromVector(this Vector2 vector) {
            if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
                return vector.x > 0f ? Direction.Right : Direction.Left;
            return vector.y > 0f ? Direction.Down : Direction.Up;
        }

        /// <summary>As GeneralDirectionFromVector, but None for a zero vector.</summary>
        public static Direction GetDirection(Vector2 vector) {
            return vector == Vector2.zero ? Direction.None : GeneralDirectionFromVector(vector);
        }

        public static Direction FlipDirection(this Direction direction) {
            switch (direction) {
                case Direction.Right: return Direction.Left;
                case Direction.Up: return Direction.Down;
                case Direction.Left: return Direction.Right;
                case Direction.Down: return Direction.Up;
                default: return direction;
            }
        }
    }
}
