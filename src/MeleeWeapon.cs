/*
 * Base class for melee weapons that own one hit collider per facing direction. Awake routes every
 * collider's collision events to the subclass's CollisionCallback and tags each collider with the
 * weapon. Using turns on only the collider for the attack direction during a timed window, and
 * Aborted turns all of them off.
 */
using Core;
using UnityEngine;
using System.Collections;

public abstract class MeleeWeapon : Weapon {

    [SerializeField] Core.Collision.RectCollider _rightCollider;
    [SerializeField] Core.Collision.RectCollider _upCollider;
    [SerializeField] Core.Collision.RectCollider _leftCollider;
    [SerializeField] Core.Collision.RectCollider _downCollider;

    protected Core.Collision.RectCollider RightCollider {
        get {
            return _rightCollider;
        }
    }

    protected Core.Collision.RectCollider UpCollider {
        get {
            return _upCollider;
        }
    }

    protected Core.Collision.RectCollider LeftCollider {
        get {
            return _leftCollider;
        }
    }

    protected Core.Collision.RectCollider DownCollider {
        get {
            return _downCollider;
        }
    }

    protected Core.Collision.RectCollider ActiveCollider { get; private set; }

    protected abstract void CollisionCallback(Core.Collision.RectCollider self, Core.Collision.RectCollider other);

    /// <summary>
    /// All four serialized colliders must be assigned, and each gets the same callback, so the
    /// subclass sees hits from whichever one is registered.
    /// </summary>
    protected void Awake() {
        _rightCollider.CollisionCallback += CollisionCallback;
        _upCollider.CollisionCallback += CollisionCallback;
        _leftCollider.CollisionCallback += CollisionCallback;
        _downCollider.CollisionCallback += CollisionCallback;

        _rightCollider.Tag = this;
        _upCollider.Tag = this;
        _leftCollider.Tag = this;
        _downCollider.Tag = this;
    }

    private void SetActiveCollider(Direction weaponDirection) {
        switch (weaponDirection) {
        case Direction.Right:
            ActiveCollider = _rightCollider;
            break;
        case Direction.Up:
            ActiveCollider = _upCollider;
            break;
        case Direction.Left:
            ActiveCollider = _leftCollider;
            break;
        case Direction.Down:
            ActiveCollider = _downCollider;
            break;
        default:
            // Only the four cardinal directions are accepted; any other value throws.
            throw new EnumException(weaponDirection);
        }
    }

    /// <summary>
    /// Counts three timers down by Core.Constants.Elapsed once per frame. With colliderBegin 0.1,
    /// colliderEnd 0.3 and attackLength 0.5, the direction's collider is registered on the frame
    /// where 0.1 has passed, all colliders are unregistered on the frame where 0.3 has passed, and
    /// the coroutine ends once 0.5 has passed. A begin value of zero or less never registers a
    /// collider.
    /// </summary>
    protected IEnumerator Using(Direction attackDirection, float attackLength, float colliderBegin, float colliderEnd) {
        // Clears any collider left registered by an earlier attack before the new window starts.
        _rightCollider.Unregister();
        _upCollider.Unregister();
        _leftCollider.Unregister();
        _downCollider.Unregister();

        //  Wait one frame for the player's animation to update
        yield return null;

        while (attackLength > 0) {
            attackLength -= Core.Constants.Elapsed;

            if (colliderBegin > 0) {
                colliderBegin -= Core.Constants.Elapsed;
                if (colliderBegin <= 0) {
                    SetActiveCollider(attackDirection);
                    ActiveCollider.Register();
                }
            }

            // This runs after the begin step, so if both times run out on the same frame the
            // collider is registered and removed within that frame.
            if (colliderEnd > 0) {
                colliderEnd -= Core.Constants.Elapsed;
                if (colliderEnd <= 0) {
                    _rightCollider.Unregister();
                    _upCollider.Unregister();
                    _leftCollider.Unregister();
                    _downCollider.Unregister();
                }
            }

            yield return null;
        }
    }

    protected override void Aborted() {
        _rightCollider.Unregister();
        _upCollider.Unregister();
        _leftCollider.Unregister();
        _downCollider.Unregister();
    }
}
