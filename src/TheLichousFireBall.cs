/*
 * A projectile fired along a vector that ignores mirrors, plays a looping sound while flying and
 * ends on its first collision. OnCollision shatters any ice mirrors listed before the player,
 * damages the player with fire if hit, then removes the fireball. Remove stops the sound and
 * particle emission and destroys the GameObject after the particles' start lifetime.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;

internal class TheLichousFireBall : Projectile
{
    // Refs

    [SerializeField]
    private AudioSource[] _fireballLoopSound;

    [SerializeField]
    private AudioSource[] _fireballHitsWallSound;

    private UnityEngine.ParticleSystem particles;
    private AudioSource loopSound;

    public override void Fire(Vector2 direction, Vector2 position)
    {
        base.Fire(direction, position);
        particles = GetComponentInChildren<UnityEngine.ParticleSystem>();
        Create(Constants.TheLichousFireBall);
        // With this false, LateTick skips both mirror branches and passes every contact to
        // OnCollision.
        IsReflectedByMirrors = false;
        loopSound = Services.AudioManager.Play(
          _fireballLoopSound,
          transform.position,
          AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;
    }

    protected override void Remove()
    {
        Destroy(loopSound);
        base.Remove();
        particles.enableEmission = false;
        Destroy(gameObject, particles.startLifetime);
        Services.AudioManager.PlayOneShot(
          _fireballHitsWallSound,
          transform.position,
          AudioManager.AudioLayer.World);
    }
    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        foreach (RectCollider col in collidingObjects)
        {
            if ((col.CollisionTags & CollisionTags.Player) != 0)
            {
                // Damage comes from the magic ball's constants, and the direction runs from this
                // collider's center to the player's.
                Services.Player.Character.TakeDamage(Constants.TheLichousMagicBall.Damage, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Fire);
                break;
            }
            else if ((col.CollisionTags & CollisionTags.IceMirror) != 0)
            {
                (col.Tag as IceMirror).Shatter();
            }
        }
        Remove();
    }

    void LateUpdate()
    {
        if (loopSound != null)
        {
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
        }
    }
}
