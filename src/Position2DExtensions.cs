using Core;
using UnityEngine;

/// <summary>The Position2D statics as extension methods on Transform, and the plain Vector2 and Point conversions.</summary>
public static class Position2DExtensions {
    public static void Set2DPositionAutoDepth(this Transform transform, Vector2 position) {
        Position2D.Set2DPositionAutoDepth(transform, position);
    }

    public static void Set2DPositionAutoDepth(this Transform transform, Point tile) {
        Position2D.Set2DPositionAutoDepth(transform, tile);
    }

    public static void Set2DPosition(this Transform transform, Vector2 position, float depth) {
        Position2D.Set2DPosition(transform, position, depth);
    }

    public static void SetDepth(this Transform transform, float depth) {
        Position2D.SetDepth(transform, depth);
    }

    public static void Set2DPositionNoDepthChange(this Transform transform, Vector2 position) {
        Position2D.Set2DPositionNoDepthChange(transform, position);
    }

    /// <summary>(x, y, z) as they are, without the y flip of Position2D.ToVector3.</summary>
    public static Vector3 ToVector3(this Vector2 vector, float z = 0f) {
        return new Vector3(vector.x, vector.y, z);
    }

    public static Vector2 ToWorldPosition(this Point tile) {
        return Core.Utility.Position.ToWorldPosition(tile);
    }
}
