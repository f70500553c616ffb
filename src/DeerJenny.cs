/*
 * Runs a floating boss enemy from its intro cutscene to its death. Spawn plays a timed sequence of
 * flashes and a fade-in, then OnSpawn starts two endless coroutines: Behavior cycles through the
 * attacks and Bobbing moves the sprite and staff particle up and down. Behavior first summons an
 * orb and fires a charged magic ball in a random facing, then shows two beams that start
 * perpendicular to the player and sweep toward them. The Direction setter shares state with
 * Bobbing through staffParticlePosition. OnDespawn and Stop halt both coroutines, remove the orb
 * and hide the beams, and NormalDieEffect waits for the camera to call OnDeathCameraArrived.
 */
using System;
using Coroutines;
using System.Collections;
using UnityEngine;
using Core;
using Collision = Core.Collision;
using Core.Utility;
using World;

public class DeerJenny : Enemy, IBlockableEnemy, IBoss
{
	[SerializeField]
	MagicOrb _magicOrbPrefab = null;
	[SerializeField]
	DeerJennyMagicBall _magicBulletPrefab = null;
	[SerializeField]
	UnityEngine.ParticleSystem _staffParticle = null;
    /// <summary>
    /// Block plays these deflect sounds when the player holds the stick, and the sword sounds
    /// otherwise.
    /// </summary>
    [SerializeField]
    AudioSource[] _stickDeflectSounds = null;
    [SerializeField]
    AudioSource[] _swordDeflectSounds = null;
    [SerializeField]
    Beam _beamPrefab = null;
	[SerializeField]
	Vector2[] _magicOffset = null;
    [SerializeField]
    UnityEngine.ParticleSystem _ballParticle = null;
    [SerializeField]
    AudioSource _introFlashSound = null;
    [SerializeField]
    AudioSource _fadingInSound = null;
    [SerializeField]
    AudioSource _beamSpawnSound = null;
    [SerializeField]
    AudioSource _beamSound = null;
    [SerializeField]
    AudioSource _beamDissapearSound = null;
    [SerializeField]
    AudioSource[] _summonOrbSound = null;
    [SerializeField]
    AudioSource[] _bulletChargeSound = null;
    [SerializeField]
    AudioSource[] _shootBulletSound = null;
    [SerializeField]
    AudioSource _spawnStaticFireSound = null;
    [SerializeField]
    AudioSource _diesSound = null;

    SpriteAnimation sprite;
    Transform blockTransform;
    UnityEngine.ParticleSystem blockParticles;
    /// <summary>
    /// Coroutine handles are null while not running. OnDespawn and Stop stop them and clear them.
    /// </summary>
    ICoroutineID behaviorCoroutine;
	ICoroutineID bobbingCoroutine;
    /// <summary>
    /// The looping beam sound returned by AudioManager.Play. Behavior destroys its game object
    /// after the sweep, while OnDespawn and Stop only stop it.
    /// </summary>
    AudioSource beamSound;
    MagicOrb currentMagicOrb;
    /// <summary>
    /// CreateVisuals always fills this with two beams, so the rest of the class indexes 0 and 1
    /// directly.
    /// </summary>
    Beam[] beam;
    /// <summary>
    /// The staff particle's anchor for the current facing, set by OffsetChildren. Bobbing adds the
    /// bob offset to its y each frame.
    /// </summary>
    Vector3 staffParticlePosition = Vector3.zero;
    Direction _direction;
    /// <summary>
    /// Going through this setter moves the sprite and the staff anchor with the facing. Writing
    /// _direction directly would skip that.
    /// </summary>
    Direction Direction
    {
        get { return _direction; }
        set
        {
            _direction = value;
            OffsetChildren(_direction);
        }
    }

