/*
 * Drives a boss enemy through coroutines that run side by side on the shared coroutine manager.
 * After a timed intro, OnSpawn starts four loops. Move walks to random tile centres near the spawn
 * point and fires a magic ball. Fireball interrupts Move every few seconds with a ring of eight
 * fireballs. Bobbing and OrbControl animate the sprite and orbs. Each hit that leaves health above
 * zero swaps Move and Fireball for Chase, a burning pursuit that only ends when Freeze has put out
 * all three orbs; Move and Fireball then resume. The isFiringMagic, orbDamage and sunCharges
 * fields carry state between these loops.
 */
using UnityEngine;
using System.Collections;
using Coroutines;
using Core;
using Utility = Core.Utility;
using World;

public class TheLichousTurnip : Enemy, IBlockableEnemy, IBoss
{
    [SerializeField] private TheLichousMagicBall _magicBallPrefab;
    [SerializeField] private TheLichousFireBall _fireBallPrefab;
    [SerializeField] private UnityEngine.ParticleSystem _leftHandParticles;
    [SerializeField] private UnityEngine.ParticleSystem _rightHandParticles;
    [SerializeField] private AudioSource[] _stickDeflectSounds;
    [SerializeField] private AudioSource[] _swordDeflectSounds;
    [SerializeField] private AudioSource _introFlashSound;
    [SerializeField] private AudioSource[] _chargingMagicBallSound;
    [SerializeField] private AudioSource _diesSound;
    [SerializeField] private AudioSource _fadingInSound;
    [SerializeField] private AudioSource[] _shootingFireballsSound;
    [SerializeField] private AudioSource[] _takesDamageSound;
    [SerializeField] private MeshRenderer _glowRenderer;
    [SerializeField] private UnityEngine.ParticleSystem[] _orbs;
    [SerializeField] private Transform _orbParent;
    [SerializeField] private float _spinSpeed = 2;
    [SerializeField] private AudioSource[] _burningLoopSounds;
    [SerializeField] private AudioSource _extinguishedSound;
    [SerializeField] private AudioSource _chargeIntoBlowSound;
    [SerializeField] private AudioSource[] _getsHitByIceWhenBurningSounds;
    [SerializeField] private AudioSource[] _startsBurningSounds;

    /// <summary>
    /// Created in CreateVisuals; Initialize, every coroutine and OffsetChildren use it, so
    /// CreateVisuals must run before any of them.
    /// </summary>
    private SpriteAnimation sprite = null;

    /// <summary>
    /// Set by the first Block call, and no shown code resets it, so later Block calls do nothing
    /// while it holds a value.
    /// </summary>
    private Transform blockTransform = null;
    /// <summary>
    /// Handles for the running coroutines, kept so other methods can stop or restart each loop; a
    /// null handle tells OnTakeDamage that Chase is not running.
    /// </summary>
    private ICoroutineID moveCoroutine = null;
    private ICoroutineID bobbingCoroutine = null;
    private ICoroutineID fireballsCoroutine = null;
    private ICoroutineID chaseCoroutine = null;
    private ICoroutineID orbCoroutine = null;
    private ICoroutineID enragedFireballsCoroutine = null;
    /// <summary>
    /// True from the end of a Move walk until its attack animation finishes; Fireball reads it to
    /// hold back the fireball ring during that window.
    /// </summary>
    private bool isFiringMagic = false;
    private AudioSource chargingSound = null;
    private Vector2 spawnPosition = Vector2.zero;
    /// <summary>
    /// Half-extents of the ellipse around spawnPosition that Move picks targets from; OnSpawn sets
    /// it to 5 by 3.
    /// </summary>
    private Vector2 distance = Vector2.zero;
    private Vector2 target = Vector2.zero;
    /// <summary>
    /// Distance covered per movement step, fixed once in OnSpawn as 1.5 times Constants.Elapsed;
    /// Move and Chase both scale from it.
    /// </summary>
    private float movementSpeed = 0;
    private int numMoveSteps = 0;
    /// <summary>
    /// Number of lit orbs during Chase, from 3 down to 0; Freeze uses it as the index of the next
    /// orb to put out, and Chase ends at 0.
    /// </summary>
    private int sunCharges = 0;
    private Core.Direction _direction;
    /// <summary>
    /// Set by Freeze and cleared by Chase after it applies the hit reaction, so only one orb can go
    /// out per reaction.
    /// </summary>
    private bool orbDamage = false;
    private AudioSource burningLoopSound = null;
    /// <summary>
    /// Set by OnDeathCameraArrived; NormalDieEffect waits for it before playing the death
    /// animation.
    /// </summary>
    private bool deathAnimationRunning = false;

