/*
 * Runs a teleport marker that lies flat on the floor and inflates into a pushable block once a
 * frame passes without the player touching it. While flat, it collects the enemies touching it
 * each frame and launches them when it inflates. While inflated, it drives a Pushable, follows
 * that block's movement, freezes on Ice contact and reacts to the block's melt event. Resolve,
 * reached directly or through Teleport, runs an explode and fade-out coroutine, after which Remove
 * unregisters the marker from updates and from the room. A looping beam sound lasts only while
 * OnBeamed keeps firing every frame.
 */
using UnityEngine;
using Coroutines;
using Core.Collision;
using World;
using World.Interfaces;
using Core;

[RequireComponent(typeof(Position2D))]
public class TeleportTarget : MonoBehaviour, IUpdatable, IRoomObjectTransitions
{
    [SerializeField] private RectCollider _collider;
    [SerializeField] private Pushable _pushable;
    [SerializeField] private AudioSource[] _disappearSound;
    [SerializeField] private AudioSource[] _inflateSound;
    [SerializeField] private AudioSource[] _iceBreakSound;
    [SerializeField] private AudioSource[] _launchEnemiesSounds;
    [SerializeField] private AudioSource[] _freezeSound;
    [SerializeField] private AudioSource[] _iceBlockStopSounds;
    [SerializeField] private AudioSource[] _icePushSound;
    [SerializeField] private AudioSource[] _pushSound;
    [SerializeField] private AudioSource[] _beamedSound;

    private ParticleSystem glowEffect;
    private ParticleSystem iceEffect;
    private SpriteAnimation spriteAnimation;
    private SpriteAnimation flatGlowAnimation;
    private bool collidedWithPlayer;
    private State state = State.Flat;
    private AudioSource icePushLoopSound;
    private ICoroutineID resolvingCoroutine;
    private bool isActive = false;
    private bool deactivateOnNextStop;
    private bool isBeaming;
    private AudioSource beamSource;

    /// <summary>
    /// Only Flat and Inflated allow Resolve. Despawn sets Despawned, Resolve sets Resolving while
    /// the explode coroutine runs, and Resolved is set when that coroutine finishes.
    /// </summary>
    private enum State
    {
        Flat,
        Inflated,
        Resolving,
        Resolved,
        Despawned,
        Removed
    }

    /// <summary>
    /// Holds the enemies reported by collisions since the last Tick. Tick empties it every frame,
    /// so Inflate launches only the enemies touching the marker in the current frame.
    /// </summary>
    private System.Collections.Generic.List<Enemy> collidingEnemies =
        new System.Collections.Generic.List<Enemy>();

    public int UpdateOrder { get { return Constants.UpdateOrder.TeleportTarget; } }
    public int StartOrder { get { return Constants.StartupOrder.TeleportTarget; } }

    public Position2D Position2D { get; private set; }

    public UnityEngine.Vector2 Position
    {
        get { return Position2D.Position; }
        set { Position2D.Position = value; }
    }

    /// <summary>
    /// True only when the marker is inflated and the block is not sliding.
    /// </summary>
    public bool CanTeleport { get { return state == State.Inflated && !_pushable.IsMoving; } }

    public RectCollider Collider { get { return _collider; } }

    public bool IsFrozen { get { return _pushable.IsFrozen; } }

    /// <summary>
    /// Registers for updates and with the active room as soon as the object wakes. isActive lets
    /// Remove unregister from UpdateManager only once.
    /// </summary>
    private void Awake()
    {
        Position2D = GetComponent<Position2D>();
        UpdateManager.Add(this);
        isActive = true;
        Services.World.ActiveRoom.AddObject(this);
    }

    /// <summary>
    /// Final teardown after Resolving or a room exit: it stops the block and the resolving
    /// coroutine, drops any ice-slide loop sound and leaves the room.
    /// </summary>
    private void Remove()
    {
        resolvingCoroutine.Stop();
        resolvingCoroutine = null;

        _pushable.ForceStop();
        _pushable.Deactivate();
        if(icePushLoopSound != null)
        {
            icePushLoopSound.Stop();
            Destroy(icePushLoopSound.gameObject);
        }
        if(isActive)
        {
            UpdateManager.Remove(this);
            isActive = false;
        }

        Services.World.ActiveRoom.RemoveObject(this);
    }

