/*
 * Base behaviour for a moving 2D projectile that the update manager drives each frame. A subclass
 * calls Fire to place and aim the projectile, then Create to load its data, spawn a shadow, hook
 * the collider callback and register with the update manager and the active room. Each Tick moves
 * the projectile and counts down its lifetime. Collider callbacks between ticks accumulate tags
 * and colliders, and LateTick resolves them once as a mirror reflection or an OnCollision call,
 * then clears them. Remove tears everything down when the lifetime ends, when the projectile
 * leaves the room, when a subclass calls it, or when a room exit begins.
 */
using System.Collections.Generic;
using Core;
using ConstantTypes = Core.ConstantTypes;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using Position = Core.Utility.Position;

internal class Projectile : MonoBehaviour, IUpdatable, World.Interfaces.IRoomObjectTransitions, ITeleportable
{
    /// <summary>
    /// Used both to lower the spawn point below the firing position and to build the two mirror
    /// entry points on either side of the mirror's center.
    /// </summary>
    private const float ProjectileHeightOffset = 0.010416667f;

    // Settings
    [SerializeField]
    private RectCollider _collider;
    public bool _isReflectedByMirrors = true;

    // Refs
    [SerializeField]
    protected AudioSource[] _bounceSound;

    protected Position2D position2D;
    protected SpriteAnimation shadowSprite;

    /// <summary>
    /// Tags ORed together from every collider hit since the last LateTick; reset to None at the end
    /// of each LateTick.
    /// </summary>
    protected CollisionTags collisionWith;
    /// <summary>
    /// The tag set last handled. LateTick reacts only when collisionWith differs from it, so an
    /// identical set of contacts over consecutive frames is handled once.
    /// </summary>
    protected CollisionTags ignoreCollisionTag;
    protected float liveCounter;
    protected Vector2 directionVector;
    protected Direction direction;
    protected Mirror collidingMirror;
    protected List<RectCollider> collidingObjects;
    protected Vector2 colliderOffset;
    protected ConstantTypes.Projectile data;
    protected bool isAlive;

    // State
    float reflectCooldown = 0f;

    public int UpdateOrder
    {
        get { return Constants.UpdateOrder.Projectile; }
    }

    public int StartOrder
    {
        get { return Constants.StartupOrder.Projectile; }
    }

    public Vector2 Position
    {
        get { return position2D.Position; }
        set { position2D.Position = value; }
    }

    public RectCollider Collider
    {
        get { return _collider; }
    }

    public bool IsReflectedByMirrors
    {
        get { return _isReflectedByMirrors; }
        protected set { _isReflectedByMirrors = value; }
    }

    /********
    * METHODS
    *********/
    void Awake()
    {
        position2D = GetComponent<Position2D>();
        Collider.Tag = this;
    }

    /// <summary>
    /// The collider center is placed half its height plus the offset below the given position; half
    /// the collider size and its local offset are then subtracted. Example: firing at (5,5) with a
    /// 1×1 collider at zero offset gives pos ≈ (5, 4.49) and Position ≈ (4.5, 3.99).
    /// </summary>
    public virtual void Fire(Direction direction, Vector2 position)
    {
        // LateTick clears this list, so Fire must run before the first LateTick.
        collidingObjects = new List<RectCollider>(3);
        colliderOffset = Position2D.FromVector3(Collider.gameObject.transform.localPosition);
        var pos = position - new Vector2(0f, (Collider.Height / 2f) + ProjectileHeightOffset);
        Position = pos - new Vector2(Collider.Width * 0.5f, Collider.Height * 0.5f) - colliderOffset;
        this.direction = direction;
        this.directionVector = Core.Utility.Position.GetVectorFromDirection(direction);
    }

    /// <summary>
    /// Places the projectile the same way as the other overload, but keeps the vector as given and
    /// sets direction to None. An ice mirror then negates the vector, and the plain-mirror branch
    /// in LateTick returns early.
    /// </summary>
    public virtual void Fire(Vector2 direction, Vector2 position)
    {
        collidingObjects = new List<RectCollider>(3);
        colliderOffset = Position2D.FromVector3(Collider.gameObject.transform.localPosition);
        var pos = position - new Vector2(0f, (Collider.Height / 2f) + ProjectileHeightOffset);
        Position = pos - new Vector2(Collider.Width * 0.5f, Collider.Height * 0.5f) - colliderOffset;
        this.direction = Direction.None;
        this.directionVector = direction;
    }

