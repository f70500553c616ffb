/*
 * Drives a pushable bomb that can be lit, frozen, thawed and exploded inside a room. Collided only
 * records what touched the body collider during a frame. Tick clears that record, and LateTick
 * acts on it when the set of touching tags changes, by lighting, thawing, shortening the fuse or
 * freezing. Lit, Frozen and Exploding run as coroutines, and their handles stand for the lit,
 * frozen and exploding state, so Extinguish and Thaw null them when they stop. The room transition
 * methods attach and detach the Pushable callbacks, collider and update registration in pairs, and
 * they use the animation, light and Position2D that CreateVisuals sets up.
 */
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using Coroutines;
using World;
using World.Interfaces;
using World.Settings;
using WorldAudio = AudioManager;

[RequireComponent(typeof(Position2D))]
public class Bomb : PrefabListItem, IUpdatable, IRoomObjectTransitions, ITeleportable, IRoomObject
{
    [SerializeField] RectCollider _bodyCollider;
    [SerializeField] RectCollider _explosionCollider;
    [SerializeField] Pushable _pushable;

    [SerializeField] AudioSource[] _bombExplodeSounds;
    [SerializeField] AudioSource[] _bombExplodeDebrisSounds;
    [SerializeField] AudioSource[] _bombFuseLitSounds;
    [SerializeField] AudioSource[] _bombFuseSounds;
    [SerializeField] AudioSource[] _freezeSound;
    [SerializeField] AudioSource[] _thawSound;
    [SerializeField] AudioSource[] _iceBlockStopSounds;
    [SerializeField] AudioSource[] _icePushSound;
    [SerializeField] AudioSource[] _pushSound;
    /// <summary>
    /// Added to the bomb's position for every positioned sound it plays, except the thaw sound.
    /// </summary>
    static readonly Vector3 soundOffset = new Vector3(0.5f, -0.5f, 0);
    /// <summary>
    /// Looping fuse sound that exists while the bomb is lit; Freeze pauses it, Thaw resumes it and
    /// Extinguish destroys it.
    /// </summary>
    AudioSource bombFuseSource;
    /// <summary>
    /// Looping slide sound started when a frozen bomb is pushed; it is destroyed by OnStopped,
    /// Thaw, BossDeactivate or OnDestroy.
    /// </summary>
    AudioSource icePushLoopSound;

    SpriteAnimation spriteAnimation;
    ParticleEmitter fuseSmokeEmitter;
    LightSource lightSource;
    /// <summary>
    /// A non-null handle means that coroutine is running; IsLit, IsFrozen and IsExploding read
    /// these.
    /// </summary>
    ICoroutineID litCoroutine,
        frozenCoroutine,
        explosionCoroutine;
    /// <summary>
    /// Remaining fuse, lowered by Constants.Elapsed each frame in Lit and reset to FuseTime on
    /// every room entry.
    /// </summary>
    float fuseCounter;
    /// <summary>
    /// Remaining freeze time, reset by every Freeze call, so freezing an already frozen bomb
    /// restarts its countdown.
    /// </summary>
    float frozenCounter;
    /// <summary>
    /// The sprite's resting local position, put back after the thaw shake has moved it.
    /// </summary>
    Vector2 originalSpriteOffset;
    /// <summary>
    /// Set once the fuse drops below BombNearExplosionTime, so the Close animation starts only
    /// once; Thaw and a chain reaction clear it.
    /// </summary>
    bool hasChangedToNearExplosion;

    /// <summary>
    /// Tags seen this frame; Collided builds it up between Tick and LateTick.
    /// </summary>
    CollisionTags collisionWith;
    /// <summary>
    /// Tags that LateTick last acted on. LateTick reacts only when the new set differs, so a bomb
    /// resting against something is lit or frozen once, not every frame.
    /// </summary>
    CollisionTags ignoreCollisionWith;
    /// <summary>
    /// Parent of the MeleeWeapon-tagged collider touched this frame; Collided sets at most one of
    /// these per collision, and a weapon wins over a bomb.
    /// </summary>
    MeleeWeapon collidedWeapon;
    Bomb collidedBomb;

    public event _OnExplode OnExplode;

