// Stand-in for the Unity engine's Rect type.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float m_x, m_y, m_width, m_height;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }

        /// <summary>Moves the rect; width is kept.</summary>
        public float x { get => m_x; set => m_x = value; }
        /// <summary>Moves the rect; height is kept.</summary>
        public float y { get => m_y; set => m_y = value; }
        public float width { get => m_width; set => m_width = value; }
        public float height { get => m_height; set => m_height = value; }

        /// <summary>Setting a min edge keeps the opposite (max) edge in place.</summary>
        public float xMin { get => m_x; set { float max = xMax; m_x = value; m_width = max - m_x; } }
        public float yMin { get => m_y; set { float max = yMax; m_y = value; m_height = max - m_y; } }
        public float xMax { get => m_x + m_width; set => m_width = value - m_x; }
        public float yMax { get => m_y + m_height; set => m_height = value - m_y; }

        /// <summary>Setting the center moves the rect; the size is kept.</summary>
        public Vector2 center
        {
            get => new Vector2(m_x + m_width / 2f, m_y + m_height / 2f);
            set { m_x = value.x - m_width / 2f; m_y = value.y - m_height / 2f; }
        }

        /// <summary>True if the point is within [xMin, xMax) x [yMin, yMax).</summary>
        public bool Contains(Vector2 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        public override bool Equals(object other) =>
            other is Rect r && m_x.Equals(r.m_x) && m_y.Equals(r.m_y) && m_width.Equals(r.m_width) && m_height.Equals(r.m_height);
        public override int GetHashCode() =>
            m_x.GetHashCode() ^ (m_width.GetHashCode() << 2) ^ (m_y.GetHashCode() >> 2) ^ (m_height.GetHashCode() >> 1);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height);
    }
}
