/*
 * A laser bolt whose direction turns by a fixed angle every late tick, so its path curves, with
 * the sprite rotated to match. Any collision plays a hit sound and spawns a hit particle effect.
 * It damages the player if the player is among the colliders, then removes the laser. Removal
 * hides and deletes the sprite and destroys the object half a second later.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.ConstantTypes;
using Core.Utility;
using UnityEngine;

internal class Laser : Projectile
{
    [SerializeField] private AudioSource[] _hitSounds;
    [SerializeField] private float _rotation = 1f;
    private SpriteAnimation sprite;

    public override void Fire(Vector2 direction, Vector2 position)
    {
        base.Fire(direction, position);

        sprite = Services.AnimationManager.CreateAnimation("Laser", transform);
        sprite.Play("Idle");

        Create(Constants.Laser);

        // Rotate sprite to face correct direction
        sprite.Transform.localRotation = Quaternion.Euler(
            0f,
            0f,
            -(Mathf.Atan2(direction.y, direction.x)) * (180.0f / Mathf.PI)
        );
    }

    protected override void CustomLateTick()
    {
        // Rotate direction over time, which curves the laser
        Quaternion rotation = Quaternion.AngleAxis(_rotation, Vector3.forward);
        directionVector = rotation * directionVector;

        // Rotate sprite to face correct direction
        sprite.Transform.localRotation = Quaternion.Euler(
            0f,
            0f,
            -(Mathf.Atan2(directionVector.y, directionVector.x)) * (180.0f / Mathf.PI)
        );
    }

    protected override void Remove()
    {
        base.Remove();

        sprite.Visible = false;
        sprite.PackedSprite.Delete();
        Destroy(gameObject, 0.5f);
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        // The hit sound plays on every collision, whatever was struck.
        Services.AudioManager.PlayOneShot(_hitSounds, transform.position, AudioManager.AudioLayer.World);

        foreach (RectCollider collidingObject in collidingObjects)
        {
            if ((collidingObject.CollisionTags & CollisionTags.Player) != 0)
            {
                Services.Player.Character.TakeDamage(
                    Constants.Laser.Damage,
                    Services.Player.Character.Collider.Center - Collider.Center,
                    DamageType.Electricity
                );
                break;
            }
        }

        // The hit effect is parented to the laser's transform, which is destroyed 0.5 seconds
        // after Remove.
        Services.ParticleSystemManager.CreateParticleSystem("LaserHit", transform);
        Remove();
    }

    public override void Teleport(Point tile)
    {
        Vector2 startPosition = Core.Utility.Position.ToWorldPosition(tile);
        position2D.Position = startPosition + Constants.TeleportWandTarget.IceBulletTeleportOffset;
    }
}