    public override World.ObjectType Type { get { return ObjectType.TheLichousTurnip; } }
	public bool CanBlock { get { return true; } }
    
    /// <summary>
    /// Setting this also moves the sprite and hand particles through OffsetChildren, so each facing
    /// change should go through the property.
    /// </summary>
    private Core.Direction Direction
    {
        get
        {
            return this._direction;
        }

        set
        {
            this._direction = value;
            this.OffsetChildren(this._direction);
        }
    }

    public override void CreateVisuals(Core.Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        this.sprite = Services.AnimationManager.CreateAnimation("TheLichousTurnip", this.transform);
        // Passes the sprite's GameObject to Set together with the boss constant.
        this.Set(Constants.TheLichousTurnip, this.sprite.GameObject, false);

        // Registered as the current boss here and cleared at the start of NormalDieEffect.
        Enemy.CurrentBoss = this;
    }

    public override void Initialize()
    {
        base.Initialize();
        this.sprite.Play("Right");
        // Parenting the hand particles to the sprite transform makes them follow the sprite's
        // bobbing and the per-direction offsets.
        _leftHandParticles.transform.parent = this.sprite.Transform;
        _rightHandParticles.transform.parent = this.sprite.Transform;
        _leftHandParticles.enableEmission = false;
        _rightHandParticles.enableEmission = false;
        // The boss starts invisible; Spawn fades the alpha up to 1.
        this.sprite.Alpha = 0;
    }