    public void Initialize()
    {
        // Creates the animations and an ice effect with emission off, then spawns flat. Beam
        // callbacks stay attached until Cleanup.
        spriteAnimation = Services.AnimationManager.CreateAnimation("TeleportTarget", transform);
        flatGlowAnimation = Services.AnimationManager.CreateAnimation("TeleportTargetFlatGlow", transform);
        iceEffect = new ParticleSystem("TeleportTargetFrozen", transform, false);

        Spawn();
        _collider.BeamedCallback += OnBeamed;
    }

    private void OnBeamed(UnityEngine.Vector2 vector)
    {
        // The looping beam sound is created on the first beam and reused afterwards; isBeaming
        // tells LateTick that a beam arrived this frame.
        if(beamSource == null)
        {
            beamSource = Services.AudioManager.Play(_beamedSound, transform.position, AudioManager.AudioLayer.World);
            beamSource.loop = true;
        }

        if(!beamSource.isPlaying)
        {
            beamSource.Play();
        }
        isBeaming = true;
    }

    public void Cleanup()
    {
        _collider.BeamedCallback -= OnBeamed;
        Despawn();
        Destroy(gameObject);
    }

    public void Spawn()
    {
        state = State.Flat;

        // Starting this as true means the first LateTick cannot inflate the marker, even when the
        // player is not on it.
        collidedWithPlayer = true;

        flatGlowAnimation.Play("Idle");

        iceEffect.Emit = false;

        Position2D.Depth = Constants.DepthOrder.TeleportTargetFlat;
        global::Position2D.SetDepth(flatGlowAnimation.GameObject.transform, Constants.DepthOrder.TeleportTargetFlatGlow);
        flatGlowAnimation.Transform.localPosition += new UnityEngine.Vector3(0.0f, 0.0f, -0.1f);

        _collider.Register();
        _collider.CollisionCallback += CollisionCallback;
        // While flat, the collider is tagged TeleportBlock; Inflate retags it as an obstacle.
        _collider.CollisionTags = CollisionTags.TeleportBlock;

        _pushable.MovedCallback += OnMoved;
        _pushable.MeltedCallback += OnMelted;
        _pushable.PushedCallback += OnPushed;
        _pushable.StoppedCallback += OnStopped;

        spriteAnimation.Play("Flat");
        spriteAnimation.ReachedEnd += AnimationReachedEnd;
    }

    /// <summary>
    /// Deactivates the pushable only when the state is still Inflated. It always sets Despawned and
    /// detaches the collider, the block events and the animation hook, so Spawn can attach them
    /// again.
    /// </summary>
    public void Despawn()
    {
        if(state == State.Inflated)
        {
            _pushable.Deactivate();
        }

        state = State.Despawned;

        _collider.Unregister();
        _collider.CollisionCallback -= CollisionCallback;
        _collider.CollisionTags = CollisionTags.None;

        _pushable.MovedCallback -= OnMoved;
        _pushable.MeltedCallback -= OnMelted;
        _pushable.PushedCallback -= OnPushed;
        _pushable.StoppedCallback -= OnStopped;

        spriteAnimation.ReachedEnd -= AnimationReachedEnd;

        if(icePushLoopSound != null)
        {
            icePushLoopSound.Stop();
            Destroy(icePushLoopSound.gameObject);
        }
    }

    public void Tick()
    {
        collidingEnemies.Clear();
    }

    public void LateTick()
    {
        // Inflates when no player collision arrived since the previous LateTick, then resets the
        // flag for the next frame. The beam loop is stopped and destroyed on the first frame
        // without a beam.
        if(collidedWithPlayer == false && state == State.Flat)
        {
            Inflate();
        }
        collidedWithPlayer = false;

        if(beamSource != null && !isBeaming)
        {
            beamSource.Stop();
            Destroy(beamSource.gameObject);
            beamSource = null;
        }
        isBeaming = false;
    }

    private void AnimationReachedEnd(IAnimatedObject obj)
    {
        // While inflated, the end of any animation, including the one-shot Inflate, starts the
        // Inflated animation; other states ignore it.
        switch(state)
        {
            case State.Inflated:
                spriteAnimation.Play("Inflated");
                break;
        }
    }

    /// <summary>
    /// Reached only from the Inflated collision case, after Inflate has created glowEffect.
    /// </summary>
    private void Freeze()
    {
        if(IsFrozen == false)
        {
            Services.AudioManager.PlayOneShot(_freezeSound, transform.position, AudioManager.AudioLayer.World);
            spriteAnimation.Play("Frozen");
        
            iceEffect.Emit = true;
            glowEffect.Emit = false;

            _pushable.Freeze();
        }
    }

