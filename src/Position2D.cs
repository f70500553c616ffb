using Core;
using UnityEngine;

/// <summary>
/// The 2D position and depth of an object, mapped onto its transform: the game's world position
/// (x, y growing downward) is Unity's (x, -y), and the depth is Unity's z. A larger depth is nearer
/// the viewer; with AutoDepth the depth follows y (GetDepth), so what stands lower is drawn in front.
/// </summary>
public class Position2D : MonoBehaviour {
    /// <summary>No depth reaches this; the world camera stands just beyond it.</summary>
    public const float MaxDepth = 100f;
    private const float DepthPerUnit = 0.01f;

    [SerializeField]
    private bool _autoDepth = true;

    public Vector2 Position {
        get { return FromVector3(transform.position); }
        set { transform.position = ToVector3(value, _autoDepth ? GetDepth(value) : Depth); }
    }

    public float Depth {
        get { return transform.position.z; }
        set { SetDepth(transform, value); }
    }

    /// <summary>When set, the depth follows the position from then on.</summary>
    public bool AutoDepth {
        get { return _autoDepth; }
        set {
            _autoDepth = value;
            if (value)
                Depth = GetDepth(Position);
        }
    }

    public Point TilePosition {
        get { return Core.Utility.Position.ToTilePosition(Position); }
        set { Position = Core.Utility.Position.ToWorldPosition(value); }
    }

    /// <summary>The depth of something standing at a world position.</summary>
    public static float GetDepth(Vector2 position) {
        return position.y * DepthPerUnit;
    }

    /// <summary>The depth of something standing at a Unity position.</summary>
    public static float GetDepth(Vector3 position) {
        return GetDepth(FromVector3(position));
    }

    public static void SetDepth(Transform transform, float depth) {
        Vector3 position = transform.position;
        position.z = depth;
        transform.position = position;
    }

    public static void Set2DPosition(Transform transform, Vector2 position, float depth) {
        transform.position = ToVector3(position, depth);
    }

    public static void Set2DPosition(Transform transform, Point tile, float depth) {
        Set2DPosition(transform, Core.Utility.Position.ToWorldPosition(tile), depth);
    }

    public static void Set2DPositionAutoDepth(Transform transform, Vector2 position) {
        transform.position = ToVector3WithAutoDepth(position);
    }

    public static void Set2DPositionAutoDepth(Transform transform, Point tile) {
        Set2DPositionAutoDepth(transform, Core.Utility.Position.ToWorldPosition(tile));
    }

    public static void Set2DPositionNoDepthChange(Transform transform, Vector2 position) {
        transform.position = ToVector3(position, transform.position.z);
    }

    public static Vector3 ToVector3(Vector2 position, float depth = 0f) {
        return new Vector3(position.x, -position.y, depth);
    }

    public static Vector3 ToVector3WithAutoDepth(Vector2 position) {
        return ToVector3(position, GetDepth(position));
    }

    public static Vector2 FromVector3(Vector3 position) {
        return new Vector2(position.x, -position.y);
    }
}