    /// <summary>
    /// Intro timeline: 3 s wait, two flash pairs, a 4 s fade-in, then cutscene, music and waits.
    /// From start to IntroCutsceneDone is 3+0.2+1.6+0.2+4+0.75+0.75+0.5 = 11 time units, and
    /// OnSpawn runs 1.5 after that.
    /// </summary>
    protected override IEnumerator Spawn()
    {
        Services.AudioManager.MusicPlayer.StopAllMusic();
        this.IntroCutsceneDone = false;
        Services.WorldCamera.BossIntroCutscene(this);
        yield return Utility.Coroutines.WaitForTime(3);
        Services.AudioManager.PlayOneShot(this._introFlashSound, AudioManager.AudioLayer.World);
        Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
        yield return Utility.Coroutines.WaitForTime(0.2f);
        Services.PostProcessCamera.Overlay.Flash(2, 0.2f);
        yield return Utility.Coroutines.WaitForTime(1.6f);
        Services.AudioManager.PlayOneShot(this._introFlashSound, AudioManager.AudioLayer.World);
        Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
        yield return Utility.Coroutines.WaitForTime(0.2f);
        Services.PostProcessCamera.Overlay.Flash(2, 0.3f);
        Services.AudioManager.PlayOneShot(this._fadingInSound, AudioManager.AudioLayer.World);
        this._leftHandParticles.Play();
        this._rightHandParticles.Play();
        // Assigning Direction to Right inside the expression also places the children through
        // OffsetChildren before the animation plays.
        this.sprite.Play((this.Direction = Core.Direction.Right).ToString());
        float counter = 0;
        this.Character.ShadowSprite.Visible = true;
        // The shadow's own alpha is saved so the fade scales it rather than pushing it to full
        // opacity; it is restored exactly after the loop.
        float startingShadowAlpha = this.Character.ShadowSprite.Alpha;
        this.Character.ShadowSprite.Alpha = 0;
        // Fades in over 4 time units. For example, with counter at 1 the sprite alpha is 0.25 and
        // the shadow is a quarter of its saved alpha.
        while (counter < 4)
        {
            counter += Constants.Elapsed;
            this.sprite.Alpha = counter / 4;
            this.Character.ShadowSprite.Alpha = this.sprite.Alpha * startingShadowAlpha;
            yield return null;
        }
        this.Character.ShadowSprite.Alpha = startingShadowAlpha;

        // The counter can overshoot 4 on the last frame, so alpha is pinned to exactly 1.
        this.sprite.Alpha = 1;
        yield return Utility.Coroutines.WaitForTime(0.75f);
        Services.CutsceneManager.Trigger(NonPersistentSaveID.IceBossHasSpawned, this.Character.Collider.Center);
        yield return Utility.Coroutines.WaitForTime(0.75f);
        Services.AudioManager.MusicPlayer.BossSpawn("ICEBOSS");
        yield return Utility.Coroutines.WaitForTime(0.5f);
        this.IntroCutsceneDone = true;
        yield return Utility.Coroutines.WaitForTime(1.5f);
        this.OnSpawn();
        this.spawnCoroutine = null;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        this.sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();

        // Captured after the intro so every Move target is chosen around where the boss was
        // placed.
        this.spawnPosition = this.transform.position;
        this.distance = new Vector2(5, 3);
        this.target = Vector2.zero;
        this.movementSpeed = 1.5f * Constants.Elapsed;
        this.numMoveSteps = 0;
        // Move, Bobbing, Fireball and OrbControl start together; Chase and EnragedFireballs start
        // later, from OnTakeDamage.
        this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move());
        this.bobbingCoroutine = Services.CoroutineManager.StartCoroutine(this.Bobbing());
        this.fireballsCoroutine = Services.CoroutineManager.StartCoroutine(this.Fireball());
        this.orbCoroutine = Services.CoroutineManager.StartCoroutine(this.OrbControl());
        Services.Player.IgnoreRestartRoom = true; // Don't restart the room on deaths
    }

    protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
    {
        // The incoming knockForce is dropped and zero is passed, so hits never push the boss.
        base.OnTakeDamage(damage, Vector3.zero, damageType);
        Services.AudioManager.PlayOneShot(this._takesDamageSound, AudioManager.AudioLayer.World);
        // A hit that leaves health above zero always cancels the walking and ring attacks and
        // switches to Chase. At health 1 the enraged ring also starts and keeps firing alongside
        // every later phase.
        if (this.Character.Health > 0)
        {
            this.moveCoroutine.Stop();
            this.moveCoroutine = null;
            this.fireballsCoroutine.Stop();
            this.fireballsCoroutine = null;
            if (this.Character.Health == 1)
            {
                this.enragedFireballsCoroutine = Services.CoroutineManager.StartCoroutine(this.EnragedFireballs());
            }
            // The null check stops a second Chase from starting when the boss is hit during a
            // running chase; Chase clears its own handle when it ends.
            if (this.chaseCoroutine == null)
            {
                this.chaseCoroutine = Services.CoroutineManager.StartCoroutine(this.Chase());
            }
        }
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();

        // Every phase coroutine is stopped and its handle cleared on despawn, and the hand
        // particles stop emitting.
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;
        this.bobbingCoroutine.Stop();
        this.bobbingCoroutine = null;
        this.fireballsCoroutine.Stop();
        this.fireballsCoroutine = null;
        this.orbCoroutine.Stop();
        this.orbCoroutine = null;
        this.chaseCoroutine.Stop();
        this.chaseCoroutine = null;
        this.enragedFireballsCoroutine.Stop();
        this.enragedFireballsCoroutine = null;

        this._leftHandParticles.enableEmission = false;
        this._rightHandParticles.enableEmission = false;
    }

    public override void Stop()
    {
        base.Stop();
        this._leftHandParticles.enableEmission = false;
        this._rightHandParticles.enableEmission = false;
    }

	public override void Tick()
    {
        base.Tick();
    }
    
    /// <summary>
    /// Loops forever: charge and walk to a random tile near spawn, turn toward the player, cast one
    /// magic ball, wait for the attack animation, then rest for 4 time units. Fireball stops and
    /// restarts this coroutine around each ring attack.
    /// </summary>
    private IEnumerator Move()
    {
        while (true)
        {
            this._leftHandParticles.enableEmission = true;
            this._rightHandParticles.enableEmission = true;
            this.chargingSound = Services.AudioManager.Play(this._chargingMagicBallSound, AudioManager.AudioLayer.World);
            // The charging sound is attached to the boss's parent, not the boss, and its depth is
            // refreshed on every step of the walk.
            this.chargingSound.transform.parent = transform.parent;
            this.chargingSound.transform.localPosition = Vector3.zero;

            // A point inside the unit circle, stretched by distance, gives an elliptical area of
            // up to ±5 by ±3 around spawn.
            Vector2 random = Random.insideUnitCircle;
            random.x = random.x * this.distance.x;
            random.y = random.y * this.distance.y;

            this.target = this.spawnPosition + random;
            // Snaps the target to a tile centre: x is rounded and given +0.5, y is rounded and
            // given -0.5. For example, spawn (10,-4) plus a random offset (1.7,-2.4) gives
            // (11.7,-6.4), which becomes (12.5,-6.5).
            this.target.x = Mathf.RoundToInt(this.target.x) + 0.5f;
            this.target.y = Mathf.RoundToInt(this.target.y) - 0.5f;
            Vector2 startPosition = this.transform.position;

            Vector2 dir = this.target - (Vector2)this.transform.position;
            // The y component is negated before the direction lookup, the same flip the ball
            // positions below use. A zero vector yields None, which falls back to Left.
            this.Direction = Core.Utility.Position.GeneralDirectionFromVector(new Vector2(dir.x, -dir.y));
            if (this.Direction == Core.Direction.None)
            {
                this.Direction = Core.Direction.Left;
            }
            this.sprite.Play(this.Direction.ToString());
            // The step count is distance divided by the per-step speed, rounded up. For example, 3
            // units at a movementSpeed of 0.025 takes 120 steps, and SmoothStep eases the position
            // from start to target over them.
            this.numMoveSteps = Mathf.CeilToInt(dir.magnitude / this.movementSpeed);

            int moveStep = 0;
            while (moveStep < this.numMoveSteps)
            {
                ++moveStep;
                this.transform.position = Core.Utility.Misc.SmoothStep(startPosition, this.target, moveStep / (float)this.numMoveSteps);
                AudioManager.SetDepth(this.chargingSound.transform);
                yield return null;
            }

            this.isFiringMagic = true;

            dir = (Vector2)Services.Player.transform.position - (Vector2)this.transform.position;
            this.Direction = Core.Utility.Position.GeneralDirectionFromVector(new Vector2(dir.x, -dir.y)); // Turn to face player on magic fire
            if (this.Direction == Core.Direction.None)
            {
                this.Direction = Core.Direction.Left;
            }
            this.sprite.Play("Attack" + this.Direction.ToString());
            this._leftHandParticles.enableEmission = false;
            this._rightHandParticles.enableEmission = false;
            // Three frames into the attack animation pass before the charge sound is removed and
            // the ball is released.
            yield return null;
            yield return null;
            yield return null;
            Destroy(this.chargingSound.gameObject);
            this.chargingSound = null;
            TheLichousMagicBall ball = Instantiate(this._magicBallPrefab) as TheLichousMagicBall;
            // The ball gets the current facing and a position with y negated and raised by 0.25.
            ball.Fire(this.Direction, new Vector2(this.transform.position.x ,-this.transform.position.y + 0.25f));
            while (!sprite.IsDone)
            {
                yield return null;
            }
            this.isFiringMagic = false;
            this.sprite.Play(this.Direction.ToString());

            // A 4 time-unit rest after each cast; Fireball can stop this coroutine during the
            // rest.
            float counter = 4;
            while(counter > 0) 
            {
                counter -= Constants.Elapsed;
                yield return null;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Burning phase. It starts with the hurt box off while the boss is invincible. Then it orbits
    /// and closes in on the player, speeding up as orbs go out. It ends when Freeze has used up all
    /// three sunCharges.
    /// </summary>
    private IEnumerator Chase()
    {
        this._leftHandParticles.enableEmission = false;
        this._rightHandParticles.enableEmission = false;
        this._hurtBox.Unregister();

        this.sunCharges = 3;
        this.sprite.Play("Fiery");
        this._glowRenderer.renderer.enabled = true;
        this._glowRenderer.animation.Play();
        this._orbs[0].Play();
        this._orbs[1].Play();
        this._orbs[2].Play();
        Services.AudioManager.PlayOneShot(this._startsBurningSounds, AudioManager.AudioLayer.World);
        this.burningLoopSound = Services.AudioManager.Play(this._burningLoopSounds, AudioManager.AudioLayer.World);
        this.burningLoopSound.transform.parent = this.transform;
        
        // The hurt box stays unregistered until invincibility from the hit that started this phase
        // wears off.
        while (this.Character.IsInvincible)
        {
            yield return null;
        }

        this._hurtBox.Register(); // We've finished charging so can take damage again.

        var chargingDir = true;
        float followIntensity = 0;
        float flickerCooldown = 0;
        float speed = this.movementSpeed;
        float knockBack = 0;
        while (true)
        {
            Vector2 playerPos = Services.Player.transform.position;
            Vector2 dirToPlayer = playerPos - (Vector2)this.transform.position;

            // If we reach the player damage them and wait for them to be
            // hurt before returning to the chase
            if (dirToPlayer.sqrMagnitude <= 0.5625)
            {
                Services.Player.Character.TakeDamage(2, dirToPlayer.normalized, DamageType.Fire);
                followIntensity = 0;
                speed = this.movementSpeed;
                knockBack = 0.0f;
                yield return Utility.Coroutines.WaitForTime(1.5f);
            }

            Vector2 normalized = dirToPlayer.normalized;
            // The cross product with the z axis gives a vector at right angles to the player
            // direction, scaled by _spinSpeed, which makes the boss circle the player.
            Vector3 crossed = Vector3.Cross(normalized, new Vector3(0, 0, chargingDir == true ? 1 : -1)) * this._spinSpeed;
            // followIntensity blends from pure circling toward a straight approach. Vector3.Lerp
            // clamps it, so after 20 time units of growth at 0.05 per unit it is a direct chase.
            Vector2 actualMovement = (Vector3.Lerp(crossed, normalized, followIntensity) * speed);
            // While knockBack is above zero, movement is blended toward backing away from the
            // player at 4 units per time unit. At knockBack 1 the boss only retreats.
            this.transform.position += Vector3.Lerp(actualMovement, normalized * -1 * Constants.Elapsed * 4, knockBack);

            followIntensity += Constants.Elapsed * 0.05f;
            // Speed grows faster as orbs go out. The factor is 4 minus sunCharges: 1 with three
            // orbs and 3 with one.
            speed += (this.movementSpeed * 0.1f * Constants.Elapsed) * (4 - this.sunCharges);

            if (knockBack > 0)
            {
                // knockBack falls by 2.5 per time unit, so a full knockback fades out in 0.4.
                knockBack -= Constants.Elapsed * 2.5f;
                if (knockBack < 0)
                {
                    knockBack = 0;
                }
            }

            // When the 0.75 cooldown set after an orb hit runs out, flickering stops and the hurt
            // box is registered again.
            if (flickerCooldown > 0)
            {
                flickerCooldown -= Constants.Elapsed;
                if (flickerCooldown < 0)
                {
                    this.Character.CancelFlickering();
                    this._hurtBox.Register();
                }
            }

            yield return null;

            // This check comes after the yield so a Freeze during the last frame is seen at once;
            // the third orb going out ends the loop without a hit reaction.
            if (this.sunCharges == 0)
            {
                break;
            }

            // Applies a single orb hit from Freeze: flicker, full knockback, hurt box off. It then
            // jumps intensity and speed to a harsher level, 0.1 and double speed with two orbs
            // left, or 0.3 and triple speed with one.
            if (this.orbDamage)
            {
                this.orbDamage = false;
                this.Character.StartFlickering(false, 2);
                flickerCooldown = 0.75f;
                knockBack = 1;
                this._hurtBox.Unregister();

                if (this.sunCharges == 2)
                {
                    followIntensity = 0.1f;
                    speed = this.movementSpeed * 2;
                }
                else if (this.sunCharges == 1)
                {
                    followIntensity = 0.3f;
                    speed = this.movementSpeed * 3;
                }
            }
        }

        // Clears any pending orb hit and restores the hurt box so the next phase starts from a
        // clean state.
        this.orbDamage = false;
        this._hurtBox.Register();
        this.sunCharges = 0;
        this._orbs[0].Stop();
        this._orbs[1].Stop();
        this._orbs[2].Stop();
        
        this.burningLoopSound.Stop();
        Destroy(this.burningLoopSound.gameObject);
        
        Services.AudioManager.PlayOneShot(this._extinguishedSound, AudioManager.AudioLayer.World);

        this._glowRenderer.renderer.enabled = false;
        this.sprite.Play((this.Direction = Core.Direction.Right).ToString());

        yield return Utility.Coroutines.WaitForTime(1);
        // The handle is cleared before Move and Fireball restart, so a later hit can start a new
        // Chase.
        this.chaseCoroutine.Stop();
        this.chaseCoroutine = null;
        this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move());
        this.fireballsCoroutine = Services.CoroutineManager.StartCoroutine(this.Fireball());
    }

    /// <summary>
    /// Every 2 to 4 time units it picks a random axis inside the unit sphere and spins the orb
    /// parent about it. Shorter picked vectors spin more slowly, up to 90 degrees per time unit.
    /// </summary>
    private IEnumerator OrbControl()
    {
        float counter = 0;
        Vector3 rotation = Vector3.zero;
        float time = 0;
        while (true)
        {
            time = Random.Range(2.0f, 4.0f);
            counter = 0;
            rotation = Random.insideUnitSphere;
            while (counter < time)
            {
                counter += Constants.Elapsed;
                this._orbParent.Rotate(rotation * Constants.Elapsed * 90);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Only takes effect during Chase while orbs remain and no earlier orb hit is still waiting for
    /// Chase to handle it. The pre-decrement means three charges put out orbs 2, 1 and 0 in that
    /// order.
    /// </summary>
    public override void Freeze()
    {
        if (!orbDamage && sunCharges > 0)
        {
            Transform vapor = Services.ParticleSystemManager.CreateParticleSystem("Vapor");
            vapor.position = _orbs[--sunCharges].transform.position;
            // The vapor effect is removed after 1.5 s.
            Destroy(vapor.gameObject, 1.5f);

            orbDamage = true;
            _orbs[sunCharges].Stop();

            Services.AudioManager.PlayOneShot(_getsHitByIceWhenBurningSounds, AudioManager.AudioLayer.World);
        }
    }

    /// <summary>
    /// Moves the sprite up and down by ±0.125 around its starting local y. The phase advances 2 per
    /// time unit and wraps at 2π, so one cycle takes π time units.
    /// </summary>
    private IEnumerator Bobbing()
    {
        float counter = 0;
        float startY = this.sprite.Transform.localPosition.y;
        while (true)
        {
            counter += Constants.Elapsed * 2;
            if (counter > 2 * Mathf.PI)
            {
                counter -= 2 * Mathf.PI;
            }
            Vector3 newLocalPosition = this.sprite.Transform.localPosition;
            newLocalPosition.y = startY + (Mathf.Sin(counter) * 0.125f);
            this.sprite.Transform.localPosition = newLocalPosition;
            // The orb parent is given the same local position as the sprite, so the orbs bob with
            // the body.
            this._orbParent.transform.localPosition = newLocalPosition;
            yield return null;
        }
    }

    /// <summary>
    /// After 8 time units it pauses Move, plays the Ultra animation and fires eight fireballs in a
    /// ring. It then waits for the animation and 1.5 more, restarts Move and starts the 8-unit
    /// countdown again.
    /// </summary>
    private IEnumerator Fireball()
    {
        float time = 8;
        float counter = time;
        while (true)
        {
            counter -= Constants.Elapsed;
            if (counter < 0)
            {
                if (this.isFiringMagic)
                {
                    // Try again later to avoid the edge case of boss firing at the player a second time
                    counter = 2.0f;
                    // With counter reset to 2, the next pass subtracts one step and reaches the
                    // yield below, so this continue does not spin within the same frame.
                    continue;
                }
                this.moveCoroutine.Stop();
                this._rightHandParticles.enableEmission = false;
                this._leftHandParticles.enableEmission = false;
                yield return null;

                this.sprite.Play("Ultra");
                // The children are laid out for Right directly, without changing the stored
                // Direction, so the Ultra pose lines up.
                this.OffsetChildren(Core.Direction.Right);
                yield return Utility.Coroutines.WaitForTime(0.15f);
                Services.AudioManager.PlayOneShot(this._shootingFireballsSound, AudioManager.AudioLayer.World);
                Vector2 pos = new Vector2(this.transform.position.x, -this.transform.position.y + 0.25f);
                for (int i = 0; i < 8; ++i)
                {
                    // The angles 0, π/4, π/2 … 7π/4 give unit directions 45 degrees apart: i = 2
                    // gives (0, 1).
                    float angle = 2 * Mathf.PI * i / 8; // 8 balls at 45 degree intervals
                    Vector2 direction = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
                    var ball = Instantiate(this._fireBallPrefab) as TheLichousFireBall;
                    ball.Fire(direction, pos);
                }
                while (!sprite.IsDone)
                {
                    yield return null;
                }
                this.Direction = Core.Direction.Right;
                this.sprite.Play(this.Direction.ToString());

                yield return Utility.Coroutines.WaitForTime(1.5f);
                this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move());
                counter = time;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Starts with counter at 0, so the first ring fires on the first frame, then another every 5
    /// time units until stopped. It runs alongside Move, Chase and Fireball.
    /// </summary>
    private IEnumerator EnragedFireballs()
    {
        float time = 5;
        float counter = 0;
        while (true)
        {
            counter -= Constants.Elapsed;
            if (counter < 0)
            {
                Services.AudioManager.PlayOneShot(this._shootingFireballsSound, AudioManager.AudioLayer.World);
                Vector2 pos = new Vector2(this.transform.position.x, -this.transform.position.y + 0.25f);
                for (int i = 0; i < 8; ++i)
                {
                    float angle = 2 * Mathf.PI * i / 8; // 8 balls at 45 degree intervals
                    Vector2 direction = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
                    var ball = Instantiate(this._fireBallPrefab) as TheLichousFireBall;
                    ball.Fire(direction, pos);
                }
                
                counter = time;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Plays a spark and picks the deflect sound by the player's current weapon, stick or sword.
    /// </summary>
    public void Block()
    {
        if (this.blockTransform == null)
        {
            this.blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", this.transform);
            Services.AudioManager.PlayOneShot(Services.Player.CurrentWeapon == Services.Player.Stick ? _stickDeflectSounds : _swordDeflectSounds, this.transform.position, AudioManager.AudioLayer.World);
        }
    }

    /// <summary>
    /// Sets the sprite's x offset and the hand-particle positions for each facing. Right and Up
    /// share one layout. Down and Left put both hands at the same point, with z +10 and -10 so one
    /// sits behind the body and one in front. Any other direction leaves positions as they are.
    /// </summary>
    private void OffsetChildren(Core.Direction direction)
    {
        switch (direction)
        {
            case Core.Direction.Right:
                this.sprite.Transform.localPosition = new Vector3(0, this.sprite.Transform.localPosition.y, this.sprite.Transform.localPosition.z);
                this._leftHandParticles.transform.localPosition = new Vector3(-0.7673492f, -0.1589654f, -10);
                this._rightHandParticles.transform.localPosition = new Vector3(0.7789078f, -0.1589654f, -10);
                break;
            case Core.Direction.Up:
                this.sprite.Transform.localPosition = new Vector3(0, this.sprite.Transform.localPosition.y, this.sprite.Transform.localPosition.z);
                this._leftHandParticles.transform.localPosition = new Vector3(-0.7673492f, -0.1589654f, -10);
                this._rightHandParticles.transform.localPosition = new Vector3(0.7789078f, -0.1589654f, -10);
                break;
            case Core.Direction.Down:
                this.sprite.Transform.localPosition = new Vector3(-0.00491333f, this.sprite.Transform.localPosition.y, this.sprite.Transform.localPosition.z);
                this._leftHandParticles.transform.localPosition = new Vector3(0.166893f, -0.2389702f, 10);
                this._rightHandParticles.transform.localPosition = new Vector3(0.166893f, -0.2389702f, -10);
                break;
            case Core.Direction.Left:
                this.sprite.Transform.localPosition = new Vector3(-0.101532f, this.sprite.Transform.localPosition.y, this.sprite.Transform.localPosition.z);
                this._leftHandParticles.transform.localPosition = new Vector3(-0.0286331f, -0.2317306f, 10);
                this._rightHandParticles.transform.localPosition = new Vector3(-0.0286331f, -0.2317306f, -10);
                break;
        }
    }

    /// <summary>
    /// Death sequence. It clears the boss and the music at once, then stops at the first death
    /// frame if the player is also dying. Otherwise it starts the death camera and waits until
    /// OnDeathCameraArrived sets the running flag.
    /// </summary>
    protected override IEnumerator NormalDieEffect()
    {
        Enemy.CurrentBoss = null;
        Services.AudioManager.MusicPlayer.BossDied("ICEBOSS");

        this.sprite.PlaySingleFrame("Death", 0);
        this.Character.ShadowSprite.Visible = false;
        this.deathAnimationRunning = false;
        if (Services.Player.IsDying)
        {
            Debug.Log("Player is dying. Aborting boss death");
            yield break;
        }
        Services.Player.BossDied = true;
        Services.WorldCamera.BossDeathCutscene(this);
        Services.AudioManager.PlayOneShot(this._chargeIntoBlowSound, AudioManager.AudioLayer.World);
        while (!this.deathAnimationRunning)
        {
            yield return null;
        }
        this.sprite.Play("Death");
        bool hasPlayedParticles = false;
        Services.AudioManager.PlayOneShot(this._diesSound, AudioManager.AudioLayer.World);
        while(!this.sprite.IsDone)
        {
            // The confetti is created once, when the death animation reaches frame 4, and removed
            // after 10 s.
            if (!hasPlayedParticles && this.sprite.GetAnimation("Death").CurrentFrame == 4)
            {
                var emitter = Services.ParticleSystemManager.CreateParticleSystem("BossConfetti", this.transform);
                emitter.position += new Vector3(0, 0.1f, -10);
                Destroy(emitter.gameObject, 10);
                hasPlayedParticles = true;
            }
            yield return null;
        }
        yield return base.NormalDieEffect();
        while (!this.sprite.IsDone)
        {
            yield return null;
        }
        // Clearing the flag after the animations ends DeathAnimationIsRunning, and the sprite is
        // moved to the dead-enemy depth.
        this.deathAnimationRunning = false;
        sprite.GameObject.transform.SetDepth(Constants.DepthOrder.DeadEnemies);
    }

    #region IBoss Members
    public Vector2 CameraPosition { get { return this.Position2D.Position; } }
    public bool IntroCutsceneDone { get; private set; }
    public bool DeathAnimationIsRunning { get { return this.deathAnimationRunning; } }
    public void OnDeathCameraMovementDone()
    {}
    /// <summary>
    /// Called when the death camera arrives; it releases the wait in NormalDieEffect.
    /// </summary>
    public void OnDeathCameraArrived()
    {
        this.deathAnimationRunning = true;
    }

    public override void ExitTransitionBegin()
    {
        // Undoes the room-restart suppression set in OnSpawn and cancels any boss camera cutscene.
        // The boss music is ended here only if the boss is still alive, since NormalDieEffect
        // already ends it on death.
        Services.Player.IgnoreRestartRoom = false;
        Services.WorldCamera.CancelAllBossCutscenes();
        if (this.IsAlive)
        {
            Services.AudioManager.MusicPlayer.BossDied("ICEBOSS");
        }
    }
    #endregion
}
