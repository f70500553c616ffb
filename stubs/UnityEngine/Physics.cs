// Stand-in for the Unity engine's physics parts used for mouse picking: rays, raycast hits, colliders and box colliders.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 _origin;
        Vector3 _direction;

        /// <summary>The direction is normalized, as in Unity.</summary>
        public Ray(Vector3 origin, Vector3 direction) { _origin = origin; _direction = direction.normalized; }

        public Vector3 origin { get { return _origin; } set { _origin = value; } }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return _origin + _direction * distance; }
        public override string ToString() { return "Origin: " + _origin + ", Dir: " + _direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        /// <summary>World box of the collider; the base collider is a point at the position.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>Casts the ray against this collider only; a disabled collider or inactive object is never hit.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = default(RaycastHit);
            if (!_enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
            float t;
            if (!HitDistance(ray, out t) || t > distance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = this };
            return true;
        }

        /// <summary>Ray against the bounds box (slab test); a ray starting inside the box does not hit it.</summary>
        bool HitDistance(Ray ray, out float t)
        {
            var b = bounds;
            Vector3 lo = b.min, hi = b.max, o = ray.origin, d = ray.direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = o[axis], da = d[axis], la = lo[axis], ha = hi[axis];
                if (Math.Abs(da) < 1e-9f)
                {
                    if (oa < la || oa > ha) { t = 0f; return false; }
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far) { t = 0f; return false; }
            }
            t = near;
            return near >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 _center;
        Vector3 _size = new Vector3(1f, 1f, 1f);

        public Vector3 center { get { return _center; } set { _center = value; } }
        public Vector3 size { get { return _size; } set { _size = value; } }

        /// <summary>Centre offset and size scaled by the world scale, around transform.position (rotation ignored).</summary>
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var worldSize = new Vector3(Math.Abs(_size.x * s.x), Math.Abs(_size.y * s.y), Math.Abs(_size.z * s.z));
                return new Bounds(transform.position + Vector3.Scale(_center, s), worldSize);
            }
        }
    }
}
