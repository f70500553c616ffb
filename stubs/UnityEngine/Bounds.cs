// Stand-in for the Unity engine's Bounds type.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 m_center;
        Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size) { m_center = center; m_extents = size * 0.5f; }

        public Vector3 center { get => m_center; set => m_center = value; }
        /// <summary>Full size: twice the extents.</summary>
        public Vector3 size { get => m_extents * 2f; set => m_extents = value * 0.5f; }
        public Vector3 extents { get => m_extents; set => m_extents = value; }
        public Vector3 min => m_center - m_extents;
        public Vector3 max => m_center + m_extents;

        /// <summary>True if the point is inside or on the box.</summary>
        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        /// <summary>Grows the box so it contains the point.</summary>
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z));
            hi = new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z));
            m_extents = (hi - lo) * 0.5f;
            m_center = lo + m_extents;
        }

        /// <summary>True if the two boxes overlap or touch.</summary>
        public bool Intersects(Bounds other)
        {
            Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
            return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
        }

        /// <summary>
        /// Unity's Bounds also defines == and != operators; this stub has neither, so compare with
        /// Equals.
        /// </summary>
        public override bool Equals(object other) =>
            other is Bounds b && m_center.Equals(b.m_center) && m_extents.Equals(b.m_extents);
        public override int GetHashCode() => m_center.GetHashCode() ^ (m_extents.GetHashCode() << 2);
        public override string ToString() => "Center: " + m_center + ", Extents: " + m_extents;
    }
}