    /// <summary>
    /// The phase advances 2 radians per unit of Constants.Elapsed, so one full bob takes 2π/2 ≈
    /// 3.14 units and spans ±0.125.
    /// </summary>
    const float BOBBING_SPEED = 2f;
    const float BOBBING_MAGNITUDE = 0.125f;
    const float LOAD_TIME = 3.8f;
    const float FIRE_DELAY = 0.2f;
    const float FIRE_POST_DELAY = 0.2f;
    const float BEAM_SPAWN_COOLDOWN = 0.5f;
    const float AFTER_BEAM_COOLDOWN = 0.1f;
    /// <summary>
    /// How long the orb stays after the attack animation ends, before it is destroyed.
    /// </summary>
    const float MAGIC_ORB_PUT_DOWN_COOLDOWN = 6.0f;
    const float NEXT_ATTACK_COOLDOWN = 2f;
    const float BEAM_TIME_SPINNING = 3.0f;

    /// <summary>
    /// Set true only by OnDeathCameraArrived, which releases the wait in NormalDieEffect.
    /// </summary>
    bool deathAnimationRunning = false;

    public override ObjectType Type { get { return ObjectType.DEER_JENNY; } }

    public bool CanBlock
    {
        get
        {
            return true;
        }
    }

	/// <summary>
	/// Creates the sprite and two child beams pointing right with a maximum length of 10, then
	/// registers this boss as the current one. Tick and Behavior need these beams.
	/// </summary>
	public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		sprite = Services.AnimationManager.CreateAnimation("DeerJenny", transform);

		Set(Constants.DeerJenny, sprite.GameObject);

		beam = new Beam[2];
		for(int i = 0; i < 2; i++)
		{
			beam[i] = Instantiate(_beamPrefab) as Beam;
			beam[i].transform.parent = transform;
			beam[i].transform.localPosition = Vector3.zero;
			beam[i].SetDirection(new Vector2(1.0f, 0.0f));
			beam[i].SetMaxLength(10.0f);
			// The beams collide with the player, enemies, solids and breakables.
			beam[i].CollisionTags = Collision.CollisionTags.Player | Collision.CollisionTags.Enemy | Collision.CollisionTags.Solid | Collision.CollisionTags.Breakable;
        }

