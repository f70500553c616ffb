/*
 * A projectile fired in a direction that mirrors can reflect, and that ends on its first
 * collision. Each reflection adds enemies to its collider's tags, so a bounced ball can hit them.
 * OnCollision damages the player by the configured amount or an enemy by 1, stopping at the first
 * match, then removes the ball. Remove stops particle emission, destroys the loop sound's
 * GameObject and destroys the ball after the particles' start lifetime.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;

internal class TheLichousMagicBall : Projectile
{
    // Refs

    [SerializeField]
    private AudioSource[] _disappearSound;

    [SerializeField]
    private AudioSource[] _loopSound;

    private UnityEngine.ParticleSystem particles;
    private AudioSource loopSound;

    public override void Fire(Direction direction, Vector2 position)
    {
        base.Fire(direction, position);

        particles = GetComponentInChildren<UnityEngine.ParticleSystem>();
        Create(Constants.TheLichousMagicBall);
        particles.enableEmission = true;
        loopSound = Services.AudioManager.Play(
          _loopSound,
          transform.position,
          AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;
    }

    protected override void Remove()
    {
        base.Remove();
        particles.enableEmission = false;
        Destroy(gameObject, particles.startLifetime);
        Destroy(loopSound.gameObject);
        Services.AudioManager.PlayOneShot(
          _disappearSound,
          transform.position,
          AudioManager.AudioLayer.World);
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        foreach (RectCollider col in collidingObjects)
        {
            if ((col.CollisionTags & CollisionTags.Player) != 0)
            {
                // The damage direction runs from the ball's collider center to the player's.
                Services.Player.Character.TakeDamage(Constants.TheLichousMagicBall.Damage, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Bump);
                break;
            }
            else if ((col.CollisionTags & CollisionTags.Enemy) != 0)
            {
                (col.Tag as Character).TakeDamage(1, Vector2.zero, DamageType.Bump);
                break;
            }
        }
        Remove();
    }

    protected override void OnReflect()
    {
        // ORing the tag in again on later reflections changes nothing further.
        Collider.CollidesWithTags |= CollisionTags.Enemy;
        Services.AudioManager.PlayOneShot(
          _bounceSound,
          transform.position,
          AudioManager.AudioLayer.World);
    }

    void LateUpdate()
    {
        if (loopSound != null)
        {
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
        }
    }
}
