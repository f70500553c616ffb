/*
 * A flying enemy that wanders one tile at a time, lands when frozen and then acts as a pushable
 * ice block. OnSpawn starts the Move coroutine, which each frame either picks a new free direction
 * or advances one step toward the next tile, and it hooks the reserver collider and the pushable's
 * callbacks. When the reserver collides with something tagged FROZENPLAYER, Freeze places the
 * titan on its target tile or its previous tile. Once OnFreeze sets the nested Animator to Frozen,
 * the Animator stops movement and plays a rise-and-fall sequence, then calls TurnToBlock to
 * activate the pushable. After that, pushable callbacks move the titan with the block and play
 * sounds, and melting waits for the block to stop.
 */
using System.Collections;
using Core;
using Core.Collision;
using Core.Utility;
using Coroutines;
using UnityEngine;
using World;
using World.Interfaces;

/// <summary>
/// Blockable enemy; CanBlock is always true, so every Block call may produce a deflect spark and
/// sound.
/// </summary>
public class Titan : Enemy, IBlockableEnemy
{
    /// <summary>
    /// Signature of the Animator callback that runs once the frozen fall sequence has finished.
    /// </summary>
    public delegate void TurnToBlockCallback();

    [SerializeField]
    private Pushable _pushable;
    /// <summary>
    /// Collider kept on the tile the titan is moving to, so the target reads as occupied while the
    /// body is still travelling; its collisions feed OnBodyCollision.
    /// </summary>
    [SerializeField]
    private RectCollider _reserver;
    [SerializeField]
    private AudioSource[] _stickDeflectSounds, _swordDeflectSounds, _hitGroundSounds, _flyingSounds,
        _iceBlockStopSounds, _icePushSound, _pushSound;

    #region members
    private Direction _direction;

    private Animator animator;

    /// <summary>
    /// Set by OnTeleport and read by Move, which drops the current step and restarts from the new
    /// position.
    /// </summary>
    private bool teleported;

    private Transform blockTransform;
    private UnityEngine.ParticleSystem blockParticles;

    private AudioSource iceBlockLoopSound;

    /// <summary>
    /// Tile the reserver held before the current move; Freeze falls back to it when the destination
    /// tile is not free.
    /// </summary>
    private Vector2 oldReserverPosition;

    private ICoroutineID moveCoroutine;

    private AudioSource loopSound;

    /// <summary>
    /// Recorded in OnDeath because NormalDieEffect runs later and must know whether to play the
    /// melt effect.
    /// </summary>
    private bool diedFrozen;

    #endregion
    #region Properties

    public override World.ObjectType Type
    {
        get { return World.ObjectType.Titan; }
    }

    public Vector2 Position
    {
        get { return Position2D.Position; }
        set { Position2D.Position = value; }
    }

    private Animator.EState State
    {
        get { return animator.State; }
        set { animator.State = value; }
    }

    private Direction Direction
    {
        get { return _direction; }
        // The setter forwards the direction to the animator, so the sprite clip changes as soon as
        // the heading changes.
        set
        {
            _direction = value;
            animator.Direction = _direction;
        }
    }

    public override int UpdateOrder
    {
        get { return base.UpdateOrder; }
    }

    public override int StartOrder
    {
        get { return base.StartOrder; }
    }

    public Animator TheAnimator
    {
        get { return animator; }
    }

    #endregion

    #region methods

    #region overrides