        // NormalDieEffect clears this again.
        Enemy.CurrentBoss = this;
	}

	public override void Initialize()
	{
		base.Initialize();

		sprite.Play("Right");

		_staffParticle.transform.parent = gameObject.transform;
		// Emission stays off until Behavior starts charging.
		_staffParticle.enableEmission = false;

		// The boss starts invisible, and Spawn fades it in.
		sprite.Alpha = 0.0f;
	}

	/// <summary>
	/// The timeline, leaving out frame rounding: the flashes come at 3.0, 3.2, 4.8 and 5.0 s, the
	/// fade ends at 9.0 s, the cutscene trigger fires at 9.75 s, boss music starts at 10.5 s,
	/// IntroCutsceneDone turns true at 11.0 s, and the attacks start at 12.5 s.
	/// </summary>
	protected override IEnumerator Spawn()
    {
        Services.AudioManager.MusicPlayer.StopAllMusic();
        IntroCutsceneDone = false;

        Services.WorldCamera.BossIntroCutscene(this);
        yield return Core.Utility.Coroutines.WaitForTime(3.0f);
        Services.AudioManager.PlayOneShot(_introFlashSound, AudioManager.AudioLayer.World);
        Services.PostProcessCamera.Overlay.Flash(2.0f, 0.1f);
        yield return Core.Utility.Coroutines.WaitForTime(0.2f);
        Services.PostProcessCamera.Overlay.Flash(2.0f, 0.2f);
        yield return Core.Utility.Coroutines.WaitForTime(1.6f);
        Services.PostProcessCamera.Overlay.Flash(2.0f, 0.1f);
        yield return Core.Utility.Coroutines.WaitForTime(0.2f);
        Services.PostProcessCamera.Overlay.Flash(2.0f, 0.3f);

        Services.AudioManager.PlayOneShot(_fadingInSound, AudioManager.AudioLayer.World);

        // Facing down through the setter so the offsets are applied before the sprite becomes
        // visible.
        Direction = Direction.Down;
        sprite.Play(Direction.ToString());
        float counter = 0.0f;
        Character.ShadowSprite.Visible = true;
        // The shadow fades in proportion to the sprite. At counter 2.0 the sprite alpha is 0.5 and
        // the shadow is at half its starting alpha.
        float startingShadowAlpha = Character.ShadowSprite.Alpha;
        Character.ShadowSprite.Alpha = 0.0f;
        while (counter < 4.0f)
        {
            counter += Constants.Elapsed;
            sprite.Alpha = counter / 4.0f;
            Character.ShadowSprite.Alpha = sprite.Alpha * startingShadowAlpha;
            yield return null;
        }
        // The loop can end with counter slightly past 4, so both alphas are pinned to their exact
        // final values.
        Character.ShadowSprite.Alpha = startingShadowAlpha;
        sprite.Alpha = 1.0f;
        yield return Core.Utility.Coroutines.WaitForTime(0.75f);
        Services.CutsceneManager.Trigger(ExitTrigger.Type.BOSS, Character.Collider.Center, string.Empty, 0.0f, true, true);
        yield return Core.Utility.Coroutines.WaitForTime(0.75f);
        Services.AudioManager.MusicPlayer.BossSpawn("PORTALBOSS");
        yield return Core.Utility.Coroutines.WaitForTime(0.5f);

        IntroCutsceneDone = true;

        yield return Core.Utility.Coroutines.WaitForTime(1.5f);

        OnSpawn();

        // Clears the handle once the sequence has finished on its own.
        spawnCoroutine = null;
    }

    public override void Cleanup()
    {
		base.Cleanup();

		sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();

        behaviorCoroutine = Services.CoroutineManager.StartCoroutine(Behavior());
		bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());

		// This stays true for the whole fight. ExitTransitionBegin resets it.
		Services.Player.IgnoreRestartRoom = true;
	}

    protected override void OnDespawn()
    {
        base.OnDespawn();

        if (bobbingCoroutine != null)
        {
            bobbingCoroutine.Stop();
            bobbingCoroutine = null;
        }
        if (behaviorCoroutine != null)
        {
            behaviorCoroutine.Stop();
            behaviorCoroutine = null;
        }

		// Unlike Stop, this also halts the staff particle.
		_staffParticle.Stop();

		if (currentMagicOrb != null)
		{
			currentMagicOrb.Destroy();
			currentMagicOrb = null;
		}

		// Hiding both beams means an attack interrupted mid-sweep leaves no beam visible.
		if (beam.Length > 0)
		{
			beam[0].Hide();
			beam[1].Hide();
		}

		if (beamSound != null)
		{
			beamSound.Stop();
		}
	}

    public override void Stop()
    {
        base.Stop();

        if (bobbingCoroutine != null)
        {
            bobbingCoroutine.Stop();
            bobbingCoroutine = null;
        }
        if (behaviorCoroutine != null)
        {
            behaviorCoroutine.Stop();
            behaviorCoroutine = null;
        }

		if (currentMagicOrb != null)
		{
			currentMagicOrb.Destroy();
			currentMagicOrb = null;
		}

		if (beam.Length > 0)
		{
			beam[0].Hide();
			beam[1].Hide();
		}

		if (beamSound != null)
		{
			beamSound.Stop();
		}
    }

    /// <summary>
    /// One cycle runs: wait 2 s, summon the orb, charge for 3.8 s, fire the ball, keep the orb 6 s,
    /// wait 2 s, run the beams (0.5 s shown, 3 s sweep), hide them and face down, then repeat.
    /// </summary>
    IEnumerator Behavior()
    {
        for (; ; )
        {
            yield return Core.Utility.Coroutines.WaitForTime(NEXT_ATTACK_COOLDOWN);

            Services.AudioManager.PlayOneShot(_summonOrbSound, AudioManager.AudioLayer.World);
            Services.AudioManager.PlayOneShot(_spawnStaticFireSound, AudioManager.AudioLayer.World);
            Vector3 orbPosition = transform.position + ((Vector3)_magicOffset[UnityEngine.Random.Range(0, 7)]);
            UnityEngine.ParticleSystem loadParticle = Services.ParticleSystemManager.CreateParticleSystem("LoadMagicOrb").GetComponent<UnityEngine.ParticleSystem>();
            loadParticle.transform.position = orbPosition;
            loadParticle.Play(true);
            sprite.Play("Ultra");
            while (!sprite.IsDone)
            {
                yield return null;
            }
            loadParticle.Stop();
            // Destruction is delayed by the particle system's current playback time instead of
            // happening at once.
            Destroy(loadParticle.gameObject, loadParticle.time);
            currentMagicOrb = Instantiate(_magicOrbPrefab, orbPosition, transform.rotation) as MagicOrb;

            _ballParticle.transform.localScale = Vector3.zero;
            // Starts the staff particle and its children, then stops emission on the parent only,
            // so its children keep playing.
            _staffParticle.Play(true);
            _staffParticle.Stop(false);
            // The modulo gives 0 to 3, which is cast to the Direction enum. The setter then
            // repositions the children for that facing.
            Direction = (Direction)(UnityEngine.Random.Range(0, int.MaxValue) % 4);
            sprite.Play(Direction.ToString());
            yield return null;
            Services.AudioManager.PlayOneShot(_bulletChargeSound, AudioManager.AudioLayer.World);
            float time = LOAD_TIME;
            float counter = 0.0f;
            // The counter is clamped so percent ends at exactly 1 and startSize at 1.8. Halfway,
            // at 1.9, percent is 0.5.
            while (counter < time)
            {
                counter += Constants.Elapsed;
                if (counter > time)
                    counter = time;

                float percent = counter / time;
                _ballParticle.startSize = Misc.SmoothStep(0f, 1.8f, percent);
                yield return null;
            }
            _staffParticle.Stop(true);
            _ballParticle.Play(true);
            yield return Core.Utility.Coroutines.WaitForTime(FIRE_DELAY);
            // The animation name is built from the facing, for example "Attack" + Left.
            sprite.Play("Attack" + Direction);
            yield return Core.Utility.Coroutines.WaitForTime(FIRE_POST_DELAY);
            Services.AudioManager.PlayOneShot(_shootBulletSound, AudioManager.AudioLayer.World);
            _ballParticle.Stop(true);
            Vector2 startPosition = Character.Collider.Center;
            DeerJennyMagicBall magicBullet = Instantiate(_magicBulletPrefab, startPosition, transform.rotation) as DeerJennyMagicBall;
            // The ball is fired along the facing from a point 0.35 above the collider centre.
            magicBullet.Fire(Direction, new Vector2(startPosition.x, startPosition.y + 0.35f));

            while (!sprite.IsDone)
            {
                yield return null;
            }
            sprite.Play(Direction.ToString());
            yield return Core.Utility.Coroutines.WaitForTime(MAGIC_ORB_PUT_DOWN_COOLDOWN);
            if (currentMagicOrb != null)
            {
                currentMagicOrb.Destroy();
                currentMagicOrb = null;
            }
            yield return Core.Utility.Coroutines.WaitForTime(NEXT_ATTACK_COOLDOWN);

            //// Beam shit
            Services.AudioManager.PlayOneShot(_beamSpawnSound, AudioManager.AudioLayer.World);
            // Holds BeamStart for four frames before switching to the looping Beam animation.
            sprite.Play("BeamStart");
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            sprite.Play("Beam");

            // The player offset is taken once, so the beams close on where the player stood when
            // the attack began.
            Vector3 offset = Services.Player.transform.position - transform.position;
            Vector2 orthogonalVector1 = offset.normalized;
            // Crossing (x, y, 0) with +z gives (y, -x), and with -z gives (-y, x). For a player
            // directly right, (1, 0), beam 0 points (0, -1) and beam 1 points (0, 1).
            Vector2 orthogonalVector0 = Vector3.Cross(
                orthogonalVector1, new Vector3(0, 0, 1)
            );
            Vector2 orthogonalVector2 = Vector3.Cross(
                orthogonalVector1, new Vector3(0, 0, -1)
            );

            beam[0].SetDirection(orthogonalVector0);
            beam[1].SetDirection(orthogonalVector2);

            beam[0].Show();
            beam[1].Show();

            beamSound = Services.AudioManager.Play(_beamSound);
            beamSound.loop = true;
            // The beams stay perpendicular for 0.5 s before sweeping.
            yield return Core.Utility.Coroutines.WaitForTime(BEAM_SPAWN_COOLDOWN);

            // Beam spins
            counter = 0f;
            time = BEAM_TIME_SPINNING;
            // Each beam is lerped from its perpendicular toward the player direction. At t = 0.5
            // with (0, -1) and (1, 0), the result is (0.5, -0.5), which normalizes to a 45°
            // diagonal.
            while (counter < time)
            {
                counter += Constants.Elapsed;
                float t = counter / time;
                beam[0].SetDirection(Vector2.Lerp(orthogonalVector0, orthogonalVector1, t).normalized);
                beam[1].SetDirection(Vector2.Lerp(orthogonalVector2, orthogonalVector1, t).normalized);
                yield return null;
            }
            // Both beams are pinned onto the player line after the loop, whatever the last frame's
            // t was.
            beam[0].SetDirection(orthogonalVector1);
            beam[1].SetDirection(orthogonalVector1);
            beamSound.Stop();
            // Stopping alone would leave the audio object behind, so it is destroyed here after
            // each sweep.
            GameObject.Destroy(beamSound.gameObject);
            Services.AudioManager.PlayOneShot(_beamDissapearSound, AudioManager.AudioLayer.World);

            yield return Core.Utility.Coroutines.WaitForTime(AFTER_BEAM_COOLDOWN);

            // Replays BeamStart for four frames, then hides the beams.
            sprite.Play("BeamStart");
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            beam[0].Hide();
            beam[1].Hide();

            Direction = Direction.Down;
            sprite.Play(Direction.ToString());

            yield return null;
        }
    }

    /// <summary>
    /// Beams are ticked every frame, whether shown or hidden, so CreateVisuals must already have
    /// run.
    /// </summary>
    public override void Tick()
    {
        base.Tick();

        beam[0].Tick();
        beam[1].Tick();
    }

    /// <summary>
    /// startY is captured once, so the bob always centres on the height the sprite had when the
    /// coroutine started.
    /// </summary>
    IEnumerator Bobbing()
    {
        float counter = 0.0f;
        float startY = sprite.Transform.localPosition.y;
        for (; ; )
        {
            counter += BOBBING_SPEED * Constants.Elapsed;
            // Wrapping keeps the phase within one period, so float precision does not drift during
            // a long fight.
            if (counter > 2.0f * Mathf.PI)
            {
                counter -= 2.0f * Mathf.PI;
            }

            Vector3 position = sprite.Transform.localPosition;
            float sin = Mathf.Sin(counter) * BOBBING_MAGNITUDE;
            position.y = startY + sin;
            sprite.Transform.localPosition = position;

            // The staff particle follows the same offset from the anchor that OffsetChildren
            // chose.
            _staffParticle.transform.localPosition = new Vector3(
                staffParticlePosition.x, staffParticlePosition.y + sin, staffParticlePosition.z
            );

            yield return null;
        }
    }

    /// <summary>
    /// A new spark and sound are created only when none exists yet or the previous spark has
    /// stopped playing. Blocks during a spark are silent.
    /// </summary>
    public void Block()
	{
        if (blockTransform == null || (blockParticles != null && !blockParticles.isPlaying))
        {
            blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
            blockParticles = blockTransform.GetComponentInChildren<UnityEngine.ParticleSystem>();

            Services.AudioManager.PlayOneShot(
                Services.Player.CurrentWeapon == Services.Player.Stick ? _stickDeflectSounds : _swordDeflectSounds,
                transform.position
            );
        }
	}

    /// <summary>
    /// The sprite x is 0.6 when facing down and 0.5 otherwise, and its y is kept so the bob is not
    /// reset. Direction values outside these four cases change nothing.
    /// </summary>
    void OffsetChildren(Direction direction)
    {
        switch (direction)
        {
            case Core.Direction.Down:
                sprite.Transform.localPosition = new Vector2(0.6f, sprite.Transform.localPosition.y);
                staffParticlePosition = new Vector3(1.24f, 1.12f, -0.1f);
                break;
            case Core.Direction.Right:
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                staffParticlePosition = new Vector3(0.82f, 0.98f, -0.1f);
                break;
            case Core.Direction.Left:
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                staffParticlePosition = new Vector3(0.078f, 0.98f, -0.1f);
                break;
            case Core.Direction.Up:
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                staffParticlePosition = new Vector3(-0.12f, 1.15f, -0.1f);
                break;
        }
    }

    /// <summary>
    /// Freezes the first death frame and hides the shadow. It stops here if the player is dying.
    /// Otherwise it starts the camera cutscene and waits for OnDeathCameraArrived, then plays the
    /// death animation with confetti, runs the base effect and hides the sprite.
    /// </summary>
    protected override IEnumerator NormalDieEffect()
    {
        Enemy.CurrentBoss = null;
        Services.AudioManager.MusicPlayer.BossDied("PORTALBOSS");

        sprite.PlaySingleFrame("Death", 0);
		Character.ShadowSprite.Visible = false;

		// Cleared so the wait below depends on this cutscene's camera arrival.
		deathAnimationRunning = false;

		if(Services.Player.IsDying)
        {
            Debug.Log("Player is dying. Aborting boss death");
            yield break;
        }

        Services.Player.BossDied = true;
        Services.WorldCamera.BossDeathCutscene(this);

        while(!deathAnimationRunning)
        {
            yield return null;
        }

        sprite.Play("Death");

        // Frame 9 can last several ticks, so this flag makes the confetti spawn only once. Each
        // confetti emitter is destroyed after 10 s.
        bool hasPlayedParticles = false;
        Services.AudioManager.PlayOneShot(_diesSound, AudioManager.AudioLayer.World, 0.325f);

        while (!sprite.IsDone)
        {
            if (!hasPlayedParticles && sprite.GetAnimation("Death").CurrentFrame == 9)
            {
                Transform emitter = Services.ParticleSystemManager.CreateParticleSystem("BossConfetti", transform);
                emitter.position += new Vector3(0.5f, -0.4f);
                Destroy(emitter.gameObject, 10f);
                hasPlayedParticles = true;
            }

            yield return null;
        }

		yield return base.NormalDieEffect();
		deathAnimationRunning = false;
		sprite.Alpha = 0.0f;
	}

    /// <summary>
    /// The camera targets a point offset by (0.25, 0.25) from the boss position.
    /// </summary>
    public Vector2 CameraPosition
    {
        get { return Position2D.Position + new Vector2(0.25f, 0.25f); }
    }

    public bool IntroCutsceneDone { get; private set; }

    public bool DeathAnimationIsRunning
    {
        get { return deathAnimationRunning; }
    }

    public void OnDeathCameraMovementDone()
	{
	}

    /// <summary>
    /// The death camera calls this to release NormalDieEffect into the death animation.
    /// </summary>
    public void OnDeathCameraArrived()
    {
        deathAnimationRunning = true;
    }

    /// <summary>
    /// Restores room restarting and cancels boss cutscenes. If the boss is still alive, it sends
    /// the same BossDied music call that death sends.
    /// </summary>
    public override void ExitTransitionBegin()
    {
        Services.Player.IgnoreRestartRoom = false;

        Services.WorldCamera.CancelAllBossCutscenes();
        if(IsAlive)
        {
            Services.AudioManager.MusicPlayer.BossDied("PORTALBOSS");
        }
    }
}
