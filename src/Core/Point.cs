/*
 * Holds a whole-number tile or room position that compares by value through ==, != and Equals, and
 * adds componentwise with +.
 */
using UnityEngine;

namespace Core {
    /// <summary>A tile position (or room index): whole columns X and rows Y, rows growing downward.</summary>
    public struct Point {
        public int X;
        public int Y;

        public Point(int x, int y) {
            X = x;
            Y = y;
        }

        public static Point Zero { get { return new Point(0, 0); } }

        public static Point operator +(Point a, Point b) { return new Point(a.X + b.X, a.Y + b.Y); }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Point && this == (Point)obj; }
        /// <summary>
        /// Mixes the two coordinates with the prime 7919, so (1, 0) hashes to 7919 and (0, 1) to 1.
        /// </summary>
        public override int GetHashCode() { return X * 7919 + Y; }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }
}
