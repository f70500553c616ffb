/*
 * Makes a one-tile block slide across the tile grid when pushed, and keeps it sliding while frozen
 * until it is blocked. Activate builds a container with a body collider and a reserve collider,
 * creates dust particles and attaches the block's own event handlers. Push starts the Move
 * coroutine, which steps Position each frame through MovedCallback and reports Pushed, Arrived and
 * Stopped through events that other components, such as TeleportTarget, also subscribe to.
 * Position is only a stored value here, so anything visible is moved by MovedCallback listeners.
 * Deactivate tears everything down, and a move running at that time ends early once it sees
 * Reserver is null.
 */
using UnityEngine;
using System.Collections;
using Coroutines;
using Core.Collision;
using Core;
using Utility = Core.Utility;

public delegate void PushedCallback(Direction direction);
public delegate void MovedCallback(Vector2 movement);
public delegate void ArrivedCallback(Core.Point tile);
public delegate void MeltedCallback();
public delegate void StoppedCallback(Direction direction);

public class Pushable : MonoBehaviour
{
    [SerializeField] private GameObject _containerPrefab;

    private GameObject container;
    /// <summary>
    /// Set by Stop and read by Move once per frame and after each arrival. Push and Move clear it
    /// when a new move starts.
    /// </summary>
    private bool stop = false;
    private Core.ConstantTypes.Pushable data;

    private Point currentTile;
    private Point nextTile;
    /// <summary>
    /// Handle of the running Move coroutine, or null when idle. Every exit path of Move resets it
    /// to null, and IsMoving reports exactly that.
    /// </summary>
    private ICoroutineID moveCoroutine = null;

    protected Transform horizontalMoveParticle;
    protected Transform verticalMoveParticle;

    private ParticleEmitter[] horizontalMoveParticleEmitters;
    private ParticleEmitter[] verticalMoveParticleEmitters;

    public event PushedCallback PushedCallback;
    public event MovedCallback MovedCallback;
    public event ArrivedCallback ArrivedCallback;
    public event MeltedCallback MeltedCallback;
    public event StoppedCallback StoppedCallback;

    /// <summary>
    /// Direction of the last move, kept so Teleported can resume a frozen slide the same way.
    /// </summary>
    private Direction direction;

    /// <summary>
    /// Inset of both colliders from the tile edges: each becomes 0.96 by 0.96 and sits 0.02 in from
    /// the tile's corner, leaving a 0.04 gap between blocks in neighbouring tiles.
    /// </summary>
    private static readonly Vector2 colliderOffset = new Vector2(0.02f, 0.02f);

    public bool IsFrozen { get; set; }

    public Core.Collision.RectCollider Collider { get; private set; }

    public Core.Collision.RectCollider Reserver { get; private set; }

    public Vector2 Position { get; set; }

    public bool IsMoving { get { return !(moveCoroutine == null); } }

	/// <summary>
	/// Frozen blocks move 2.0 faster than data.MoveSpeed. With a base of 4.0 and Elapsed of 1/60, a
	/// step is about 0.067 units (15 frames per tile) unfrozen and 0.1 units (10 frames) frozen.
	/// </summary>
	public float MoveSpeed { get {return IsFrozen ? data.MoveSpeed + 2.0f : data.MoveSpeed;}}

    public bool IsActivated { get; private set; }

    public bool IsBeeingRemoved { get; set; }

    public bool PushesDownPressure { get; set; }

