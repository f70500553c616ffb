/*
 * An orb projectile that starts its particles when fired and is removed on its first collision. If
 * the player is among the colliders, it deals one bump damage. The removed flag makes the teardown
 * in Remove run at most once, so a ForceRemove call and a collision can both reach Remove without
 * a second base.Remove or Destroy.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.ConstantTypes;
using Coroutines;
using Core.Utility;
using UnityEngine;

internal class MagicOrbBullet : Projectile
{
    [SerializeField] private UnityEngine.ParticleSystem _particles;
    private bool removed = false;

    public override void Fire(Vector2 direction, Vector2 position)
    {
        base.Fire(direction, position);

        _particles.Play(true);

        Create(Constants.MagicOrbBullet);
    }

    protected override void CustomLateTick()
    {
    }

    protected override void Remove()
    {
        if (removed == false)
        {
            removed = true;
            base.Remove();

            _particles.Stop();
            // The destroy is delayed by the particle system's current playback time, in seconds,
            // so existing particles get that long to fade.
            Destroy(gameObject, _particles.time);
        }
    }

    /// <summary>
    /// Lets outside code end the orb early through the same guarded Remove.
    /// </summary>
    public void ForceRemove()
    {
        Remove();
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        foreach (RectCollider collidingObject in collidingObjects)
        {
            if ((collidingObject.CollisionTags & CollisionTags.Player) != 0)
            {
                Services.Player.Character.TakeDamage(
                    1,
                    Services.Player.Character.Collider.Center - Collider.Center,
                    DamageType.Bump
                );
                break;
            }
        }

        Remove();
    }

    public override void Teleport(Point tile)
    {
        Vector2 startPosition = Core.Utility.Position.ToWorldPosition(tile);
        position2D.Position = startPosition + Constants.TeleportWandTarget.IceBulletTeleportOffset;
    }
}
