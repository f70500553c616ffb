using System.Collections.Generic;
using UnityEngine;

namespace Core.Collision {
    /// <summary>
    /// Holds the registered colliders. Each update, between the Ticks and the LateTicks, it calls back
    /// every overlapping pair; movement asks it whether a collider fits somewhere. Disabled colliders
    /// take part in neither.
    /// </summary>
    public class CollisionManager : MonoBehaviour {
        private static readonly List<RectCollider> colliders = new List<RectCollider>();

        static CollisionManager() {
            UpdateManager.CollisionPass = Collide;
        }

        internal static void Register(RectCollider collider) {
            if (!collider.Registered) {
                collider.Registered = true;
                colliders.Add(collider);
            }
        }

        internal static void Unregister(RectCollider collider) {
            if (collider.Registered) {
                collider.Registered = false;
                colliders.Remove(collider);
            }
        }

        /// <summary>
        /// Whether the collider, with its top-left corner at position (its own when null), overlaps no
        /// registered collider whose tags it collides with. The blockers go into the list; with
        /// fireCallbacks, the overlaps are called back as in the collision pass.
        /// </summary>
        public static bool CanColliderBeHere(RectCollider collider, Vector2? position = null, bool fireCallbacks = false, List<RectCollider> blockers = null) {
            Vector2 at = position ?? collider.Position;
            bool free = true;
            foreach (RectCollider other in colliders.ToArray()) {
                if (other == collider || !other.enabled || (other.CollisionTags & collider.CollidesWithTags) == 0
                    || !Overlap(at, collider.Size, other.Position, other.Size)) {
                    continue;
                }
                free = false;
                if (blockers != null) {
                    blockers.Add(other);
                }
                if (fireCallbacks) {
                    Notify(collider, other);
                }
            }
            return free;
        }

        /// <summary>The collider centred on the tile.</summary>
        public static bool CanColliderBeHere(RectCollider collider, Point tile) {
            return CanColliderBeHere(collider, tile.ToWorldPosition() + (Vector2.one - collider.Size) * 0.5f);
        }

        /// <summary>
        /// Casts a ray (Unity space) against the registered colliders with a mask tag, calls back the
        /// first one hit and returns the length to it (the ray's length when nothing is hit). A
        /// collider holding the origin is not hit.
        /// </summary>
        public float Beam(Vector3 origin, Vector2 rayVector, CollisionTags mask) {
            var from = new Vector2(origin.x, -origin.y);
            var ray = new Vector2(rayVector.x, -rayVector.y);
            float nearest = 1f;
            RectCollider hit = null;
            foreach (RectCollider other in colliders) {
                if (other.enabled && (other.CollisionTags & mask) != 0) {
                    float t = Entry(from, ray, other.Position, other.Position + other.Size);
                    if (t < nearest) {
                        nearest = t;
                        hit = other;
                    }
                }
            }
            if (hit != null) {
                hit.Beamed(ray);
            }
            return nearest * ray.magnitude;
        }

        /// <summary>The collision pass, on the boxes as they stand when it starts.</summary>
        private static void Collide() {
            RectCollider[] all = colliders.ToArray();
            var at = new Vector2[all.Length];
            for (int i = 0; i < all.Length; i++) {
                at[i] = all[i].Position;
            }
            for (int i = 0; i < all.Length; i++) {
                for (int j = i + 1; j < all.Length; j++) {
                    RectCollider a = all[i], b = all[j];
                    if (((a.CollisionTags & b.CollidesWithTags) != 0 || (b.CollisionTags & a.CollidesWithTags) != 0)
                        && a.Registered && b.Registered && a.enabled && b.enabled && Overlap(at[i], a.Size, at[j], b.Size)) {
                        Notify(a, b);
                    }
                }
            }
        }

        /// <summary>Calls back a, then b if it is still registered, each when the other's tags match.</summary>
        private static void Notify(RectCollider a, RectCollider b) {
            if ((b.CollisionTags & a.CollidesWithTags) != 0) {
                a.Collided(b);
            }
            if ((a.CollisionTags & b.CollidesWithTags) != 0 && b.Registered) {
                b.Collided(a);
            }
        }

        private static bool Overlap(Vector2 a, Vector2 aSize, Vector2 b, Vector2 bSize) {
            return a.x < b.x + bSize.x && b.x < a.x + aSize.x && a.y < b.y + bSize.y && b.y < a.y + aSize.y;
        }

        /// <summary>The fraction of the ray at which it enters the box, or 1 when it misses or starts inside.</summary>
        private static float Entry(Vector2 from, Vector2 ray, Vector2 min, Vector2 max) {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++) {
                if (ray[axis] == 0f) {
                    if (from[axis] < min[axis] || from[axis] > max[axis]) {
                        return 1f;
                    }
                    continue;
                }
                float t1 = (min[axis] - from[axis]) / ray[axis], t2 = (max[axis] - from[axis]) / ray[axis];
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            return enter >= 0f && enter <= exit && enter < 1f ? enter : 1f;
        }
    }
}
