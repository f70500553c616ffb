/*
 * Stores a box as its top-left corner and size, derives Right, Bottom and Center from them, and
 * compares boxes by all four stored values.
 */
using UnityEngine;

namespace Core {
    /// <summary>An axis-aligned box in the game's y-down space: Top is the smaller y, Bottom = Top + Height.</summary>
    public struct Rectangle {
        private float x, y, width, height;

        public Rectangle(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// All four fields are zero, so Contains is false for every point, because no x is both at
        /// least 0 and below 0.
        /// </summary>
        public static Rectangle Empty { get { return new Rectangle(); } }

        public float Left { get { return x; } }
        public float Right { get { return x + width; } }
        public float Top { get { return y; } }
        public float Bottom { get { return y + height; } }
        public float Width { get { return width; } }
        public float Height { get { return height; } }
        public Vector2 Center { get { return new Vector2(x + width / 2f, y + height / 2f); } }

        /// <summary>Left and top edges are inside, right and bottom edges outside.</summary>
        public bool Contains(Vector2 point) {
            // For the box (0, 0, 1, 1), the point (0, 0) is inside while (1, 0.5) is outside.
            return point.x >= Left && point.x < Right && point.y >= Top && point.y < Bottom;
        }

        public static bool operator ==(Rectangle a, Rectangle b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Rectangle && this == (Rectangle)obj; }
        /// <summary>
        /// Shifts bind tighter than ^, so this is x ^ (y &lt;&lt; 2) ^ (width &gt;&gt; 2) ^ height
        /// over the fields' hash codes.
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ width.GetHashCode() >> 2 ^ height.GetHashCode(); }
    }
}