    /// <summary>
    /// Sets the block up on tile once; a second call while activated does nothing. The container is
    /// placed at (X, -Y), so tile rows grow downward in world space; for example, tile (3, 5) sits
    /// at (3, -5).
    /// </summary>
    public void Activate(Core.Point tile, Core.ConstantTypes.Pushable data)
    {
        if(IsActivated)
        {
            return;
        }
        
        IsActivated = true;

        this.data = data;

        container = Instantiate(_containerPrefab) as GameObject;
        container.transform.parent = gameObject.transform;
        container.transform.position = new UnityEngine.Vector3(
            (float)tile.X, -(float)tile.Y, 0.0f);

        // The body collider is registered at once and reports to Collided. The reserver only gets
        // its tag here and is registered only while a move is under way.
        Collider = container.transform.FindChild("Collider").GetComponent<RectCollider>();
        Collider.Width = 1.0f - colliderOffset.x * 2.0f;
        Collider.Height = 1.0f - colliderOffset.y * 2.0f;
        Collider.transform.localPosition = new Vector2(colliderOffset.x, -colliderOffset.y);
        Collider.ChangeTags(data.CollisionTags, data.CollidesWithTags);
        Collider.Tag = this;
        Collider.CollisionCallback += Collided;
        Collider.Register();

        Reserver = container.transform.FindChild("Reserver").GetComponent<RectCollider>();
        Reserver.Width = 1.0f - colliderOffset.x * 2.0f;
        Reserver.Height = 1.0f - colliderOffset.y * 2.0f;
        Reserver.transform.localPosition = new Vector2(colliderOffset.x, -colliderOffset.y);
        Reserver.CollisionTags = CollisionTags.PushBlockReserve;
        Reserver.Tag = this;

        // The dust systems are parented to this object rather than the container, so Deactivate
        // destroys them separately.
        horizontalMoveParticle = Services.ParticleSystemManager.CreateParticleSystem(
            data.ParticleHorizontalDust, transform);
        verticalMoveParticle = Services.ParticleSystemManager.CreateParticleSystem(
            data.ParticleVerticalDust, transform);

        horizontalMoveParticleEmitters = horizontalMoveParticle.GetComponentsInChildren<ParticleEmitter>();
        verticalMoveParticleEmitters = verticalMoveParticle.GetComponentsInChildren<ParticleEmitter>();

        Position2D.SetDepth(horizontalMoveParticle, Constants.DepthOrder.PushBlockDust);
        Position2D.SetDepth(verticalMoveParticle, Constants.DepthOrder.PushBlockDust);

        // One horizontal and one vertical direction turn both dust sets off, since
        // SetMoveParticleEmit treats every non-horizontal direction as vertical.
        SetMoveParticleEmit(Direction.Left, false);
        SetMoveParticleEmit(Direction.Down, false);

        // Attaching the block's own handlers gives each event at least one listener while
        // activated, and Move raises them directly.
        this.PushedCallback += OnPushed;
        this.MovedCallback += OnMoved;
        this.ArrivedCallback += OnArrived;
        this.StoppedCallback += OnStopped;
        this.MeltedCallback += OnMelted;

        currentTile = tile;

        this.Position = Utility.Position.ToWorldPosition(currentTile);

        IsBeeingRemoved = false;
    }

    /// <summary>
    /// Undoes Activate and does nothing when not activated. Collider and Reserver become null,
    /// which a running Move and Teleported both test for.
    /// </summary>
    public void Deactivate()
    {
        if(!IsActivated)
        {
            return;
        }

        IsActivated = false;

        Reserver.Unregister();
        Collider.Unregister();

        Collider.CollisionCallback -= Collided;

        this.PushedCallback -= OnPushed;
        this.MovedCallback -= OnMoved;
        this.ArrivedCallback -= OnArrived;
        this.StoppedCallback -= OnStopped;
        this.MeltedCallback -= OnMelted;

        Destroy(container);
        Destroy(horizontalMoveParticle.gameObject);
        Destroy(verticalMoveParticle.gameObject);

        Collider = null;
        Reserver = null;
    }

    public void Freeze()
    {
        // A frozen block stops colliding with Fire, so melting then comes only from a burning
        // weapon in Collided or from the probe in OnArrived, which sets Fire itself.
        Collider.CollidesWithTags &= ~CollisionTags.Fire;
        IsFrozen = true;
    }

    public void Thaw()
    {
        Collider.CollidesWithTags |= CollisionTags.Fire;
        IsFrozen = false;
    }

    /// <summary>
    /// Only raises the flag; the move ends at the next per-frame or arrival check in Move.
    /// </summary>
    public void Stop()
    {
        stop = true;
    }

    /// <summary>
    /// Ends the coroutine outright, so the rest of Move, including StoppedCallback, does not run.
    /// </summary>
    public void ForceStop()
    {
        this.Stop();
        moveCoroutine.Stop();
        moveCoroutine = null;
    }