    public override ObjectType Type { get { return ObjectType.Bomb; } }
    public Transform Transform { get { return transform; } }
    public Position2D Position2D { get; private set; }
    public LightSource LightSource { get { return lightSource; } }
    public SpriteAnimation Sprite { get { return spriteAnimation; } }
    public bool IsLit { get { return litCoroutine != null; } }
    public bool IsFrozen { get { return frozenCoroutine != null; } }
    public bool IsExploding { get { return explosionCoroutine != null; } }
    public bool IsDestroying { get; set; }
    public bool IsTaggedAsEaten { get; set; }
    public bool SpawnedByBoss { get; set; }
    public int UpdateOrder { get { return Constants.UpdateOrder.Bomb; } }
    public int StartOrder { get { return Constants.StartupOrder.Bomb; } }

    void OnDestroy()
    {
        // Removes an ice slide loop that is still running when the bomb is destroyed.
        if (icePushLoopSound != null)
            Destroy(icePushLoopSound.gameObject);
    }

    public void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        // Clears the removal flags, then builds the sprite, smoke emitter and light that the other
        // methods use.
        IsTaggedAsEaten = false;
        IsDestroying = false;
        Position2D = GetComponent<Position2D>();
        Position2D.TilePosition = tilePosition;

        _bodyCollider.CollisionCallback += Collided;
        // Tagging both colliders with this bomb lets collision code reach the Bomb from either
        // collider.
        _bodyCollider.Tag = this;
        _explosionCollider.Tag = this;

        spriteAnimation = Services.AnimationManager.CreateAnimation("Bomb", gameObject.transform);
        originalSpriteOffset = spriteAnimation.GameObject.transform.localPosition;
        fuseSmokeEmitter = Services.ParticleSystemManager.CreateParticleSystem("FuseSmoke", gameObject.transform).GetComponent<ParticleEmitter>();
        fuseSmokeEmitter.emit = false;

        lightSource = gameObject.GetComponent<LightSource>();
        lightSource.Create(tilePosition, owningRoom);
        // The light starts off and LightsOn turns it on once the bomb is lit; its configured
        // intensity and radius are saved so LightsBurst can restore them.
        lightSource.IsActive = false;
        lightIntensity = lightSource.Intensity;
        lightRadius = lightSource.Radius;

