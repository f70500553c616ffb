/*
 * Drives a wandering enemy that walks roughly one-second legs in a cardinal direction. It turns
 * when a leg ends or a move fails, sometimes heading toward the player, while a looping spin sound
 * and random voice lines play. OnSpawn registers a separate attack collider and starts the Move
 * coroutine, and OnDespawn and Stop undo that. Freezing pauses the coroutine and the sound and
 * strips the attack tag, so contact stops hurting the player. Fire can freeze it and burning melts
 * it while frozen. Collisions from the attack collider and the body route player damage, freezing
 * and bomb damage, and the death effects hide or park the sprite.
 */
using Coroutines;
using Core;
using Core.ConstantTypes.Enemies;
using Core.Collision;
using Core.Utility;
using Input;
using UnityEngine;
using World;
using World.Interfaces;
using System;
using System.Collections;
using Object = UnityEngine.Object;

/// <summary>
/// Enemy: Flop Flop
/// </summary>
public class FlopFlop : Enemy
{
    #region Data Members

    // Inspector Set
    [SerializeField] private string _spriteAnim = "FlopFlop";
    /// <summary>
    /// Returned by Type; set in the inspector rather than fixed in code.
    /// </summary>
    [SerializeField] private ObjectType _objectType = ObjectType.FlopFlop;
    /// <summary>
    /// Tuning values read by Move and the collision handlers (MoveSpeed, MoveTowardsPlayerChance,
    /// CanFreeze); also passed to Set in CreateVisuals.
    /// </summary>
    [SerializeField] private Core.ConstantTypes.Enemies.FlopFlop _constants;
    /// <summary>
    /// Separate collider used for contact damage. OnFreeze removes its EnemyAttack tag and OnThaw
    /// restores it, which turns the player damage in OnCollisionAttack off and on.
    /// </summary>
    [SerializeField] private RectCollider _attackCollider;
    [SerializeField] private AudioSource[] _spinningSound;
    [SerializeField] private AudioSource[] _voiceSounds;
    /// <summary>
    /// Voice lines play at random intervals drawn between _minVoiceTime and _maxVoiceTime seconds,
    /// 0 to 1 by default.
    /// </summary>
    [SerializeField] private float _minVoiceTime;
    [SerializeField] private float _maxVoiceTime = 1.0f;
    /// <summary>
    /// When set, Tick triggers cutscene _cutsceneId at the collider center on every tick.
    /// </summary>
    [SerializeField] private bool _triggerCutscene;
    [SerializeField] private int _cutsceneId = 33;

    /// <summary>
    /// Handle of the running Move coroutine; Stop and OnDespawn set it to null, which OnThaw checks
    /// before resuming.
    /// </summary>
    private ICoroutineID moveCoroutine;

    /// <summary>
    /// Current facing, whose name also selects the animation, e.g. "East", or "FrozenEast" while
    /// frozen; starts as the enum default.
    /// </summary>
    private Direction direction;
    /// <summary>
    /// Sprite offset captured in Initialize so freeze shakes are applied relative to it instead of
    /// accumulating.
    /// </summary>
    private Vector2 originalSpriteLocalPosition;
    private SpriteAnimation sprite;
    /// <summary>
    /// Looping spin sound created by Move and parented to this enemy so it travels with it.
    /// </summary>
    private AudioSource loopSound;

    #endregion

    #region Properites

    public override ObjectType Type
    {
        get { return _objectType; }
    }

    public override int UpdateOrder
    {
        get { return Constants.UpdateOrder.FlopFlop; }
    }

    public override int StartOrder
    {
        get { return Constants.StartupOrder.FlopFlop; }
    }

    /// <summary>
    /// Gets or sets the 2D position of the enemy
    /// </summary>
    public Vector2 Position
    {
        get { return Position2D.Position; }
        set { Position2D.Position = value; }
    }

    #endregion

    #region Virtual Functions

    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        sprite = Services.AnimationManager.CreateAnimation(_spriteAnim, transform);
        Set(_constants, sprite.GameObject);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Relies on CreateVisuals having created sprite before Initialize runs.
        originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        sprite.Destroy();
        Destroy(loopSound);
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();