    private void Thaw()
    {
        if(IsFrozen)
        {
            spriteAnimation.Play("Inflated");

            iceEffect.Emit = false;
            glowEffect.Emit = true;

            _pushable.Thaw();
        }
    }

    /// <summary>
    /// A frozen push starts a looping slide sound that is kept until OnStopped or teardown. An
    /// unfrozen push plays one shot at the block's centre, (0.5, -0.5) from its origin, shifted by
    /// the push direction with its y negated.
    /// </summary>
    private void OnPushed(Core.Direction direction)
    {
        if(IsFrozen)
        {
            icePushLoopSound = Services.AudioManager.Play(_icePushSound, transform.position, AudioManager.AudioLayer.World);
            icePushLoopSound.loop = true;
        }
        else
        {
            UnityEngine.Vector3 offset = Core.Utility.Position.GetVectorFromDirection(direction);
            offset.y = -offset.y;
            Services.AudioManager.PlayOneShot(_pushSound, transform.position + new UnityEngine.Vector3(0.5f, -0.5f, 0) + offset, AudioManager.AudioLayer.World);
        }
    }

    private void OnMoved(UnityEngine.Vector2 movement)
    {
        Position += movement;
    }

    private void OnStopped(Core.Direction direction)
    {
        // OnMelted sets this flag when the block was still moving.
        if(deactivateOnNextStop)
        {
            _pushable.Deactivate();
        }

        if(IsFrozen)
        {
            if(icePushLoopSound != null)
            {
                icePushLoopSound.Stop();
                Destroy(icePushLoopSound.gameObject);
            }
            Services.AudioManager.PlayOneShot(_iceBlockStopSounds, transform.position, AudioManager.AudioLayer.World);
        }
    }

    /// <summary>
    /// Melting ends the marker: it thaws, despawns, clears the player's active target, spawns melt
    /// particles offset by MeltOffset with a depth taken from its own y, and shows the melt
    /// animation below the shadows.
    /// </summary>
    private void OnMelted()
    {
        Thaw();
        Despawn();
        Services.Player.SetActiveTeleportTarget(null, true);

        UnityEngine.Transform meltParticleTransform = Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", transform);

        global::Position2D.Set2DPosition(meltParticleTransform,
            Position2D.Position + Constants.PushBlock.MeltOffset,
            Position2D.Position.y);

        Services.AudioManager.PlayOneShot(_iceBreakSound, transform.position, AudioManager.AudioLayer.World);

        spriteAnimation.Play("Melt");
        spriteAnimation.Transform.localScale = new UnityEngine.Vector3(0.76f, 0.88f, 1.0f);
        global::Position2D.SetDepth(spriteAnimation.GameObject.transform, Constants.DepthOrder.BelowShadow);

        glowEffect.Emit = false;
        iceEffect.Emit = false;
        // ForceStop runs first, so the block is already stopped when the IsMoving check chooses
        // between deactivating now and deactivating on the next stop.
        _pushable.ForceStop();
        if(_pushable.IsMoving)
        {
            deactivateOnNextStop = true;
        }
        else
        {
            _pushable.Deactivate();
        }
    }

    private void CollisionCallback(RectCollider self, RectCollider other)
    {
        // Flat: player contact blocks inflation this frame, and enemy, reserve or launcher
        // colliders whose Tag component carries an Enemy are recorded once each. Inflated: Ice
        // contact freezes an unfrozen block. Other states ignore collisions.
        switch(state)
        {
            case State.Flat:
                if((other.CollisionTags & CollisionTags.Player) == CollisionTags.Player)
                {
                    collidedWithPlayer = true;
                }
                else if((other.CollisionTags & CollisionTags.Enemy) == CollisionTags.Enemy ||
                    (other.CollisionTags & CollisionTags.PushBlockReserve) == CollisionTags.PushBlockReserve ||
                    (other.CollisionTags & CollisionTags.BouncerLauncher) == CollisionTags.BouncerLauncher) 
                {
                    if(other.Tag != null)
                    {
                        Enemy collidingEnemy = ((Component)other.Tag).GetComponent<Enemy>();
                        if(collidingEnemy != null && !collidingEnemies.Contains(collidingEnemy))
                        {
                            collidingEnemies.Add(collidingEnemy);
                        }
                    }
                }
                break;

            case State.Inflated:
                if(IsFrozen == false && (other.CollisionTags & CollisionTags.Ice) == CollisionTags.Ice)
                {
                    Freeze();
                }
                break;
        }
    }

