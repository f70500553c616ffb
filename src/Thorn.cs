/*
 * A spike projectile fired along a vector, with its own sprite and smoke trail, that damages the
 * player on contact and ends on its first collision. Fire builds the sprite and particles before
 * Create and then turns the sprite to face the vector.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using UnityEngine;

internal class Thorn : Projectile
{
    SpriteAnimation sprite;
    ParticleSystem particles;

    public override void Fire(Vector2 direction, Vector2 position)
    {
        base.Fire(direction, position);

        sprite = Services.AnimationManager.CreateAnimation("Thorn", transform);
        sprite.Play("Idle");

        particles = new ParticleSystem("AirSmokeTrail", transform, true);
        if (this.direction == Direction.Left)
        {
            particles.Transform.localPosition = Vector3.zero;
            sprite.Transform.localPosition = Vector3.zero;
        }

        Create(Constants.Thorn);

        // The rotation is minus the vector's angle in degrees: (1,0) gives 0 and (0,1) gives -90.
        sprite.Transform.localRotation = Quaternion.Euler(0f, 0f, -Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
    }

    protected override void CustomLateTick() { }

    protected override void Remove()
    {
        base.Remove();

        sprite.Visible = false;
        particles.Emit = false;
        sprite.PackedSprite.Delete();

        // The sprite is hidden and deleted at once, but the GameObject stays for the particles'
        // maximum energy so the trail remains.
        Destroy(gameObject, particles.MaxEnergy);
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        foreach (RectCollider col in collidingObjects)
        {
            if ((col.CollisionTags & CollisionTags.Player) != 0)
            {
                Services.Player.Character.TakeDamage(Constants.Axe.Damage, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Spike);
                break;
            }
        }

        Remove();
    }

    public override void Teleport(Point tile)
    {
        Vector2 worldPosition = Core.Utility.Position.ToWorldPosition(tile);
        // Moves to the tile's world position plus the ice bullet teleport offset.
        position2D.Position = worldPosition + Constants.TeleportWandTarget.IceBulletTeleportOffset;
    }
}
