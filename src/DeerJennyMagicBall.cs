/*
 * A projectile that turns on a child particle emitter and a looping world sound when fired. On its
 * first collision it damages the player or, once reflected or teleported, an enemy, and then
 * removes itself. Fire caches the particle system that Remove reads, so Fire has to run before
 * Remove. Remove stops emission, keeps the object alive until the existing particles fade, and
 * stops and destroys the loop sound.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.ConstantTypes;
using Core.Utility;
using UnityEngine;

internal class DeerJennyMagicBall : Projectile
{
    [SerializeField] private AudioSource[] _hitPlayerSounds;
    [SerializeField] private AudioSource[] _hitBossSounds;
    [SerializeField] private AudioSource _despawnSound;
    [SerializeField] private AudioSource _loopSound;
    [SerializeField] private AudioSource _teleportSound;
    private UnityEngine.ParticleSystem particles;

    public override void Fire(Direction direction, Vector2 position)
    {
        base.Fire(direction, position);

        // Cached here because Remove uses it both to stop emission and to time the delayed
        // destroy.
        particles = GetComponentInChildren<UnityEngine.ParticleSystem>();

        Create(Constants.DeerJennyMagicBall);
        particles.enableEmission = true;
        // The field is overwritten with the source that Play returns, so the later Stop and
        // Destroy act on that returned instance.
        _loopSound = Services.AudioManager.Play(_loopSound, AudioManager.AudioLayer.World);
        _loopSound.loop = true;
    }

    protected override void Remove()
    {
        base.Remove();

        particles.enableEmission = false;
        // The object lingers for the particles' start lifetime so particles already emitted can
        // finish instead of vanishing.
        Destroy(gameObject, particles.startLifetime);
        Services.AudioManager.PlayOneShot(_despawnSound, AudioManager.AudioLayer.World);

        _loopSound.Stop();
        Destroy(_loopSound.gameObject);
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        foreach (RectCollider collidingObject in collidingObjects)
        {
            if ((collidingObject.CollisionTags & CollisionTags.Player) != 0)
            {
                Services.Player.Character.TakeDamage(
                    Constants.DeerJennyMagicBall.Damage,
                    Services.Player.Character.Collider.Center - Collider.Center,
                    DamageType.Misc
                );
                Services.AudioManager.PlayOneShot(_hitPlayerSounds, AudioManager.AudioLayer.World);
                // Only the first matching collider is handled, and the ball is removed after the
                // loop whether or not anything matched.
                break;
            }

            if ((collidingObject.CollisionTags & CollisionTags.Enemy) != 0)
            {
                (collidingObject.Tag as Character).TakeDamage(1, Vector2.zero, DamageType.Bump);
                Services.AudioManager.PlayOneShot(_hitBossSounds, AudioManager.AudioLayer.World);
                break;
            }
        }

        Remove();
    }

    protected override void OnReflect()
    {
        // Adding Enemy to the collision mask lets a reflected ball reach the enemy branch of
        // OnCollision, which deals one bump damage.
        Collider.CollidesWithTags |= CollisionTags.Enemy;
    }

    public override void Teleport(Point tile)
    {
        Vector2 startPosition = Core.Utility.Position.ToWorldPosition(tile);
        position2D.Position = startPosition + new Vector2(0.5f, 0.05f);
        // Teleporting arms the ball against enemies in the same way a reflect does.
        Collider.CollidesWithTags |= CollisionTags.Enemy;
        Services.AudioManager.PlayOneShot(_teleportSound, AudioManager.AudioLayer.World);
    }
}
