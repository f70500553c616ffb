/*
 * A dumbbell projectile that flies inside a rectangle given by SetBounds, reflecting off its edges
 * and, if configured, steering toward the player. Both Fire overloads run Setup for data and
 * sprite. Each Tick applies homing after a delay and then reflects the direction if the position
 * is outside the bounds. Bounces beyond _maxBounces spawn an explosion and remove it, and so do
 * hits on the player or on non-boss NPC characters, unless _dontRemove is set. bounceBounds keeps
 * its default until SetBounds is called, so the bounds should be set before the first Tick.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.ConstantTypes;
using UnityEngine;

internal class FishbunjinDumbbell : Projectile
{
    [SerializeField] private AudioSource[] _hitPlayerSounds;
    [SerializeField] private AudioSource[] _despawnSounds;
    [SerializeField] private Vector2 _spriteOffset = Vector2.zero;
    [SerializeField] private int _maxBounces = 1;
    [SerializeField] private bool _isHoming = false;
    [SerializeField] private float _timeBeforeHome = 0.5f;
    [SerializeField] private bool _dontRemove = false;
    private SpriteAnimation sprite;
    private int numBounces = 0;
    private float homeTimer;
    private Bounds bounceBounds;

    /// <summary>
    /// Inclusive on every edge, so a position exactly on the boundary counts as inside and does not
    /// bounce.
    /// </summary>
    private bool IsInBounds()
    {
        Vector2 position = Position;
        return (position.x >= bounceBounds.min.x && position.x <= bounceBounds.max.x) &&
            (position.y >= bounceBounds.min.y && position.y <= bounceBounds.max.y);
    }

    /// <summary>
    /// Builds an inward-facing normal from whichever edges the position has crossed and mirrors
    /// directionVector about it.
    /// </summary>
    private void BounceToBounds()
    {
        Vector2 position = Position;
        Vector2 normal = Vector2.zero;

        // X Bounds
        if (position.x < bounceBounds.min.x)
        {
            position.x = bounceBounds.min.x + 0.1f;
            normal.x = 1.0f;
        }
        else if (position.x > bounceBounds.max.x)
        {
            position.x = bounceBounds.max.x - 0.1f;
            normal.x = -1.0f;
        }

        // Y Bounds
        if (position.y < bounceBounds.min.y)
        {
            position.y = bounceBounds.min.y + 0.1f;
            normal.y = 1.0f;
        }
        else if (position.y > bounceBounds.max.y)
        {
            position.y = bounceBounds.max.y - 0.1f;
            normal.y = -1.0f;
        }

        // Crossing a corner gives (±1, ±1), which normalizes to about (±0.707, ±0.707) and flips
        // both components. Past a single edge only that axis flips. For example, normal (1, 0) and
        // direction (-0.1, 0.05) give (0.1, 0.05).
        normal.Normalize();

        // Reflect
        directionVector = directionVector - (2.0f * normal * Vector2.Dot(normal, directionVector));

        // The post-increment compares the count from before this bounce. With _maxBounces 1, the
        // first bounce (0 >= 1 is false) only plays a sound and the second (1 >= 1) explodes. With
        // _dontRemove set, the short-circuit means the count is never incremented.
        if (_dontRemove == false && numBounces++ >= _maxBounces)
        {
            Transform explostion = Services.ParticleSystemManager.CreateParticleSystem(
                "Explosion"
            );
            explostion.localPosition = transform.position;
            Remove();
        }
        else
        {
            Services.AudioManager.PlayOneShot(_bounceSound, transform.position, AudioManager.AudioLayer.World);
        }
    }

    public override void Tick()
    {
        base.Tick();

        if (_isHoming)
        {
            // Counts down every tick. Once it drops below zero, homing runs on every tick from
            // then on.
            homeTimer -= Constants.Elapsed;

            if (homeTimer < 0.0f)
            {
                Vector2 direction = (Services.Player.Position - Position).normalized;
                // Eases the direction toward a 0.125-length vector aimed at the player, at twice
                // the elapsed time per tick. It then rescales to length 0.125, so speed stays
                // fixed whatever the blend produces.
                directionVector += ((direction * 0.125f) - directionVector) * 2.0f * Constants.Elapsed;
                directionVector = directionVector.normalized * 0.125f;
            }
        }

        if (IsInBounds() == false)
        {
            BounceToBounds();
        }
    }

    protected override void CustomLateTick()
    {
        base.CustomLateTick();
    }

    private void Setup()
    {
        Create(Constants.FishbunjinDumbbell);
        if (_isHoming)
        {
            // Homing dumbbells start at half speed, and homeTimer holds off steering for
            // _timeBeforeHome seconds.
            directionVector *= 0.5f;
            liveCounter *= 50f;
            homeTimer = _timeBeforeHome;
        }

        sprite = Services.AnimationManager.CreateAnimation("Fishbunjin", transform);
        sprite.PackedSprite.autoResize = true;
        sprite.PackedSprite.width = 1.0f;
        sprite.PackedSprite.height = 0.8f;
        sprite.Transform.localPosition = _spriteOffset;
        sprite.Play("Dumbbell");
    }

    /// <summary>
    /// Both Fire overloads share Setup, so aiming by Direction or by vector yields the same data,
    /// sprite and homing setup.
    /// </summary>
    public override void Fire(Direction direction, Vector2 position)
    {
        base.Fire(direction, position);
        Setup();
    }

    public override void Fire(Vector2 direction, Vector2 position)
    {
        base.Fire(direction, position);
        Setup();
    }

    public void SetBounds(Bounds bounds)
    {
        bounceBounds = bounds;
    }

    protected override void Remove()
    {
        base.Remove();

        // The despawn sound is played at the current position before the sprite and object are
        // destroyed.
        Services.AudioManager.PlayOneShot(_despawnSounds, transform.position, AudioManager.AudioLayer.World);

        sprite.Destroy();
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// A public route to Remove: it plays the despawn sound and destroys the object immediately.
    /// </summary>
    public void KillBell()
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
                    Constants.FishbunjinDumbbell.Damage,
                    (Services.Player.Character.Collider.Center - Collider.Center).normalized * 2.0f,
                    DamageType.Misc
                );
                Services.AudioManager.PlayOneShot(_hitPlayerSounds, AudioManager.AudioLayer.World);

                // With _dontRemove set, the dumbbell keeps flying after a hit. In every case only
                // the first matching collider in the list is handled.
                if (_dontRemove == false)
                {
                    Remove();
                }

                break;
            }

            // This checks CollisionTags of the other collider, as the player branch does.
            if ((collidingObject.CollisionTags & CollisionTags.Npc) != 0)
            {
                Character character = collidingObject.Tag as Character;

                // Characters owned by an IBoss are skipped. Colliders whose Tag is not a Character
                // are also skipped, and the loop moves on to the next collider.
                if (character != null && (character.Owner is IBoss) == false)
                {
                    character.TakeDamage(
                        Constants.FishbunjinDumbbell.Damage,
                        (character.Collider.Center - Collider.Center).normalized * 2.0f,
                        DamageType.Misc
                    );
                    Services.AudioManager.PlayOneShot(_hitPlayerSounds, AudioManager.AudioLayer.World);

                    if (_dontRemove == false)
                    {
                        Remove();
                    }

                    break;
                }
            }
        }
    }

    protected override void OnReflect()
    {
        Collider.CollidesWithTags |= CollisionTags.Enemy;
    }

    public override void Teleport(Point tile)
    {
        Vector2 startPosition = Core.Utility.Position.ToWorldPosition(tile);
        position2D.Position = startPosition + new Vector2(0.5f, 0.05f);
    }
}