    /// <summary>
    /// Turns the flat marker into a block. It activates the pushable on the tile under Position
    /// with TeleportBlock data, retags the collider as an obstacle, starts the glow and launches
    /// the recorded enemies, playing the launch sound once if there were any.
    /// </summary>
    private void Inflate()
    {
        Services.AudioManager.PlayOneShot(_inflateSound, transform.position, AudioManager.AudioLayer.World);

        state = State.Inflated;
        Position2D.AutoDepth = true;
        Position2D.Depth = global::Position2D.GetDepth(Position);
        spriteAnimation.Play("Inflate");
        flatGlowAnimation.Visible = false;

        _pushable.Activate(Core.Utility.Position.ToTilePosition(Position), Constants.TeleportBlock);
        _collider.CollisionTags = CollisionTags.Obstacle | CollisionTags.InflatedTeleportBlock;

        glowEffect = new ParticleSystem("TeleportTargetGlow", transform, true);

        foreach(Enemy enemy in collidingEnemies)
        {
            enemy.Launch();
        }
        if(collidingEnemies.Count > 0)
        {
            Services.AudioManager.PlayOneShot(_launchEnemiesSounds,
                transform.position,
                AudioManager.AudioLayer.World);
        }
        collidingEnemies.Clear();
    }

    public void Resolve()
    {
        Services.AudioManager.PlayOneShot(_disappearSound, transform.position, AudioManager.AudioLayer.World);

        // Only Flat and Inflated can resolve; any other state throws after the disappear sound has
        // played.
        switch(state)
        {
            case State.Flat:
                flatGlowAnimation.Visible = false;
                break;
            case State.Inflated:
                // Despawn only deactivates the pushable in the Inflated state, and the state is
                // already Resolving when Despawn runs, so the pushable is stopped and deactivated
                // here.
                _pushable.ForceStop();
                _pushable.Deactivate();
                glowEffect.Emit = false;
                break;
            default:
                throw new System.Exception("Should not be able to resolve when in a state other than Flat or Inflated.");
        }

        iceEffect.Emit = false;

        state = State.Resolving;
        Services.Player.SetActiveTeleportTarget(null, true);

        Despawn();

        // The coroutine finishes the removal; the stored handle lets Remove stop it.
        resolvingCoroutine = Services.CoroutineManager.StartCoroutine(Resolving());
    }

    private System.Collections.IEnumerator Resolving()
    {
        ParticleSystem particleSystem = new ParticleSystem("TeleportTargetTeleport", transform, true);

        spriteAnimation.Play("Explode");
        spriteAnimation.GameObject.transform.localPosition = new UnityEngine.Vector3(0.46f, -0.2f, 0.0f);
        global::Position2D.SetDepth(spriteAnimation.GameObject.transform, Core.Constants.DepthOrder.DeadEnemies);

        while(!spriteAnimation.IsDone)
        {
            yield return null;
        }

        while(spriteAnimation.Alpha > 0.0f)
        {
            // Fades at 0.5 alpha per unit of Elapsed, so an alpha of 1.0 needs a total Elapsed of
            // 2.0 to reach zero.
            spriteAnimation.Alpha -= Core.Constants.Elapsed * 0.5f;
            yield return null;
        }

        Remove();

        state = State.Resolved;

        yield break;
    }

    /// <summary>
    /// Sends the colliding object to this marker's tile when its Tag is an ITeleportable, and
    /// resolves the marker in either case.
    /// </summary>
    public void Teleport(RectCollider collidingObject)
    {
        ITeleportable teleportableObject = collidingObject.Tag as ITeleportable;
        if(teleportableObject != null)
        {
            teleportableObject.Teleport(Core.Utility.Position.ToTilePosition(Position));
        }

        Resolve();
    }


    #region IRoomObjectTransitions


    public void EnterTransitionBegin()
    {
    }

    public void EnterTransitionTick(float f)
    {
    }

    public void EnterTransitionEnd()
    {
    }

    public void PreExitBegin()
    {
    }

    public void PreExitTick(float f)
    {
    }

    public void PreExitEnd()
    {
    }

    public void ExitTransitionBegin()
    {
    }

    public void ExitTransitionTick(float f)
    {
    }

    /// <summary>
    /// Leaving the room removes the marker outright; the other transition hooks do nothing.
    /// </summary>
    public void ExitTransitionEnd()
    {
        Remove();
    }


    #endregion
}
