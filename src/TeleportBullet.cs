/*
 * A projectile fired in a direction that sends what it hits to the player's active teleport
 * target. Create loads the teleport wand data, starts a looping fly sound attached to the bullet,
 * spawns a particle trail and merges the configured tags into one mask. On a collision, hitting
 * anything collidable that is neither the player nor teleportable simply ends the bullet.
 * Otherwise, if the target can teleport, one teleportable collider is sent there, and the bullet
 * is removed in every case.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;

internal class TeleportBullet : Projectile
{
    // Settings
    [SerializeField]
    private CollisionTags[] _objectsToTeleport = new CollisionTags[1];

    /// <summary>
    /// The union of _objectsToTeleport, rebuilt in Create.
    /// </summary>
    CollisionTags objectsToTeleport;

    // Refs
    [SerializeField]
    private AudioSource[] _flySounds;
    [SerializeField]
    private AudioSource[] _disappearSounds;
    [SerializeField]
    private AudioSource _teleportSound;

    private AudioSource loopSound;
    ParticleSystem particles;

    public override void Fire(Direction direction, Vector2 position)
    {
        base.Fire(direction, position);

        Create();
    }

    protected virtual void Create()
    {
        base.Create(Core.Constants.TeleportWandBullet);

        loopSound = Services.AudioManager.Play(_flySounds, transform.position, AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;

        particles = new ParticleSystem("TeleportBullet", transform, true);
        // A Left shot moves the particle transform to the bullet's origin; other directions keep
        // the position the constructor gave it.
        if (direction == Direction.Left)
        {
            particles.Transform.localPosition = Vector3.zero;
        }

        objectsToTeleport = CollisionTags.None;
        for (int i = 0; i < _objectsToTeleport.Length; i++)
        {
            objectsToTeleport |= _objectsToTeleport[i];
        }
    }

    protected override void Remove()
    {
        base.Remove();
        particles.Emit = false;
        // The GameObject outlives the bullet by the particles' maximum energy, so particles
        // already emitted stay visible that long.
        Destroy(gameObject, particles.MaxEnergy);

        Destroy(loopSound);
        Services.AudioManager.PlayOneShot(
            _disappearSounds,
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

    /// <summary>
    /// Empty, so teleport requests leave the bullet where it is.
    /// </summary>
    public override void Teleport(Point tile) { }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        // Collidable tags minus the player and the teleportable tags. Example: if it collides with
        // tags A, Player and B, and B is teleportable, only A remains.
        CollisionTags checkWithTag = Collider.CollidesWithTags;
        checkWithTag &= ~CollisionTags.Player;
        checkWithTag &= ~objectsToTeleport;

        foreach (RectCollider col in collidingObjects)
        {
            if ((col.CollisionTags & checkWithTag) != 0)
            {
                Remove();
                return;
            }
        }

        if (Services.Player.ActiveTeleportTarget != null && Services.Player.ActiveTeleportTarget.CanTeleport)
        {
            bool skipPlayer = false;
            bool hasPlayer = false;
            bool hasSomethingElse = false;
            foreach (var col in collidingObjects)
            {
                if ((objectsToTeleport & col.CollisionTags) != 0)
                {
                    if ((col.CollisionTags & CollisionTags.Player) != 0)
                    {
                        hasPlayer = true;
                    }
                    else
                    {
                        hasSomethingElse = true;
                    }
                }
            }
            // When both the player and another teleportable object are hit, the other object is
            // teleported instead of the player.
            if (hasPlayer && hasSomethingElse)
            {
                skipPlayer = true;
            }
            foreach (RectCollider col in collidingObjects)
            {
                if (skipPlayer && (col.CollisionTags & CollisionTags.Player) != 0)
                {
                    continue;
                }
                if ((objectsToTeleport & col.CollisionTags) != 0)
                {
                    Services.AudioManager.PlayOneShot(
                        _teleportSound,
                        transform.position,
                        AudioManager.AudioLayer.World);

                    Services.Player.ActiveTeleportTarget.Teleport(col);
                    // Only the first eligible collider is teleported.
                    break;
                }
            }
        }
        // Reached whether or not anything was teleported.
        Remove();
    }
}
