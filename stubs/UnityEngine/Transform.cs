// Stand-in for the Unity engine's Transform: parent/children, local and world position,
// rotation and scale, lookup of children by name or path.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [System.NonSerialized] Transform _parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                SetParentRaw(value);
                position = p;
                rotation = r;
                var ps = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
            }
        }

        public void SetParent(Transform p) { parent = p; }

        internal void SetParentRaw(Transform value)
        {
            if (_parent != null) _parent.children.Remove(this);
            _parent = value;
            if (value != null) value.children.Add(this);
        }

        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return children.Count; } }
        public int GetChildCount() { return children.Count; }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = (_parent == null ? point : _parent.InverseTransformPoint(point)) - localPosition;
            p = Quaternion.Inverse(localRotation) * p;
            return new Vector3(Div(p.x, localScale.x), Div(p.y, localScale.y), Div(p.z, localScale.z));
        }

        /// <summary>
        /// Adds the rotated step in the parent's space, so a scaled parent scales the world
        /// distance moved; Unity's Translate moves by the given length regardless of scale.
        /// </summary>
        public void Translate(Vector3 translation) { localPosition += localRotation * translation; }
        public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }

        /// <summary>A direct child by name, or a descendant by a path such as "Layers/Layer1".</summary>
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t._parent) if (t == other) return true;
            return false;
        }

        public void DetachChildren() { foreach (var c in children.ToList()) c.parent = null; }
    }
}