        // Register the attack collider
        _attackCollider.Register();
        _attackCollider.CollisionCallback += OnCollisionAttack;

        // Start moving about
        _attackCollider.Tag = Character;
        // Move runs until OnDespawn, Stop or OnDeath stops it; the handle is kept so freezing can
        // pause it.
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        // OnBurned decides whether burning melts this enemy; unsubscribed again in OnDespawn.
        Character.BurnedCallback += OnBurned;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();
        // Undoes OnSpawn: clears the tag, unhooks and unregisters the collider, then stops
        // movement and drops the burn callback.
        _attackCollider.Tag = null;
        _attackCollider.CollisionCallback -= OnCollisionAttack;
        _attackCollider.Unregister();
        moveCoroutine.Stop();
        moveCoroutine = null;
        Character.BurnedCallback -= OnBurned;
    }

    public override void Stop()
    {
        base.Stop();
        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;
    }

    public override void Tick()
    {
        base.Tick();
        if (_triggerCutscene)
            Services.CutsceneManager.Trigger(_cutsceneId, Character.Collider.Center, string.Empty, 0.25f);
    }

    /// <summary>
    /// Picks the cardinal direction along whichever axis of the feet-to-feet offset is larger. Ties
    /// go to the vertical axis, and a y of zero or more gives North. For example, (3,-1) gives
    /// East, (2,-2) gives South and (0,0) gives North.
    /// </summary>
    Direction GetDirectionToPlayer()
    {
        Vector2 toPlayer = Services.Player.Character.FeetPosition - Character.FeetPosition;
        
        if (Mathf.Abs(toPlayer.x) > Mathf.Abs(toPlayer.y))
        {
            if (toPlayer.x > 0)
                return Direction.East;
            else
                return Direction.West;
        }
        else
        {
            if (toPlayer.y < 0)
                return Direction.South;
            else
                return Direction.North;
        }
    }

    IEnumerator Move()
    {
        // Starts with the animation for the current facing and a looping spin sound attached at
        // this enemy's origin.
        sprite.Play(direction.ToString());
        loopSound = Services.AudioManager.Play(_spinningSound, transform.position, AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;
        // The first voice line waits a random delay; with no voice sounds the timer becomes
        // infinity below, so it never reaches zero.
        float voiceSoundTimer = UnityEngine.Random.Range(_minVoiceTime, _maxVoiceTime);

        if (_voiceSounds == null || _voiceSounds.Length == 0)
        {
            voiceSoundTimer = float.PositiveInfinity;
        }

        while (true)
        {
            // If we are frozen, wait until the enemy is thawed
            if (IsFrozen)
            {
                // Yields each frame without moving; OnFreeze also pauses the coroutine itself.
                yield return null;
                continue;
            }

            // Each leg lasts about one second of accumulated Core.Constants.Elapsed time before a
            // turn.
            float counter = 0.0f;
            const float moveTime = 1.0f;

            // A false return from Character.Move counts as blocked. Because || short-circuits,
            // Move is not called on the frame the leg times out, and only the turn logic runs
            // then.
            while (counter < moveTime)
            {
                // Move the enemy as if they are walking in the specified direction
                counter += Core.Constants.Elapsed;

                // Turn once the move time is up or when we are blocked
                if (counter > moveTime || !this.Character.Move(direction, _constants.MoveSpeed))
                {
                    // Pick a new random direction
                    bool didTurn = false;

                    // Determine a random direction to walk in if the
                    // enemy must turn
                    Direction[] directions = new Direction[3];
                    // Candidates are the current direction first, then its two perpendiculars; the
                    // reverse is never offered. For example, East gives East, South, North.
                    switch (direction)
                    {
                        case Direction.East:
                            directions[0] = Direction.East;
                            directions[1] = Direction.South;
                            directions[2] = Direction.North;
                            break;
                        case Direction.West:
                            directions[0] = Direction.West;
                            directions[1] = Direction.South;
                            directions[2] = Direction.North;
                            break;
                        case Direction.North:
                            directions[0] = Direction.North;
                            directions[1] = Direction.West;
                            directions[2] = Direction.East;
                            break;
                        case Direction.South:
                            directions[0] = Direction.South;
                            directions[1] = Direction.West;
                            directions[2] = Direction.East;
                            break;
                    }

                    // Roll a dice to see if the next direction will be towards the player
                    if (UnityEngine.Random.value < _constants.MoveTowardsPlayerChance)
                    {
                        // The direction toward the player is tried first; if moving that way
                        // succeeds, the random search below is skipped.
                        direction = GetDirectionToPlayer();

                        if (this.Character.Move(direction, _constants.MoveSpeed))
                            didTurn = true;
                    }

                    // Restarts the leg timer for the new heading.
                    counter = 0.0f;

                    // Select a random initial index to start looking for
                    // a direction to move in
                    int si = UnityEngine.Random.Range(0, int.MaxValue) % 3;
                    // Tries the three candidates from a random start index, wrapping around; for
                    // example, si = 2 tries indices 2, 0, 1. It stops at the first direction
                    // Character.Move accepts.
                    for (int i = si; !didTurn && i < si + 3; ++i)
                    {
                        // Get the next direction
                        int ai = i;
                        if (ai >= 3)
                            ai -= 3;
                        direction = directions[ai];

                        // If the next direction is a valid direction, set
                        // that to the next direction to travel
                        if (this.Character.Move(direction, _constants.MoveSpeed))
                        {
                            didTurn = true;
                            break;
                        }
                    }

                    // If we could not turn in a direction to move, we
                    // fall back to the second direction and try again
                    if (!didTurn)
                    {
                        // The animation is not replayed on this path; the next leg starts after
                        // the outer loop yields once.
                        direction = directions[1];
                        break;      // Break out of the move loop, this will return us back to the start
                                    // of the outer loop
                    }

                    // Reached only after a successful turn, so the animation matches the new
                    // heading.
                    sprite.Play(direction.ToString());
                }

                // Voice sounds
                voiceSoundTimer -= Core.Constants.Elapsed;
                // Counts down on every leg frame; on expiry it re-rolls the delay and plays a
                // voice line if any exist.
                if (voiceSoundTimer <= 0)
                {
                    voiceSoundTimer = UnityEngine.Random.Range(_minVoiceTime, _maxVoiceTime);
                    if (_voiceSounds != null && _voiceSounds.Length > 0)
                        Services.AudioManager.PlayOneShot(_voiceSounds, transform.position, AudioManager.AudioLayer.World);
                }

                yield return null;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Each late tick passes the spin sound's world position through AudioManager.ToAudioPosition.
    /// </summary>
    public override void LateTick()
    {
        base.LateTick();
        if (loopSound != null)
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
    }

    public override void OnTeleport()
    {
        base.OnTeleport();
    }

    protected override void OnFreeze()
    {
        base.OnFreeze();
        // With the coroutine paused and EnemyAttack removed, a frozen enemy stands still and deals
        // no contact damage; the frozen animation name adds the facing, e.g. "FrozenWest".
        loopSound.Pause();
        moveCoroutine.Pause();

        _attackCollider.CollisionTags &= ~CollisionTags.EnemyAttack;
        sprite.Play("Frozen" + direction);
    }

    protected override void OnThaw()
    {
        base.OnThaw();
        // moveCoroutine may already be null after Stop or OnDespawn, so it is resumed only when
        // present.
        if (moveCoroutine != null)
            moveCoroutine.Resume();

        _attackCollider.CollisionTags |= CollisionTags.EnemyAttack;
        sprite.Play(direction.ToString());
        loopSound.Play();
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);
        // Offsets from the captured original position, so each shake vector replaces the last
        // instead of adding to it.
        sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
    }

    /// <summary>
    /// Handles hits reported by the attack collider. Player damage needs EnemyAttack on this
    /// collider, so it stops while frozen. Knockback points from this enemy to the player, scaled
    /// by Constants.Turnip.KnockBackForce, and damage is Constants.Turnip.Damage.
    /// </summary>
    void OnCollisionAttack(RectCollider self, RectCollider other)
    {
        // Handle hitting a player
        if ((self.CollisionTags & CollisionTags.EnemyAttack) != 0 && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            Vector2 kb = (other.Center - self.Center).normalized * Constants.Turnip.KnockBackForce;
            Services.Player.Character.TakeDamage(Constants.Turnip.Damage, kb, DamageType.Bump);
        }

        // Handle Fire damage
        if ((other.CollisionTags & CollisionTags.Fire) != 0)
        {
            // Fire freezes only when the constants allow it; fire is checked first and excludes
            // the bomb branch.
            if (_constants.CanFreeze)
                Freeze();
        }
        else if ((other.CollisionTags & CollisionTags.BombExplode) != 0)
        {
            // Handle bomb damage
            Bomb bomb = other.transform.parent.GetComponent<Bomb>();
            // Only explosion colliders whose parent has a Bomb component deal damage. Knockback is
            // the offset toward the explosion center, snapped to a general direction, times
            // EnemyExplosionKnockBackForce.
            if (bomb != null)
            {
                Direction direction = (other.Center - self.Center).GeneralDirectionFromVector();
                Character.TakeDamage(Constants.Bomb.EnemyDamage, direction.GetVectorFromDirection()*Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
            }
        }
    }

    /// <summary>
    /// Body hits check bombs before fire; the knockback direction is snapped from the offset away
    /// from the explosion center.
    /// </summary>
    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        if ((other.CollisionTags & CollisionTags.BombExplode) != 0)
        {
            Bomb bomb = other.transform.parent.GetComponent<Bomb>();
            if (bomb != null)
            {
                Direction direction = (self.Center - other.Center).GeneralDirectionFromVector();
                Character.TakeDamage(Constants.Bomb.EnemyDamage, direction.GetVectorFromDirection()*Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
            }

        }
        else if ((other.CollisionTags & CollisionTags.Fire) != 0)
        {
            if (_constants.CanFreeze)
                Freeze();
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        // Stops movement and the spin sound on death; the sound component itself is destroyed in
        // Cleanup.
        moveCoroutine.Stop();

        loopSound.Stop();
    }

    protected override IEnumerator NormalDieEffect()
    {
        // Hide the shadow
        Character.ShadowSprite.Visible = false;
        sprite.Play("Death");
        // Pushes the sprite one unit further along z while the death animation plays.
        sprite.GameObject.transform.localPosition = sprite.GameObject.transform.localPosition + new Vector3(0, 0, 1);
        // RemoveSprite runs alongside the base effect. Waiting on it afterwards keeps this effect
        // alive until the death animation has finished and the sprite is hidden.
        ICoroutineID removeSprite = Services.CoroutineManager.StartCoroutine(RemoveSprite(sprite));

        yield return base.NormalDieEffect();
        while (removeSprite.Active) {
            yield return null;
        }
    }

    /// <summary>
    /// Waits for the given animation to finish, then hides it and moves it to the dead-enemy depth.
    /// </summary>
    private IEnumerator RemoveSprite(SpriteAnimation sprite) {
        while(!sprite.IsDone) {
            yield return null;
        }
        sprite.Visible = false;
        Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
    }

    protected override IEnumerator FlyDieEffect()
    {
        // Holds the current frame before the base fly effect runs.
        sprite.Paused = true;
        return base.FlyDieEffect();
    }

    protected override IEnumerator MeltDieEffect()
    {
        sprite.Visible = false;
        return base.MeltDieEffect();
    }

    /// <summary>
    /// Burn callback: melts the enemy and returns true only when it is frozen; otherwise it returns
    /// false and changes nothing.
    /// </summary>
    bool OnBurned()
    {
        if (IsFrozen)
        {
            Melt();
            return true;
        }
        return false;
    }

    #endregion
}