        spriteAnimation.Visible = true;
        spriteAnimation.Play("Idle");
    }

    public void DestroyVisuals(World.Interfaces.IRoom owningRoom)
    {
        spriteAnimation.Destroy();
        lightSource.Destroy();
    }

    public void EnterTransitionBegin()
    {
    }
    public void EnterTransitionTick(float f)
    {
    }
    public void EnterTransitionEnd()
    {
        // Makes the bomb live once the room is entered: registers the body collider, hooks the
        // Pushable callbacks that PreExitBegin unhooks, places the pushable on the tile under the
        // collider centre and joins the gameplay update layer.
        _bodyCollider.Register();
        _pushable.PushedCallback += OnPushed;
        _pushable.MovedCallback += OnMoved;
        _pushable.ArrivedCallback += OnArrived;
        _pushable.MeltedCallback += OnMelted;
        _pushable.StoppedCallback += OnStopped;
        _pushable.Activate(Position.ToTilePosition(_bodyCollider.Center), Constants.Bomb);
        // A bomb that left the room without exploding gets a full fuse again when the room is
        // entered.
        fuseCounter = Constants.Bomb.FuseTime;
        UpdateManager.Add(this, UpdateLayer.Gameplay);
    }

    public void PreExitBegin()
    {
        // Lit and near-explosion state are read before Thaw and Extinguish clear them. After the
        // fuse coroutine stops, the bomb can then still show its Lit or Close animation and smoke
        // while the room is left.
        IsDestroying = true;
        var lighted = IsLit;
        var changedToNearExplosion = hasChangedToNearExplosion;

        _pushable.ForceStop();
        _pushable.IsBeeingRemoved = true;
        Thaw();
        Extinguish();

        if (lighted)
        {
            spriteAnimation.Play(changedToNearExplosion ? "Close" : "Lit");
            fuseSmokeEmitter.emit = true;
        }

        _bodyCollider.Unregister();
        _pushable.PushedCallback -= OnPushed;
        _pushable.MovedCallback -= OnMoved;
        _pushable.ArrivedCallback -= OnArrived;
        _pushable.MeltedCallback -= OnMelted;
        _pushable.StoppedCallback -= OnStopped;
        _pushable.Deactivate();
        UpdateManager.Remove(this, UpdateLayer.Gameplay);

        // Boss-spawned bombs are destroyed 2 seconds after the room starts to be left.
        if (SpawnedByBoss) Destroy(gameObject, 2f);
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
    public void ExitTransitionEnd()
    {
    }

    public void Initialize()
    {
    }

    public void Cleanup()
    {
    }

    public void Tick()
    {
        // Clears the per-frame collision record, so Collided can fill it before LateTick reads it.
        collisionWith = CollisionTags.None;
        collidedWeapon = null;
        collidedBomb = null;
    }

    public void LateTick()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a bomb
        // destroyed earlier in the frame skips the rest.
        if (this == null)
            return;

        if (collisionWith != ignoreCollisionWith)
        {
            ignoreCollisionWith = collisionWith;
            if ((collisionWith & CollisionTags.MeleeWeapon) != 0)
            {
                // A burning weapon lights a bomb that is not frozen but only thaws a frozen one;
                // lighting it then takes a new change in contact.
                if (collidedWeapon != null && collidedWeapon.IsBurning)
                {
                    if (IsFrozen)
                        Thaw();
                    else
                        Light();
                }

                if (collidedBomb != null)
                {
                    if (IsFrozen)
                    {
                        Thaw();
                    }
                    else
                    {
                        // Chain reaction: the fuse becomes the shorter of the time left and
                        // ChainReactionDelayTime, e.g. 2.5 left with a delay of 0.3 gives 0.3.
                        // Light ignores an already lit bomb, but its running Lit loop reads the
                        // shortened counter.
                        fuseCounter = Mathf.Min(fuseCounter, Constants.Bomb.ChainReactionDelayTime);
                        hasChangedToNearExplosion = false;
                        Light();
                    }
                }
            }
            else if ((collisionWith & CollisionTags.Freeze) != 0)
            {
                // Freeze is checked only when the changed set has no MeleeWeapon tag.
                Freeze();
            }
        }

        if (bombFuseSource != null)
        {
            // Each late tick, after the bomb has moved, the fuse sound's position is passed
            // through ToAudioPosition.
            bombFuseSource.transform.position = WorldAudio.ToAudioPosition(bombFuseSource.transform.position);
        }
    }

    public void Teleport(Point tile)
    {
        // The light takes coordinates relative to the active room's tile origin, e.g. tile (23,14)
        // in a room whose origin is (20,11) gives (3,3).
        var pos = Position.ToWorldPosition(tile);
        Position2D.Position = pos;
        _pushable.Teleported(tile);

        var roomPos = Position.ToTilePositionFromRoom(Services.World.ActiveRoom.RoomID.Data.Index);
        lightSource.X = tile.X - roomPos.X;
        lightSource.Y = tile.Y - roomPos.Y;
    }

    public void Eaten()
    {
        // Removes the bomb without an explosion: it stops fuse and freeze, deactivates pushing,
        // unregisters both colliders and hides sprite and light. Only boss-spawned bombs are
        // destroyed, and then right away.
        IsDestroying = true;
        Thaw();
        Extinguish();
        _pushable.IsBeeingRemoved = true;
        _pushable.Stop();
        _pushable.Deactivate();
        _bodyCollider.Unregister();
        _explosionCollider.Unregister();
        spriteAnimation.Visible = false;
        lightSource.IsActive = false;

        if (SpawnedByBoss)
            Destroy(gameObject);
    }

    #region CollisionCallbacks

    /// <summary>
    /// Called for each overlapping collider; ORs that collider's tags into this frame's set. For a
    /// MeleeWeapon-tagged collider it checks the parent for a MeleeWeapon first and then for a
    /// Bomb, which is how LateTick tells a burning weapon from a neighbouring bomb.
    /// </summary>
    void Collided
    (
        RectCollider self,
        RectCollider other
    )
    {
        collisionWith |= other.CollisionTags;
        if ((other.CollisionTags & CollisionTags.MeleeWeapon) != 0)
        {
            var parent = other.transform.parent;
            var weapon = parent.GetComponent<MeleeWeapon>();
            var bomb = parent.GetComponent<Bomb>();

            if (weapon != null)
                collidedWeapon = weapon;
            else if (bomb != null)
                collidedBomb = bomb;
        }
    }
    /// <summary>
    /// A frozen bomb gets a looping slide sound until OnStopped. Otherwise a single push sound
    /// plays one direction vector away with its y negated, so a vector of (0,1) shifts the sound by
    /// (0,-1).
    /// </summary>
    void OnPushed(Direction direction)
    {
        if (IsFrozen)
        {
            icePushLoopSound = Services.AudioManager.Play(_icePushSound, transform.position + soundOffset, WorldAudio.AudioLayer.World);
            icePushLoopSound.loop = true;
        }
        else
        {
            var directionOffset = (Vector3) Position.GetVectorFromDirection(direction);
            directionOffset.y = -directionOffset.y;
            Services.AudioManager.PlayOneShot(_pushSound, transform.position + soundOffset + directionOffset, WorldAudio.AudioLayer.World);
        }
    }
    void OnMoved(Vector2 movement)
    {
        // The pushable reports each step of movement, and Position2D follows it.
        Position2D.Position += movement;
    }
    /// <summary>
    /// When a frozen bomb arrives, its body collider runs a placement check against Destructable
    /// tags only, and the original mask is restored afterwards. In every case the light moves to
    /// the new room-relative tile, as in Teleport.
    /// </summary>
    void OnArrived(Point tile)
    {
        if (IsFrozen)
        {
            var initialMask = _bodyCollider.CollidesWithTags;
            _bodyCollider.CollidesWithTags = CollisionTags.Destructable;
            CollisionManager.CanColliderBeHere(_bodyCollider, _bodyCollider.Position, true);
            _bodyCollider.CollidesWithTags = initialMask;
        }

        var roomPos = Position.ToTilePositionFromRoom(Services.World.ActiveRoom.RoomID.Data.Index);
        lightSource.X = tile.X - roomPos.X;
        lightSource.Y = tile.Y - roomPos.Y;
    }
    void OnStopped(Direction direction)
    {
        if (IsFrozen)
        {
            // A bomb pushed while frozen started this loop in OnPushed, so it is stopped and
            // destroyed when the slide ends.
            if (icePushLoopSound != null)
            {
                icePushLoopSound.Stop();
                Destroy(icePushLoopSound.gameObject);
            }
            Services.AudioManager.PlayOneShot(_iceBlockStopSounds, transform.position + soundOffset, WorldAudio.AudioLayer.World);
        }
    }

    void OnMelted()
    {
        // Freeze and fuse are stopped first so their coroutines and sounds end before Explode
        // takes over.
        if (IsFrozen)
            Thaw();
        if (IsLit)
            Extinguish();

        Explode();
    }

    #endregion

    /// <summary>
    /// Runs for the whole fuse. It starts the smoke, fades the light in and parents the fuse loop
    /// to the bomb so the sound moves with it. While frozen this coroutine is paused, so the
    /// counter stops. When the counter reaches zero it extinguishes the bomb and explodes it.
    /// </summary>
    System.Collections.IEnumerator Lit()
    {
        spriteAnimation.Play("Lit");
        fuseSmokeEmitter.emit = true;
        Services.CoroutineManager.StartCoroutine(LightsOn(3));
        Services.AudioManager.PlayOneShot(_bombFuseLitSounds, transform.position + soundOffset, WorldAudio.AudioLayer.World);
        bombFuseSource = Services.AudioManager.Play(_bombFuseSounds, transform.position + soundOffset, WorldAudio.AudioLayer.World);
        bombFuseSource.transform.parent = transform;

        while (fuseCounter > 0)
        {
            fuseCounter -= Constants.Elapsed;
            // Example: with 0.8 left and a near-explosion time of 1, Close starts on this frame,
            // and the flag stops it from restarting on later frames.
            if (!hasChangedToNearExplosion && fuseCounter < Constants.Bomb.BombNearExplosionTime)
            {
                spriteAnimation.Play("Close");
                hasChangedToNearExplosion = true;
            }

            yield return null;
        }
        
        Extinguish();
        Explode();
    }

    void Explode()
    {
        // Marks the bomb as going away and halts pushing before the explosion runs, so a sliding
        // bomb explodes where it is.
        IsDestroying = true;
        _pushable.ForceStop();
        _pushable.IsBeeingRemoved = true;
        Services.CameraEffects.Impact(Constants.Bomb.ExplosionShakeStrength, Constants.Bomb.ExplosionShakeNegation);
        explosionCoroutine = Services.CoroutineManager.StartCoroutine(Exploding());
    }

    System.Collections.IEnumerator Exploding()
    {
        // The explosion collider is registered only between the register call and the yield, one
        // frame, so anything overlapping it sees it during that frame only. CheckBombables' result
        // chooses the debris sound over the plain one. OnExplode fires after the collider is
        // removed.
        _pushable.Deactivate();
        
        Services.ParticleSystemManager.CreateParticleSystem("Explosion", gameObject.transform);
        spriteAnimation.Visible = false;
        Services.CoroutineManager.StartCoroutine(LightsBurst(6, 15, 4));
        _bodyCollider.Unregister();
        _explosionCollider.Register();
        var blocksBlownUp = (Services.World.ActiveRoom as Room).CheckBombables(Position2D.Position);
        Services.AudioManager.PlayOneShot(blocksBlownUp ? _bombExplodeDebrisSounds : _bombExplodeSounds, transform.position + soundOffset, WorldAudio.AudioLayer.World);
        yield return null;
        _explosionCollider.Unregister();

        if (OnExplode != null)
            OnExplode(this);

        // this != null covers the bomb having been destroyed during the yielded frame.
        if (SpawnedByBoss && this != null)
        {
            Destroy(gameObject, 2f);
        }
    }

    void Freeze()
    {
        // Pauses the fuse sound, smoke and lit coroutine at once. Every call resets the countdown
        // and the thaw-sound flag, but only the first call freezes the pushable, changes the
        // animation and starts Frozen.
        if (bombFuseSource != null)
            bombFuseSource.Pause();

        if (IsLit)
        {
            fuseSmokeEmitter.emit = false;
            litCoroutine.Pause();
        }
        frozenCounter = Constants.Bomb.FreezeTime;
        sound = false;

        if (!IsFrozen)
        {
            _pushable.Freeze();
            spriteAnimation.Play(IsLit ? "FrozenLit" : "Frozen");
            lightSource.IsActive = false;
            frozenCoroutine = Services.CoroutineManager.StartCoroutine(Frozen());
            Services.AudioManager.PlayOneShot(_freezeSound, transform.position + soundOffset, WorldAudio.AudioLayer.World);
        }
    }
    /// <summary>
    /// Makes the thaw warning sound play once per freeze.
    /// </summary>
    bool sound;
    /// <summary>
    /// Counts down only while the bomb is not being pushed. Below FreezeShakeStartTime the sprite
    /// jitters around its rest offset, from the minimum toward the maximum magnitude: with a start
    /// time of 1 and 0.25 left, shakeFraction is 0.75 and the magnitude is the minimum plus 0.75 of
    /// the gap. At the end it restores the offset and thaws.
    /// </summary>
    System.Collections.IEnumerator Frozen()
    {
        while (frozenCounter > 0)
        {
            // do not thaw if moving
            while (_pushable.IsMoving)
                yield return null;

            frozenCounter -= Constants.Elapsed;
            if (frozenCounter < Constants.Bomb.FreezeShakeStartTime)
            {
                if (!sound)
                {
                    Services.AudioManager.PlayOneShot(_thawSound, transform.position, WorldAudio.AudioLayer.World);
                    sound = true;
                }

                var shakeFraction = 1.0f - frozenCounter / Constants.Bomb.FreezeShakeStartTime;
                var delta = Constants.Bomb.FreezeShakeMaxMagnitude - Constants.Bomb.FreezeShakeMinMagnitude;
                var magnitude = Constants.Bomb.FreezeShakeMinMagnitude + delta * shakeFraction;

                Vector2 newPosition = originalSpriteOffset + Random.insideUnitCircle * magnitude;
                spriteAnimation.GameObject.transform.localPosition = newPosition;
                frozenCounter -= Constants.Elapsed;
                yield return null;
            }
            yield return null;
        }

        spriteAnimation.GameObject.transform.localPosition = originalSpriteOffset;
        Thaw();
    }

    void Thaw()
    {
        // A lit bomb gets its paused fuse, sound, smoke, Lit animation and light back, with at
        // least 1 left on the fuse, e.g. 0.4 becomes 1. Near-explosion is cleared so Close plays
        // again once the fuse falls below its threshold.
        if (IsLit)
        {
            bombFuseSource.Play();
            fuseSmokeEmitter.emit = true;
            spriteAnimation.Play("Lit");
            hasChangedToNearExplosion = false;
            lightSource.IsActive = true;
            if (fuseCounter < 1f)
                fuseCounter = 1f;
            litCoroutine.Resume();
        }
        else
        {
            spriteAnimation.Play("Idle");
        }

        // Only a frozen bomb unfreezes its pushable, releases vapor, stops Frozen and drops the
        // slide sound.
        if (IsFrozen)
        {
            _pushable.Thaw();
            Services.ParticleSystemManager.CreateParticleSystem("Vapor", gameObject.transform);
            frozenCoroutine.Stop();
            frozenCoroutine = null;

            if (icePushLoopSound != null)
                Destroy(icePushLoopSound.gameObject);
        }
    }

    public void Extinguish()
    {
        // Does nothing unless lit. Clearing the handle is what makes IsLit false; the fuse sound
        // object is destroyed with it.
        if (IsLit)
        {
            lightSource.IsActive = false;
            litCoroutine.Stop();
            litCoroutine = null;
            spriteAnimation.Play("Idle");
            fuseSmokeEmitter.emit = false;
            bombFuseSource.Stop();
            Destroy(bombFuseSource.gameObject);
        }
    }

    /// <summary>
    /// Fades the light in from 0 by Elapsed * speed per frame, clamped so it ends exactly at the
    /// saved intensity.
    /// </summary>
    System.Collections.IEnumerator LightsOn(float speed)
    {
        lightSource.Intensity = 0;
        lightSource.IsActive = true;
        while (lightSource.Intensity < lightIntensity)
        {
            lightSource.Intensity += Constants.Elapsed * speed;
            if (lightSource.Intensity > lightIntensity)
                lightSource.Intensity = lightIntensity;
            yield return null;
        }
    }

    /// <summary>
    /// Configured intensity and radius saved in CreateVisuals; LightsBurst puts them back.
    /// </summary>
    float lightIntensity;
    int lightRadius;
    /// <summary>
    /// Flashes a larger, brighter light that dims by Elapsed * speed per frame. With the
    /// explosion's values 6 and 15 and a step of 0.02, it drops 0.3 per frame and goes out after 20
    /// frames. Then the light is switched off and its saved intensity and radius are restored.
    /// </summary>
    System.Collections.IEnumerator LightsBurst(float intensity, float speed, int radius)
    {
        lightSource.Radius = radius;
        lightSource.Intensity = intensity;
        lightSource.IsActive = true;
        while (lightSource.Intensity > 0)
        {
            lightSource.Intensity -= Constants.Elapsed * speed;
            yield return null;
        }
        lightSource.IsActive = false;
        lightSource.Intensity = lightIntensity;
        lightSource.Radius = lightRadius;
    }
    System.Collections.IEnumerator LightsOut(float speed)
    {
        while (lightSource.Intensity > 0)
        {
            lightSource.Intensity -= Constants.Elapsed * speed;
            yield return null;
        }
        lightSource.IsActive = false;
        lightSource.Intensity = lightIntensity;
    }

    public void Light()
    {
        // A lit bomb ignores further calls, so only one Lit coroutine runs.
        if (IsLit)
            return;

        litCoroutine = Services.CoroutineManager.StartCoroutine(Lit());
    }

    public void BossDeactivate()
    {
        // Halts the coroutines and pushing without exploding the bomb.
        lightSource.IsActive = false;
        litCoroutine.Stop();
        frozenCoroutine.Stop();
        explosionCoroutine.Stop();
        _pushable.ForceStop();
        _pushable.IsBeeingRemoved = true;

        if (icePushLoopSound != null)
            Destroy(icePushLoopSound.gameObject);
    }

    public delegate void _OnExplode(Bomb sender);
}