    /// <summary>
    /// Ignored while the block stands on an Ice tile, while it is already moving, or for
    /// Direction.None.
    /// </summary>
    public void Push(Direction direction)
    {
        if(Services.World.GetTileTypeAt(currentTile) != World.TileType.Ice &&
            !IsMoving &&
            direction != Direction.None)
        {
            stop = false;
            moveCoroutine = Services.CoroutineManager.StartCoroutine(Move(direction));
        }
    }

    /// <summary>
    /// Runs one push: it checks the next tile, then moves Position by a fixed step per frame until
    /// the step count runs out and snaps to the tile. If the block is frozen, it keeps sliding tile
    /// by tile while the way is clear.
    /// </summary>
    private IEnumerator Move(Direction direction)
    {
        if(IsBeeingRemoved || stop)
        {
            moveCoroutine = null;
            yield break;
        }

        if(data.PushesDownPlates)
        {
            //Just to make sure we can push properly.
            Collider.CollisionTags &= ~CollisionTags.PushBlock;
        }

        this.stop = false;
        this.direction = direction;

        nextTile = currentTile + Utility.Position.GetPointFromDirection(direction);
        // Re-snaps Position to the current tile so stepping starts from an exact tile position.
        this.Position = Utility.Position.ToWorldPosition(currentTile);

        RectCollider collider = Collider;
        // If the next tile is blocked, the loop is skipped, no events fire and the move ends at
        // once.
        if(CollisionManager.CanColliderBeHere(collider, nextTile))
        {
            Vector2 step = Utility.Position.GetVectorFromDirection(direction) * this.MoveSpeed * Constants.Elapsed;
            // Steps per tile come from the step length: a 0.1 step gives RoundToInt(10) = 10
            // frames. Rounding means the steps may not add up to exactly 1.0, which the final snap
            // corrects.
            int numSteps = Mathf.RoundToInt(1.0f / step.magnitude);

            PushedCallback(direction);

            // The reserver, tagged PushBlockReserve, stays registered for the whole slide and is
            // kept on the target tile.
            Reserver.Register();

            while(true)
            {
                if(stop)
                {
                    break;
                }

                MovedCallback(step);

                Reserver.Position = Utility.Position.ToWorldPosition(nextTile) + colliderOffset;

                if((--numSteps) == 0)
                {
                    // On the last step, the remaining gap to the target is sent as one more
                    // movement, so Position lands exactly on the tile even when rounding left a
                    // remainder.
                    MovedCallback(Utility.Position.ToWorldPosition(nextTile) - this.Position);

                    currentTile = nextTile;
                    this.Position = Utility.Position.ToWorldPosition(currentTile);

                    Reserver.Position = Utility.Position.ToWorldPosition(currentTile) + colliderOffset;

                    // OnArrived, attached in Activate, may raise MeltedCallback here.
                    ArrivedCallback(nextTile);

                    // Unfrozen blocks stop after one tile; frozen ones try the next tile in the
                    // same direction.
                    if(IsFrozen)
                    {
                        if(stop)
                        {
                            break;
                        }

                        nextTile = currentTile + Utility.Position.GetPointFromDirection(direction);
                        Reserver.Unregister();

                        // For the probe, the body shrinks to 0.56 by 0.56 and is tested at an
                        // offset of 0.2 into the next tile. The original size is restored on both
                        // branches.
                        float colPrevWidth = Collider.Width;
                        float colPrevHeight = Collider.Height;
                        Collider.Width  -= 0.4f;
                        Collider.Height -= 0.4f;

                        bool canContinue = CollisionManager.CanColliderBeHere(
                            Collider, Utility.Position.ToWorldPosition(nextTile) + new Vector2(0.2f, 0.2f));

                        if(canContinue)
                        {
                            // The step is recomputed because the block may have frozen after this
                            // move began, which raises MoveSpeed.
                            step = Utility.Position.GetVectorFromDirection(direction) * this.MoveSpeed * Constants.Elapsed;
                            numSteps = Mathf.RoundToInt(1.0f / step.magnitude);

                            // The reserver moves ahead to the new target and is registered again
                            // for the next tile.
                            Reserver.Position = Utility.Position.ToWorldPosition(nextTile) + colliderOffset;
                            Reserver.Register();

                            Collider.Width  = colPrevWidth;
                            Collider.Height = colPrevHeight;
                        }
                        else
                        {
                            Collider.Width  = colPrevWidth;
                            Collider.Height = colPrevHeight;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                yield return null;
            }

            //If we got deleted by transitioning between rooms.
            if(Reserver != null)
            {
                Reserver.Unregister();
            }
            else
            {
                moveCoroutine = null;
                yield break;
            }

            // Reached only after the loop ends normally; OnStopped turns the dust for this
            // direction off again.
            StoppedCallback(direction);
        }

        // Also reached when the next tile was blocked, so the PushBlock tag removed above is put
        // back in either case.
        if(data.PushesDownPlates)
        {
            Collider.CollisionTags |= CollisionTags.PushBlock;
        }

        moveCoroutine = null;
    }

    private void OnPushed(Direction direction)
    {
        SetMoveParticleEmit(direction, true);
    }

    private void OnMoved(Vector2 movement)
    {
        // Accumulates the logical position and re-applies the dust depth on every step.
        Position += movement;

        Position2D.SetDepth(horizontalMoveParticle, Constants.DepthOrder.PushBlockDust);
        Position2D.SetDepth(verticalMoveParticle, Constants.DepthOrder.PushBlockDust);
    }

    private void OnArrived(Point tile)
    {
        // Probes for fire at the block's own spot. The tags are swapped to Meltable against Fire,
        // Collided is detached so the probe cannot trigger it, and the original tags are restored
        // before the result is used. A blocked result means fire is there, and the block melts.
        CollisionTags previousColTags = Collider.CollisionTags;
        CollisionTags previousCollidesWithTags = Collider.CollidesWithTags;

        Collider.CollisionTags = CollisionTags.Meltable;
        Collider.CollidesWithTags = CollisionTags.Fire;

        Collider.CollisionCallback -= Collided;
        bool meltPushBlock = !CollisionManager.CanColliderBeHere(
            Collider, Collider.Position, true);
        Collider.CollisionCallback += Collided;

        Collider.CollisionTags = previousColTags;
        Collider.CollidesWithTags = previousCollidesWithTags;

        if(meltPushBlock)
        {
            MeltedCallback();
        }
    }

    private void Collided(Core.Collision.RectCollider self, Core.Collision.RectCollider other)
    {
        // Only a frozen block melts here, and only when hit by a Weapon-tagged collider whose Tag
        // is a MeleeWeapon with IsBurning set.
        if(IsFrozen && (other.CollisionTags & CollisionTags.Weapon) == CollisionTags.Weapon)
        {
            MeleeWeapon playerWeapon = other.Tag as MeleeWeapon;

            if(playerWeapon != null && playerWeapon.IsBurning)
            {
                MeltedCallback();
            }
        } 
    }

    private void OnStopped(Direction direction)
    {
        SetMoveParticleEmit(direction, false);
    }

    private void OnMelted()
    {
    }

    private void SetMoveParticleEmit(Direction moveDirection, bool emit)
    {
        // Right and Left switch the horizontal dust; Up, Down and any other value switch the
        // vertical dust.
        if(moveDirection == Direction.Right || moveDirection == Direction.Left)
        {
            foreach(ParticleEmitter emitter in horizontalMoveParticleEmitters)
            {
                emitter.emit = emit;
            }
        }
        else
        {
            foreach(ParticleEmitter emitter in verticalMoveParticleEmitters)
            {
                emitter.emit = emit;
            }
        }
    }

    /// <summary>
    /// Moves the block straight to tile, releases the reserved tile and cancels any move. A frozen
    /// block that was moving then keeps sliding in its last direction from the new tile.
    /// </summary>
    public void Teleported(Point tile)
    {
        // The pushable may have been deactivated before the object that
        // teleported it noticed.
        if(Reserver == null)
        {
            return;
        }

        currentTile = tile;
        this.Position = Utility.Position.ToWorldPosition(currentTile);

        Reserver.Position = Utility.Position.ToWorldPosition(currentTile) + colliderOffset;
        Reserver.Unregister();

        bool isMoving = IsMoving;

        moveCoroutine.Stop();
        moveCoroutine = null;

        if(isMoving && IsFrozen)
        {
            Services.CoroutineManager.StartCoroutine(ContinueMoving());
        }
    }

    private IEnumerator ContinueMoving()
    {
        // Starts Move as its own coroutine and stores the handle, so the resumed slide counts as
        // moving.
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move(direction));
        yield break;
    }
}
