using System;
using UnityEngine;

namespace Core.Collision {
    /// <summary>
    /// An axis-aligned box in world space (y down). Its top-left corner (Position) is its transform's
    /// position plus the offset. Only registered colliders take part in collisions.
    /// </summary>
    public class RectCollider : MonoBehaviour {
        [SerializeField] private Vector2 _size = Vector2.one;
        [SerializeField] private Vector2 _offset;
        [SerializeField] private CollisionTags _collisionTags;
        [SerializeField] private CollisionTags _collidesWithTags;
        [SerializeField] private bool _canGlideAround = true;

        /// <summary>(self, other) for each registered collider overlapping this one whose tags this one collides with.</summary>
        public event Action<RectCollider, RectCollider> CollisionCallback;
        /// <summary>The beam's vector (world space), each time a CollisionManager beam stops on this collider.</summary>
        public event Action<Vector2> BeamedCallback;

        public CollisionTags CollisionTags { get { return _collisionTags; } set { _collisionTags = value; } }
        public CollisionTags CollidesWithTags { get { return _collidesWithTags; } set { _collidesWithTags = value; } }
        /// <summary>The owner, for the other side of a collision to find.</summary>
        public object Tag { get; set; }
        public bool CanGlideAround { get { return _canGlideAround; } }

        public float Width { get { return _size.x; } set { _size.x = value; } }
        public float Height { get { return _size.y; } set { _size.y = value; } }
        internal Vector2 Size { get { return _size; } }
        internal bool Registered { get; set; }

        public Vector2 Position {
            get { var p = transform.position; return new Vector2(p.x, -p.y) + _offset; }
            set { transform.position = new Vector3(value.x - _offset.x, _offset.y - value.y, transform.position.z); }
        }
        public Vector2 Center { get { return Position + _size * 0.5f; } }
        public Vector3 UnityCenter { get { var c = Center; return new Vector3(c.x, -c.y, transform.position.z); } }
        public Vector2 TopLeft { get { return Position; } }
        public Vector2 TopRight { get { return Position + new Vector2(_size.x, 0f); } }
        public Vector2 BottomLeft { get { return Position + new Vector2(0f, _size.y); } }
        public Vector2 BottomRight { get { return Position + _size; } }
        public Vector2 CenterBottom { get { return Position + new Vector2(_size.x * 0.5f, _size.y); } }

        public Rectangle GetHitBox() {
            var p = Position;
            return new Rectangle(p.x, p.y, _size.x, _size.y);
        }

        public void ChangeTags(CollisionTags tags, CollisionTags collidesWith) {
            _collisionTags = tags;
            _collidesWithTags = collidesWith;
        }

        public void Register() { CollisionManager.Register(this); }
        public void Unregister() { CollisionManager.Unregister(this); }

        internal void Collided(RectCollider other) { if (CollisionCallback != null) CollisionCallback(this, other); }
        internal void Beamed(Vector2 vector) { if (BeamedCallback != null) BeamedCallback(vector); }

        private void OnDestroy() { Unregister(); }
    }
}