    #region monobehavior

    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);

        // The animator is built here, but Initialize must run later because Animator.Create reads
        // the sprite's transform created by Load.
        animator = new Animator();
        animator.Load(this);
        Set(Constants.Titan, animator.sprite.GameObject, true);
    }

    public override void Initialize()
    {
        base.Initialize();

        animator.Create();
    }

    public override void Cleanup()
    {
        base.Cleanup();

        animator.Destroy();
    }

    #endregion

    protected override void OnSpawn()
    {
        base.OnSpawn();

        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        
        _reserver.CollisionCallback += OnBodyCollision;
        _reserver.Tag = Character;
        _reserver.Register();
        
        _pushable.PushedCallback += OnPushed;
        _pushable.MovedCallback += OnMoved;
        _pushable.MeltedCallback += OnMelted;
        _pushable.StoppedCallback += OnStopped;

        // Seeded before the first move so Freeze has a fallback position even if it happens right
        // away.
        oldReserverPosition = _reserver.Position;

        animator.TurnToBlockCallback = TurnToBlock;

        // visual
        animator.sprite.Visible = true;

    }

    /// <summary>
    /// Tears down OnSpawn's setup: it stops the flying loop, ends movement and unhooks the reserver
    /// and pushable callbacks.
    /// </summary>
    protected override void OnDespawn()
    {
        if (loopSound != null)
        {
            loopSound.Stop();
            Destroy(loopSound);
        }

        base.OnDespawn();

        _pushable.ForceStop();

        moveCoroutine.Stop();
        moveCoroutine = null;

        _reserver.Tag = null;
        _reserver.CollisionCallback -= OnBodyCollision;
        _reserver.Unregister();

        _pushable.PushedCallback -= OnPushed;
        _pushable.MovedCallback -= OnMoved;
        _pushable.MeltedCallback -= OnMelted;
        _pushable.StoppedCallback -= OnStopped;

        // An active block is thawed before deactivation so it is not left frozen.
        if (_pushable.IsActivated)
        {
            _pushable.Thaw();
            _pushable.Deactivate();
        }
    }

    /// <summary>
    /// Hides the sprite and ends the movement coroutine without unhooking any callbacks.
    /// </summary>
    public override void Stop()
    {
        base.Stop();

        animator.IsVisible = false;

        moveCoroutine.Stop();
        moveCoroutine = null;

    }

    public override void Tick()
    {
        base.Tick();

        // Applies the flying and frozen offsets to the sprite every tick.
        animator.Tick();

        // cutscene trigger
        Services.CutsceneManager.Trigger(CutsceneManager.ECutscene.TITAN_FLYING, (Vector3)Character.Collider.Center);
    }

    /// <summary>
    /// Moves are tile to tile. When numSteps reaches zero it snaps to the target, picks a direction
    /// and computes a per-frame step; otherwise it advances one step per frame. With MoveSpeed *
    /// Elapsed = 0.05, numSteps = RoundToInt(1 / 0.05) = 20 frames per move.
    /// </summary>
    private IEnumerator Move()
    {
        loopSound = Services.AudioManager.Play(_flyingSounds, transform.position,
                                               AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;

        animator.State = Animator.EState.Flying;

        // The int overload of Random.Range excludes its upper bound, so the start direction is 0,
        // 1 or 2 cast to Direction.
        Direction newDirection = (Direction)Random.Range(0, 3);
        Vector2 newPosition = Position;
        Vector2 step = Vector2.zero;
        int numSteps = 0;

        teleported = false;

        while (true)
        {
            if (teleported)
            {
                newPosition = Position;
                numSteps = 0;
                teleported = false;
            }

            // Snapping to newPosition removes drift from summing rounded steps before the next
            // move is planned.
            if (numSteps == 0)
            {
                Position = newPosition;
                _reserver.Position = newPosition;

                // Leaving the loop ends the coroutine, so a frozen titan never moves again here.
                if (IsFrozen)
                    break;

                // find a new direction
                if (Random.Range(0f, 1f) < 0.33f)
                    newDirection = (Direction)Random.Range(0, 3);

                // The player tag is cleared during the probe so a player next to the titan does
                // not block its move; on a water tile the water tag is cleared as well so the
                // titan can fly off it.
                Character.Collider.CollidesWithTags &= ~(CollisionTags.Player);
                if (Services.World.GetTileTypeAt(Core.Utility.Position.ToTilePosition(Position)) == TileType.Water)
                {
                    Character.Collider.CollidesWithTags &= ~(CollisionTags.WATER);
                }


                int loopCounter = 0;
                bool blocked = false;
                // Rotates by decrementing the direction and wraps below zero to Down. After four
                // failed probes it is blocked: numSteps stays 0, so it tries again next frame.
                while (!CollisionManager.CanColliderBeHere(Character.Collider, Position + Core.Utility.Position.GetVectorFromDirection(newDirection)))
                {
                    newDirection = (Direction)((int)newDirection - 1);
                    if ((int)newDirection < 0)
                        newDirection = Direction.Down;
                    if (++loopCounter == 4)
                    {
                        blocked = true;
                        break;
                    }
                }

                if (!blocked)
                {
                    // Both collision tags cleared for the probe are restored once a free direction
                    // is found.
                    Character.Collider.CollidesWithTags |= CollisionTags.WATER;
                    Character.Collider.CollidesWithTags |= CollisionTags.Player;

                    Direction = newDirection;

                    // prepare to move
                    newPosition = Position + Core.Utility.Position.GetVectorFromDirection(newDirection);
                    // step has length MoveSpeed * Elapsed along the move direction; numSteps is
                    // how many such steps cover one unit.
                    step = (newPosition - Position).normalized * ((Core.ConstantTypes.Character)Data).MoveSpeed * Constants.Elapsed;
                    numSteps = Mathf.RoundToInt(1f / step.magnitude);

                    // The reserver jumps to the destination before the body starts moving,
                    // claiming the tile at once.
                    oldReserverPosition = _reserver.Position;
                    _reserver.Position = newPosition;
                }

            }
            else
            {
                --numSteps;

                Position += step;
                // The reserver stays pinned to the destination while the body slides toward it.
                _reserver.Position = newPosition;

                //update position of looping sound
                if (loopSound != null)
                {
                    loopSound.transform.position =  AudioManager.ToAudioPosition(loopSound.transform.position);
                }

            }

            // Yields once per loop, so each step or decision takes exactly one frame.
            yield return null;
        }
    }

    /// <summary>
    /// The frozen tags are cleared and the reserver disabled so that the titan's own colliders do
    /// not block the placement probe. It tries the reserved tile first, then the previous one. If
    /// both are taken, nothing freezes and the tags are still restored. Only on success is the
    /// flying loop stopped and the freeze sound played.
    /// </summary>
    public override void Freeze()
    {
        Character.Collider.CollidesWithTags &= ~CollisionTags.FROZENPLAYER;
        Character.Collider.CollidesWithTags &= ~CollisionTags.FROZENENEMY;

        _reserver.enabled = false;

        bool success = false;
        if (CollisionManager.CanColliderBeHere(Character.Collider, _reserver.Position))
        {
            base.Freeze();
            success = true;
        }
        else if (CollisionManager.CanColliderBeHere(Character.Collider, oldReserverPosition))
        {
            _reserver.Position = oldReserverPosition;
            base.Freeze();
            success = true;
        }

        _reserver.enabled = true;
        Character.Collider.CollidesWithTags |= CollisionTags.FROZENPLAYER;
        Character.Collider.CollidesWithTags |= CollisionTags.FROZENENEMY;

        if (success)
        {
            if (loopSound != null)
            {
                loopSound.Stop();
                Destroy(loopSound);
            }
            Services.AudioManager.PlayOneShot(_freezeSound, transform.position,
                                  AudioManager.AudioLayer.World);
        }
        
    }

    /// <summary>
    /// Setting the animator to Frozen makes Animator.Play stop movement and start the Freezing
    /// sequence. The body collider is unregistered and the reserver, now tagged FROZENENEMY, stands
    /// in for the frozen titan.
    /// </summary>
    protected override void OnFreeze()
    {
        base.OnFreeze();

        animator.State = Animator.EState.Frozen;

        Character.Collider.Unregister();
        _reserver.CollisionTags |= CollisionTags.FROZENENEMY;
    }

    /// <summary>
    /// Reverses OnFreeze: it flies again, its body collider is back and the reserver loses its
    /// frozen tag.
    /// </summary>
    protected override void OnThaw()
    {
        base.OnThaw();

        animator.State = Animator.EState.Flying;

        Character.Collider.Register();
        _reserver.CollisionTags &= ~CollisionTags.FROZENENEMY;
    }

    public override void OnTeleport()
    {
        base.OnTeleport();

        teleported = true;
    }

    /// <summary>
    /// Runs at the end of the freeze fall: it activates the pushable on the tile under the
    /// collider's center, freezes it, and unregisters the hurt box.
    /// </summary>
    private void TurnToBlock()
    {
        _pushable.Activate(Core.Utility.Position.ToTilePosition(Character.Collider.Center),
                           Constants.TitanBlock);
        _pushable.Freeze();
        _hurtBox.Unregister();
    }

    /// <summary>
    /// While frozen, a looping slide sound is parented to the titan. Otherwise a one-shot push
    /// sound plays half a tile toward the center, shifted toward the push direction with its y
    /// negated.
    /// </summary>
    private void OnPushed(Direction direction)
    {
        if (IsFrozen)
        {
            iceBlockLoopSound = Services.AudioManager.Play(_icePushSound, transform.position,
                                               AudioManager.AudioLayer.World);
            iceBlockLoopSound.transform.parent = transform;
            iceBlockLoopSound.loop = true;
        }
        else
        {
            Vector3 dirPosition = Core.Utility.Position.GetVectorFromDirection(direction);
            dirPosition.y = -dirPosition.y;
            Services.AudioManager.PlayOneShot(_pushSound, transform.position + new Vector3(0.5f, -0.5f) + dirPosition,
                                              AudioManager.AudioLayer.World);
        }
    }

    /// <summary>
    /// The titan's position follows each movement the pushable reports.
    /// </summary>
    private void OnMoved(Vector2 movement)
    {
        Position += movement;

        iceBlockLoopSound.transform.position = AudioManager.ToAudioPosition(iceBlockLoopSound.transform.position);
    }

    /// <summary>
    /// The block is halted first; Melting then waits until it has fully stopped moving before
    /// melting the titan.
    /// </summary>
    private void OnMelted()
    {
        _pushable.Stop();
        Services.CoroutineManager.StartCoroutine(Melting());
    }

    /// <summary>
    /// Ends the slide loop started in OnPushed and plays a stop sound.
    /// </summary>
    private void OnStopped(Direction direction)
    {
        if (IsFrozen)
        {
            Destroy(iceBlockLoopSound);
            Services.AudioManager.PlayOneShot(_iceBlockStopSounds, transform.position,
                                              AudioManager.AudioLayer.World);
        }
    }

    private IEnumerator Melting()
    {
        while (_pushable.IsMoving)
            yield return null;

        Melt();
    }

    #region die

    protected override IEnumerator FlyDieEffect()
    {
        yield return base.FlyDieEffect();

        // Post-death handling runs only after the base fly-away effect completes.
        PostDeathEffect();
    }

    protected override IEnumerator NormalDieEffect()
    {
        // A titan that died frozen hides its sprite and melts instead of playing the normal death.
        if (diedFrozen)
        {
            animator.sprite.Visible = false;
            yield return base.MeltDieEffect();
        }
        else
        {
            yield return base.NormalDieEffect();
        }

        PostDeathEffect();
    }

    protected override void OnDeath()
    {


        // Captured before base.OnDeath, since NormalDieEffect reads it later.
        if (IsFrozen)
            diedFrozen = true;
        base.OnDeath();

        moveCoroutine.Stop();
        moveCoroutine = null;
    }


    /// <summary>
    /// Damage applies only when self is not the reserver and other is tagged Player. Knockback
    /// points from the titan's center to the player's: with centers (0,0) and (3,4), normal is
    /// (0.6,0.8), scaled by KnockBackForce. Touching a FROZENPLAYER collider freezes the titan
    /// unless the block is already frozen.
    /// </summary>
    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        if (self != _reserver &&
            (other.CollisionTags & CollisionTags.Player) != 0)
        {
            var normal = (other.Center - self.Center).normalized;
            var force = normal * ((Core.ConstantTypes.Enemy)Constants.Titan).KnockBackForce;

            Services.Player.Character.TakeDamage(((Core.ConstantTypes.Enemy)Constants.Titan).Damage, force, DamageType.Bump);
        }

        // freeze
        if (_pushable.IsFrozen == false)
        {
            if ((other.CollisionTags & CollisionTags.FROZENPLAYER) != 0)
                Freeze();
        }
    }

    #endregion

    protected override IEnumerator MeltDieEffect()
    {
        // The sprite is hidden so only the melt effect is visible.
        animator.sprite.Visible = false;
        yield return base.MeltDieEffect();

        PostDeathEffect();
    }



    #endregion

    public bool CanBlock
    {
        get { return true; }
    }

    /// <summary>
    /// A new spark is spawned only when none exists or the previous one has stopped playing, so
    /// rapid hits do not stack effects. The sound depends on whether the player holds the stick.
    /// </summary>
    public void Block()
    {
        if (blockTransform == null ||
            blockParticles != null && !blockParticles.isPlaying)
        {
            blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
            blockParticles = blockTransform.GetComponentInChildren<UnityEngine.ParticleSystem>();

            Services.AudioManager.PlayOneShot(Services.Player.CurrentWeapon == Services.Player.Stick ? _stickDeflectSounds : _swordDeflectSounds,
                                              transform.position, AudioManager.AudioLayer.World);

        }
    }

    public override void ExitTransitionBegin()
    {
        base.ExitTransitionBegin();
        // Halts any block movement when the room exit transition starts.
        _pushable.ForceStop();

    }

    #endregion

    #region Animator

    /// <summary>
    /// Owns the titan's sprite: it picks the clip from state and direction, offsets the sprite for
    /// flight height, and runs the freeze landing sequence, reaching into the titan's movement
    /// coroutine and reserver.
    /// </summary>
    public class Animator
    {
        public enum EState
        {
            Flying,
            Frozen,
        }

        /// <summary>
        /// Rows are indexed by EState and columns by Direction cast to int.
        /// </summary>
        private readonly string[,] animations =
        {
            {"Right", "Up", "Left", "Down"},
            {"FrozenRight", "FrozenUp", "FrozenLeft", "FrozenDown"},
        };

        private Vector2 originalSpriteLocalPosition;
        private EState state;
        private Direction direction;
        /// <summary>
        /// Sprite height while flying; the freeze fall scales it to zero.
        /// </summary>
        private Vector2 flyingOffset;
        /// <summary>
        /// Extra lift during the freeze hop, added on top of flyingOffset.
        /// </summary>
        private Vector2 frozenOffset;

        private Titan titan;

        public SpriteAnimation sprite;
        /// <summary>
        /// Set by Titan.OnSpawn to TurnToBlock.
        /// </summary>
        public TurnToBlockCallback TurnToBlockCallback;
        private ICoroutineID freezeCoroutine;

        public void Load(Titan titan)
        {
            this.titan = titan;

            sprite = Services.AnimationManager.CreateAnimation("Titan", titan.transform);
        }

        public void Create()
        {
            originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;

            flyingOffset = new Vector2(0, Constants.Titan.FlightHeight);

            // Setting Direction plays the first clip through Play.
            Direction = Direction.Right;
        }

        public void Destroy()
        {
            freezeCoroutine.Stop();

            sprite.Destroy();
        }

        public Direction Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                Play();
            }
        }

        /// <summary>
        /// Every assignment replays the clip; assigning Frozen also starts the freeze sequence in
        /// Play.
        /// </summary>
        public EState State
        {
            get { return state; }
            set
            {
                state = value;
                Play();
            }
        }

        public float FlyingValue
        {
            get { return flyingOffset.y; }
        }

        public bool IsVisible
        {
            get { return sprite.Visible; }
            set { sprite.Visible = value; }
        }

        public SpriteAnimation Sprite
        {
            get { return sprite; }
        }


        public void Tick()
        {
            sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + flyingOffset + frozenOffset;
        }

        /// <summary>
        /// Whenever Play runs in the Frozen state, it stops the titan's movement, starts Freezing
        /// and tags the reserver FROZENENEMY.
        /// </summary>
        private void Play()
        {
            sprite.Play(animations[(int)state, (int)direction]);

            // play the freeze animation
            if (state == EState.Frozen)
            {
                titan.moveCoroutine.Stop();
                titan.moveCoroutine = null;
                freezeCoroutine = Services.CoroutineManager.StartCoroutine(Freezing());

                titan._reserver.CollisionTags |= CollisionTags.FROZENENEMY;
            }
        }

        /// <summary>
        /// In the fly phase the titan slides linearly from its position to the reserver while
        /// frozenOffset rises along SmoothStep to FreezeRaiseHeight. With FreezeFlyTime 0.5 and
        /// Elapsed 0.1, fractions run 0.2 to 1.0 over five frames. The fall phase then scales both
        /// offsets down to zero over FreezeFallTime, and the sequence ends with the block callback,
        /// impact particles and camera shake.
        /// </summary>
        private IEnumerator Freezing()
        {
            var startPosition = titan.Position;
            var endPosition = titan._reserver.Position;
            var delta = endPosition - startPosition;

            Services.AudioManager.PlayOneShot(titan._hitGroundSounds, titan.transform.position, AudioManager.AudioLayer.World);

            // fly
            {
                var counter = 0.0f;
                while (counter < Constants.Titan.FreezeFlyTime)
                {
                    counter += Constants.Elapsed;
                    var fraction = counter / Constants.Titan.FreezeFlyTime;
                    // Clamped because the last increment can push counter past the duration.
                    if (fraction > 1.0f)
                        fraction = 1.0f;

                    titan.Position = startPosition + delta * fraction;
                    frozenOffset.y = Constants.Titan.FreezeRaiseHeight * Misc.SmoothStep(fraction);

                    // The reserver is re-pinned every frame while the body slides.
                    titan._reserver.Position = endPosition;

                    yield return null;
                }
            }

            // fall
            {
                var counter = 0.0f;
                var fraction = 0.0f;
                // Starting offsets are captured so each frame scales from the original value
                // rather than compounding.
                var frozenOffsetY = frozenOffset.y;
                var flyingOffsetY = flyingOffset.y;
                while (counter < Constants.Titan.FreezeFallTime)
                {
                    counter += Constants.Elapsed;
                    fraction = counter / Constants.Titan.FreezeFallTime;
                    if (fraction > 1.0f)
                        fraction = 1.0f;

                    var invertedFraction = 1.0f - fraction;
                    frozenOffset.y = frozenOffsetY * invertedFraction;
                    flyingOffset.y = flyingOffsetY * invertedFraction;

                    titan._reserver.Position = endPosition;

                    yield return null;
                }
            }

            TurnToBlockCallback();

            // fall particles
            var particles = new ParticleSystem("TitanFallImpact", null, true);
            // The particle object removes itself after five seconds.
            UnityEngine.Object.Destroy(particles.Transform.gameObject, 5);
            var newPosition = (Vector3)titan.Character.Collider.Center;
            // make sure particles appear on top of the titan
            newPosition.z = titan.gameObject.transform.position.z + 1.0f;
            // invert the y from the position
            newPosition.y *= -1;
            particles.Transform.position = newPosition;



            // camera effect
            Services.CameraEffects.Impact(Constants.Titan.FallShakeStrength,
                                          Constants.Titan.FallShakeNegation);

            yield return null;
        }
    }
    #endregion
}