    /// <summary>
    /// Must follow Fire, which sets the position and the collision list. Both tag fields start as
    /// the player's tags, so a first frame whose accumulated tags equal exactly that set is
    /// ignored.
    /// </summary>
    protected virtual void Create(ConstantTypes.Projectile data)
    {
        this.data = data;
        liveCounter = data.LiveTime;
        shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
        shadowSprite.Play("Character");
        shadowSprite.Visible = true;
        shadowSprite.GameObject.transform.localPosition = data.ShadowOffset;
        shadowSprite.GameObject.transform.localScale = data.ShadowScale;
        shadowSprite.Alpha = data.ShadowAlpha;
        Position2D.SetDepth(shadowSprite.GameObject.transform, Constants.DepthOrder.Shadow);

        ignoreCollisionTag = Services.Player.Character.Collider.CollisionTags;
        collisionWith = Services.Player.Character.Collider.CollisionTags;
        Collider.CollisionCallback += Collided;
        Collider.Register();

        isAlive = true;

        // From here until Remove, Tick and LateTick run every frame on the gameplay layer.
        UpdateManager.Add(this, UpdateLayer.Gameplay);
        Services.World.ActiveRoom.AddObject(this);
    }

    public void Initialize() { }
    public void Cleanup() { }

    public virtual void Tick()
    {
        // Example: speed 6 and an elapsed time of 0.02 along (1,0) move the projectile by (0.12,
        // 0).
        Position += directionVector * data.Speed * Constants.Elapsed;
        liveCounter -= Constants.Elapsed;

        // Remove runs here, but the rest of Tick still executes this frame.
        if (liveCounter < 0f || !Services.World.InsideCurrentRoom(Position))
        {
            Remove();
        }

        // Depth follows the collider center, while the shadow is pinned to the fixed shadow depth.
        float zPos = Position2D.GetDepth(Collider.Center);
        Position2D.SetDepth(transform, zPos);

		// In the editor the shadow offset is reapplied every tick, so edits to data.ShadowOffset
		// take effect while running.
		if (Application.isEditor)
		{
			shadowSprite.GameObject.transform.localPosition = data.ShadowOffset;
		}
        Position2D.SetDepth(shadowSprite.GameObject.transform, Constants.DepthOrder.Shadow);
        if (reflectCooldown > 0f)
        {
            reflectCooldown -= Constants.Elapsed;
        }
    }

