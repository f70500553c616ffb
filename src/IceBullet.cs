/*
 * An ice shot that freezes a wall it strikes into an ice mirror, and otherwise disappears with a
 * sound. OnCollision records the first wall hit box, or removes the bullet at once when no wall
 * was among the colliders. CustomLateTick acts when the collision flags include Wall but not
 * HiddenWall: it probes the collider centre and four corners for a wall tile, spawns an IceMirror
 * on the first one found, and removes the bullet. Fire attaches a fly sound and particles, which
 * Remove stops and destroys. LateUpdate converts the sound's position each frame.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.ConstantTypes;
using Core.Utility;
using UnityEngine;

internal class IceBullet : Projectile
{
    [SerializeField] private IceMirror _iceMirror;
    [SerializeField] private AudioSource[] _iceShotDissapearSounds;
    [SerializeField] private AudioSource[] _flySounds;
    private Rectangle collidingWallBoundingBox;
    private AudioSource loopSound;
    private ParticleSystem particles;

    protected override void CustomLateTick()
    {
        if ((collisionWith & CollisionTags.Wall) == CollisionTags.Wall &&
            (collisionWith & CollisionTags.HiddenWall) != CollisionTags.HiddenWall)
        {
            // The && chain short-circuits, so probing stops at the first success and at most one
            // mirror is made. The centre is tried first, then the corners.
            if (CheckFreeze(Collider.Center) == false &&
                CheckFreeze(Collider.TopLeft) == false &&
                CheckFreeze(Collider.TopRight) == false &&
                CheckFreeze(Collider.BottomLeft) == false &&
                CheckFreeze(Collider.BottomRight) == false)
            {
                Debug.Log("Could not find wall to freeze.");
            }

            collidingWallBoundingBox = Rectangle.Empty;

            Remove();
        }
    }

    private bool CheckFreeze(Vector2 colPos)
    {
        // Samples half a direction vector ahead of the probe point, so the tile checked is the one
        // the bullet is moving into.
        Point tile = Core.Utility.Position.ToTilePosition(colPos + Core.Utility.Position.GetVectorFromDirection(direction) * 0.5f);
        World.TileType tileType = Services.World.GetTileTypeAt(tile);

        // Relies on the TileType enum order: every value from Wall through HiddenWall counts as
        // freezable.
        if (tileType >= World.TileType.Wall && tileType <= World.TileType.HiddenWall)
        {
            IceMirror iceMirror = UnityEngine.Object.Instantiate(_iceMirror) as IceMirror;
            iceMirror.Freeze(new Vector2(tile.X, tile.Y), direction);
            return true;
        }

        return false;
    }

    public override void Fire(Direction direction, Vector2 position)
    {
        base.Fire(direction, position);

        loopSound = Services.AudioManager.Play(_flySounds, transform.position, AudioManager.AudioLayer.World);
        // Parenting makes the fly sound follow the bullet, and LateUpdate then converts its
        // position for audio each frame.
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;

        particles = new ParticleSystem("IceBullet", transform);
        // Only north-facing shots reset the particle offset to the origin. Other directions keep
        // whatever offset the ParticleSystem was created with.
        if (this.direction == Direction.North)
        {
            particles.Transform.localPosition = Vector3.zero;
        }

        Create(Constants.IceBullet);
    }

    protected override void Create(Core.ConstantTypes.Projectile data)
    {
        base.Create(data);
        // On the floor with index 0 an extra tag is added to the collision mask. Other floors keep
        // the tags set by base.Create.
        if (Services.World.ActiveFloor.Index == 0)
        {
            Collider.CollidesWithTags |= CollisionTags.AfterHedleyCantHurtYou;
        }
    }

    protected override void Remove()
    {
        base.Remove();
        particles.Emit = false;

        // The object is kept for the particles' max energy so emitted particles can fade out,
        // while the loop sound is destroyed straight away.
        Destroy(gameObject, particles.MaxEnergy);
        Destroy(loopSound);
    }

    private void LateUpdate()
    {
        if (loopSound != null)
        {
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
        }
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        bool hittingEnenmyObjects = false;
        foreach (RectCollider collidingObject in collidingObjects)
        {
            // Freeze wall
            if ((collidingObject.CollisionTags & CollisionTags.Wall) != 0)
            {
                collidingWallBoundingBox = collidingObject.GetHitBox();
                // Stops at the first wall, because freezing and removal are left to
                // CustomLateTick.
                break;
            }

            // Ignore if hitting enemies
            if ((collidingObject.CollisionTags & CollisionTags.Npc) != 0 ||
                (collidingObject.CollisionTags & CollisionTags.Enemy) != 0)
            {
                // Enemy or NPC hits only suppress the disappear sound. The bullet is still removed
                // below.
                hittingEnenmyObjects = true;
            }
        }

        // A non-empty box means a wall was hit, so removal is deferred to CustomLateTick.
        if (collidingWallBoundingBox == Rectangle.Empty)
        {
            if (hittingEnenmyObjects == false)
            {
                Services.AudioManager.PlayOneShot(
                    _iceShotDissapearSounds,
                    transform.position,
                    AudioManager.AudioLayer.World
                );
            }

            Remove();
        }
    }

    public override void Teleport(Point tile)
    {
        Vector2 startPosition = Core.Utility.Position.ToWorldPosition(tile);
        position2D.Position = startPosition + Constants.TeleportWandTarget.IceBulletTeleportOffset;
    }
}