    /// <summary>
    /// Resolves the frame's accumulated contacts. An ice mirror reverses the projectile, a plain
    /// mirror turns it along the mirror's diagonal, and any other contact goes to OnCollision.
    /// Mirror branches need reflection enabled and the cooldown at or below zero. The list and tags
    /// are then cleared for the next frame.
    /// </summary>
    public void LateTick()
    {
        // A frame with no contacts makes this true and stores None, so a later contact with the
        // same tags is handled again.
        if (collisionWith != ignoreCollisionTag)
        {
            ignoreCollisionTag = collisionWith;

            // Ice mirrors are checked first, so they win when both mirror tags are present.
            if (IsReflectedByMirrors && (collisionWith & CollisionTags.IceMirror) == CollisionTags.IceMirror && reflectCooldown <= 0f)
            {
                // Blocks further reflections until Tick counts this down to zero or below.
                reflectCooldown = 0.032f;
                if (direction == Direction.None)
                {
                    directionVector = -directionVector;
                }
                else
                {
                    direction = Core.Utility.Position.FlipDirection(direction);
                    directionVector = Core.Utility.Position.GetVectorFromDirection(direction);
                }
                OnReflect();
            }
            else if (IsReflectedByMirrors && (collisionWith & CollisionTags.Mirror) == CollisionTags.Mirror && collidingMirror != null && reflectCooldown <= 0f)
            {
                reflectCooldown = 0.032f;
                Vector2 normalPos;
                Direction normalDirection;
                // The mirror collider's center shifted by minus the offset in y, and by plus the
                // offset in y.
                Vector2 topPosition = collidingMirror.ProjectileCollider.Center - new Vector2(0f, ProjectileHeightOffset);
                Vector2 rightPosition = collidingMirror.ProjectileCollider.Center + new Vector2(0f, ProjectileHeightOffset);
                // A slash mirror maps Up→Right, Right→Up, Down→Left and Left→Down; the other kind
                // maps Up→Left, Right→Down, Down→Right and Left→Up.
                switch (direction)
                {
                    case Direction.Up:
                        normalDirection = collidingMirror.IsSlash ? Direction.Right : Direction.Left;
                        normalPos = collidingMirror.IsSlash ? topPosition : rightPosition;
                        break;
                    case Direction.Right:
                        normalDirection = collidingMirror.IsSlash ? Direction.Up : Direction.Down;
                        normalPos = rightPosition;
                        break;
                    case Direction.Down:
                        normalDirection = collidingMirror.IsSlash ? Direction.Left : Direction.Right;
                        normalPos = collidingMirror.IsSlash ? rightPosition : topPosition;
                        break;
                    case Direction.Left:
                        normalDirection = collidingMirror.IsSlash ? Direction.Down : Direction.Up;
                        normalPos = topPosition;
                        break;
                    // With direction None, LateTick returns here and skips CustomLateTick and the
                    // end-of-frame reset.
                    default:
                        return;
                }
                // Set the new position to be centered on the mirror
                if (normalDirection != direction)
                {
                    Position = normalPos - new Vector2(Collider.Width * 0.5f, Collider.Height * 0.5f) - colliderOffset;
                    direction = normalDirection;
                    directionVector = Core.Utility.Position.GetVectorFromDirection(direction);
                }
                OnReflect();
                // Cleared so that another reflection needs a fresh mirror callback.
                collidingMirror = null;
            }
            else if (collisionWith != CollisionTags.None)
            {
                // The list holds only non-mirror colliders; a mirror is kept in collidingMirror
                // instead.
                OnCollision(collidingObjects);
            }

        }

        // Runs every frame, before the per-frame collision state is cleared.
        CustomLateTick();
        collidingObjects.Clear();
        collisionWith = CollisionTags.None;
    }

    protected virtual void OnReflect () {
        Services.AudioManager.PlayOneShot(
            _bounceSound,
            transform.position,
            AudioManager.AudioLayer.World);
    }
    protected virtual void CustomLateTick() { }

    protected virtual void OnCollision(List<RectCollider> collidingObject) { }

    /// <summary>
    /// Runs between LateTicks. For a mirror hit it records the Mirror component on the collider's
    /// parent; every other hit is queued. Every hit's tags are ORed into collisionWith.
    /// </summary>
    private void Collided(RectCollider self, RectCollider other)
    {
        if ((other.CollisionTags & CollisionTags.Mirror) == CollisionTags.Mirror)
        {
            collidingMirror = other.transform.parent.gameObject.GetComponent<Mirror>();
        }
        else
        {
            collidingObjects.Add(other);
        }
        collisionWith |= other.CollisionTags;
    }

    /// <summary>
    /// Detaches the projectile from the update manager, the room and the collision system, and
    /// destroys the shadow. An exception from the update manager is logged as a warning, and the
    /// remaining steps still run.
    /// </summary>
    protected virtual void Remove()
    {
        isAlive = false;
        try
        {
            UpdateManager.Remove(this, UpdateLayer.Gameplay);
        }
        catch (System.Exception ex)
        {
            var msg = ex.Message;
            Debug.LogWarning(msg);
        }
        Services.World.ActiveRoom.RemoveObject(this);
        Collider.Unregister();
        shadowSprite.Destroy();
    }

    /**************
     * ITeleportable
     ***************/
    public virtual void Teleport(Point tile) { }

    /*************
     * IRoomObjectTransitions
     **************/
    public void EnterTransitionBegin() { }
    public void EnterTransitionTick(float f) { }
    public void EnterTransitionEnd() { }

    /// <summary>
    /// The isAlive check keeps a projectile that was already removed from being torn down again
    /// when the room is left.
    /// </summary>
    public void ExitTransitionBegin()
    {
        if (isAlive)
        {
            Remove();
        }
    }

    public void ExitTransitionTick(float f) { }
    public void ExitTransitionEnd() { }

    public void PreExitBegin()
    {
    }

    public void PreExitTick(float f)
    {
    }

    public void PreExitEnd()
    {
    }
}
