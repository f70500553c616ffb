/*
 * Runs a three-phase boss fight timed to the boss music: an intro cutscene, then a Behavior
 * coroutine that starts each phase coroutine in turn as the one before it ends. The phases move
 * the boss with Jump, to random spots or spots that track the player. They throw dumbbell
 * projectiles with ThrowBell and drop Fishbun enemies through SpawnEnemy and DropEnemy, pacing
 * their waits with BeatTime and WaitForMusic. Launch pauses the fight, runs LaunchRoutine and
 * raises forcePhaseRestart, which Behavior answers by running PhaseRestart before it starts the
 * current phase again. Spawned bells and enemies are kept in lists so OnDespawn can remove them,
 * and a static flag carries a player death over to the next spawn so the intro is shortened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fishbunjin : Enemy, IBlockableEnemy, IBoss
{
	// Initialization
	[SerializeField]
	private AudioSource _introFlashSound;

	// Normal
	[SerializeField]
	private FishbunjinDumbbell _dumbbell;

	// Homing
	[SerializeField]
	private FishbunjinDumbbell _homingDumbbell;

	// Enemies
	[SerializeField]
	private Fishbun _fishbunPrefab;

	// General
	[SerializeField]
	private float _jumpHeight = 5;
	/// <summary>
	/// Seconds for a normal jump; Jump advances its 0..1 timer by elapsed time divided by this
	/// value.
	/// </summary>
	[SerializeField]
	private float _jumpTime = 1;
	[SerializeField]
	private AnimationCurve _jumpHeightCurve;
	[SerializeField]
	private float _landShake = 1;
	[SerializeField]
	private float _landShakeNegation = 2.5f;
	[SerializeField]
	private Bounds _projectileBounds;
	[SerializeField]
	private Bounds _fishbunBounds;
	[SerializeField]
	private AudioSource[] _jumpSounds;
	[SerializeField]
	private AudioSource[] _landSounds;

	// Phase 1
	[SerializeField]
	private Bounds _phase1Rect;
	/// <summary>
	/// PhaseOne keeps looping while health is above this value, and PhaseTwo then runs down to
	/// _phase2Hp.
	/// </summary>
	[SerializeField]
	private int _phase1Hp = 10;

	// Phase 2
	[SerializeField]
	private Bounds _phase2Rect;
	[SerializeField]
	private int _phase2Hp = 5;
	/// <summary>
	/// fishbunJumpCounter is never reset between phases, so jumps counted in phase 2 carry into
	/// phase 3.
	/// </summary>
	[SerializeField]
	private int _phase2JumpsPerFishbun = 4;

	// Phase 3
	[SerializeField]
	private int _phase3JumpsPerFishbun = 3;
	/// <summary>
	/// LaunchRoutine compares restartCounter with this value; once that many restarts have
	/// happened, launches use the short jump and resolve the teleport target.
	/// </summary>
	[SerializeField]
	private int _launchTimes = 3;
	/// <summary>
	/// PhaseRestart drops this many Fishbuns minus the restarts already done: with 3, the first
	/// restart drops 3, then 2, then 1, then none.
	/// </summary>
	[SerializeField]
	private int _maxLaunchBuns = 3;

	// Quote
	[SerializeField]
	private AudioSource[] _inflateSound;
	[SerializeField]
	private AudioSource[] _explodeSound;
	[SerializeField]
	private AudioSource[] _throwSound;
	[SerializeField]
	private AudioSource[] _fishbunSound;

	private SpriteAnimation sprite;
	private Coroutines.ICoroutineID behaviorCoroutine;

	/// <summary>
	/// Static, so it outlives this instance: ExitTransitionBegin sets it when the player is dying,
	/// and the next CreateVisuals copies it into useQuickIntro and clears it.
	/// </summary>
	private static bool playerDied = false;
	/// <summary>
	/// Chooses the short intro branch in Initialize and Spawn; Spawn sets it to true once its intro
	/// has finished.
	/// </summary>
	private bool useQuickIntro;

	private int fishbunJumpCounter;

	private Enemy introFishbun;
	private Tracks.Base musicTrack;
	/// <summary>
	/// Every thrown bell, kept so OnDespawn can kill any that remain.
	/// </summary>
	private readonly List<FishbunjinDumbbell> allDumbbells = new List<FishbunjinDumbbell>();
	/// <summary>
	/// Spawned enemies; SpawnEnemy reuses dead or null slots, DropEnemy appends survivors and Tick
	/// removes null entries.
	/// </summary>
	private readonly List<Enemy> allEnemies = new List<Enemy>();
	private static readonly string[] poses = { "Pose", "PoseB", "PoseC" };
	private Core.Direction _direction;
	/// <summary>
	/// Index into poses of the pose last played, so PlayRandomPose never plays the same one twice
	/// in a row.
	/// </summary>
	private int lastPose;

	/// <summary>
	/// Number of PhaseRestart runs so far; it limits both the Fishbuns per restart and the strong
	/// launch jump.
	/// </summary>
	private int restartCounter;
	/// <summary>
	/// Set by LaunchRoutine and cleared by Behavior on its next frame, when it starts PhaseRestart.
	/// </summary>
	private bool forcePhaseRestart;
	private Coroutines.ICoroutineID phaseRoutine;
	private Coroutines.ICoroutineID launchCoroutine;
	/// <summary>
	/// BeatTime(1) = 120/340 × 1.5 ≈ 0.529 s, so a 4-beat measure lasts about 2.12 s.
	/// </summary>
	private static readonly float Music_BPMScale = 120f / 340f;
	private static readonly float Music_MeasureScale = 3f / 2f;

	public override World.ObjectType Type => World.ObjectType.Fishbunjin;

	public bool CanBlock => false;
	private Core.Direction Direction {
		get => _direction;
		set => _direction = value;
	}

	public override void CreateVisuals(Core.Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		sprite = Services.AnimationManager.CreateAnimation("Fishbunjin", transform);
		Set(Core.Constants.Fishbunjin, sprite.GameObject);
		// Read, then cleared, so only the spawn right after a player death gets the quick intro.
		useQuickIntro = playerDied;
		playerDied = false;

		CurrentBoss = this;
	}
	
	public override void Initialize()
	{
		base.Initialize();

		sprite.Play("Pose");

		// In the full intro the boss starts hidden and a Fishbun stands in its place until the
		// boss falls onto it.
		if (!useQuickIntro)
		{
			Character.ShadowSprite.Visible = false;
			sprite.Visible = false;

			// drop is false, so no fall is run; SpawnEnemy leaves the Fishbun inactive, so it is
			// made active again on the next line.
			introFishbun = SpawnEnemy(
				(Vector2)(transform.position + new Vector3(0.5f, -1.5f, 0)),
				_fishbunPrefab,
				Core.Point.Zero,
				false);
			Core.Utility.Misc.SetActiveRecursively(introFishbun.GameObject, true);
		}
		else
		{
			Character.ShadowSprite.Visible = true;
			sprite.Visible = true;
		}
	}

	protected override IEnumerator Spawn()
	{
		IntroCutsceneDone = false;

		Services.WorldCamera.BossIntroCutscene(this);

		// Gives the camera's intro cutscene three seconds before any effect plays.
		yield return Core.Utility.Coroutines.WaitForTime(3);

        if (!useQuickIntro) {
            // Flash and scream
            Services.AudioManager.PlayOneShot(_introFlashSound, AudioManager.AudioLayer.World);
            Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
            yield return Core.Utility.Coroutines.WaitForTime(0.2f);
            Services.PostProcessCamera.Overlay.Flash(2, 0.2f);

            yield return Core.Utility.Coroutines.WaitForTime(0.6f);
            Services.AudioManager.PlayOneShot(_fishbunSound, AudioManager.AudioLayer.World);
            introFishbun.Sprite.Play("IdleRight");

            yield return Core.Utility.Coroutines.WaitForTime(1);

            // Flash and summon
            Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
            yield return Core.Utility.Coroutines.WaitForTime(0.2f);
            Services.PostProcessCamera.Overlay.Flash(2, 0.3f);

            yield return Core.Utility.Coroutines.WaitForTime(2.4f);
            Character.ShadowSprite.Visible = true;
            sprite.Visible = true;

            // The boss falls from 15 units above its resting spot.
            var endP = sprite.Transform.position;
            var startP = endP;
            startP.y += 15;

            // Teleport in
            var falltimer = new Core.Timer(1);
            while (!falltimer.Done)
            {
                // Squaring the progress eases in: at half the time the boss has covered a quarter
                // of the drop, so it lands at top speed.
                var mu = falltimer.Percent;
                mu *= mu;
                sprite.Transform.position = startP + (endP - startP) * mu;
                yield return null;
            }

            falltimer.Destroy();

            sprite.Transform.position = endP;
            MakeLandParticles(introFishbun);

            Services.AudioManager.PlayOneShot(_landSounds, AudioManager.AudioLayer.World);
            Services.CameraEffects.Impact(_landShake, _landShakeNegation);
            introFishbun.PreExitBegin();
            Destroy(introFishbun.GameObject, 0.2f);

			Services.AudioManager.MusicPlayer.BossSpawn("MASTERBOSS");

            yield return Core.Utility.Coroutines.WaitForTime(1.2f);

            Services.AudioManager.PlayOneShot(_introFlashSound, AudioManager.AudioLayer.World);
            PlayRandomPose();

            Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
            yield return Core.Utility.Coroutines.WaitForTime(0.2f);
            Services.PostProcessCamera.Overlay.Flash(2, 0.3f);
            yield return Core.Utility.Coroutines.WaitForTime(1.6f);

            PlayRandomPose();
        }
        else {
            Services.AudioManager.MusicPlayer.BossSpawn("MASTERBOSS");
            PlayRandomPose();

            Services.AudioManager.PlayOneShot(_introFlashSound, AudioManager.AudioLayer.World);
            Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
            yield return Core.Utility.Coroutines.WaitForTime(0.2f);
            Services.PostProcessCamera.Overlay.Flash(2, 0.2f);

            yield return Core.Utility.Coroutines.WaitForTime(1.6f);

            PlayRandomPose();

            Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
            yield return Core.Utility.Coroutines.WaitForTime(0.2f);
            Services.PostProcessCamera.Overlay.Flash(2, 0.3f);
        }

        yield return Core.Utility.Coroutines.WaitForTime(0.5f);
        // WaitForMusic reads this track, so OnSpawn, and with it Behavior, must not run before
        // this assignment.
        musicTrack = Services.AudioManager.MusicPlayer.Tracks["MASTERBOSS"];

        yield return Core.Utility.Coroutines.WaitForTime(BeatTime(2));
        PlayRandomPose();
        yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1));

        // OnSpawn starts Behavior; spawnCoroutine is cleared so the base class no longer sees a
        // spawn in progress.
        IntroCutsceneDone = true;
        OnSpawn();

        spawnCoroutine = null;
        useQuickIntro = true;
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

		// Stays set until ExitTransitionBegin clears it.
		Services.Player.IgnoreRestartRoom = true;
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();
		// The coroutines are stopped first, so no phase can throw a new bell or spawn an enemy
		// while the lists are emptied.
		StopCoroutines();

		foreach (var attack in allDumbbells)
		{
			if (attack != null)
			{
				// Each removal is wrapped so that one failing bell or enemy does not keep the rest
				// from being removed.
				try
				{
					attack.KillBell();
				}
				catch (Exception e)
				{
					Debug.LogError("Error killing bell: " + e.Message);
				}
			}
		}
		allDumbbells.Clear();

		foreach (var enemy in allEnemies)
		{
			if (enemy != null)
			{
				try
				{
					enemy.PreExitBegin();
					Destroy(enemy.GameObject, 0.2f);
				}
				catch (Exception e)
				{
					Debug.LogError("Error removing enemy: " + e.Message);
				}
			}
		}

		allEnemies.Clear();
	}

	public override void Stop()
	{
		base.Stop();
		StopCoroutines();
	}

	/// <summary>
	/// Stops each of the three coroutines that is running and clears its handle, so a later check
	/// sees null.
	/// </summary>
	private void StopCoroutines()
	{
		if (behaviorCoroutine != null)
		{
			behaviorCoroutine.Stop();
			behaviorCoroutine = null;
		}

		if (phaseRoutine != null)
		{
			phaseRoutine.Stop();
			phaseRoutine = null;
		}

		if (launchCoroutine != null)
		{
			launchCoroutine.Stop();
			launchCoroutine = null;
		}
	}

	private void PlayRandomPose()
	{
		// The int overload excludes its upper bound, so check is 0 or 1 and picks one of the two
		// poses other than lastPose: with lastPose 0 and check 1, index 1 uses up the count and
		// index 2 ("PoseC") plays.
		var check = UnityEngine.Random.Range(0, poses.Length - 1);
		for (var i = 0; i < poses.Length; i++)
		{
			if (i == lastPose) continue;
			if (check-- == 0)
			{
				sprite.Play(poses[i]);
				lastPose = i;
				break;
			}
		}

		// Each pose also faces left or right at random by flipping the sign of the x scale.
		var s = sprite.Transform.localScale;
		if (UnityEngine.Random.value < 0.5f)
			s.x = -Mathf.Abs(s.x);
		else
			s.x = Mathf.Abs(s.x);
		sprite.Transform.localScale = s;
	}

	private IEnumerator Jump(Vector2 from, Vector2 to, float height, float time)
	{
		Services.AudioManager.PlayOneShot(_jumpSounds, AudioManager.AudioLayer.World);

		sprite.Play("Jump");

		// With time 2, timeScale is 0.5 and the loop runs for two seconds of elapsed time.
		var timeScale = 1 / time;
		var timer = 0f;

		var switched = false;
		Vector3 startP = Position2D.ToVector3WithAutoDepth(from), endP = Position2D.ToVector3WithAutoDepth(to);
		var shadowT = Character.ShadowSprite.Transform;
		var shadowP = shadowT.position;
		var shadowEndP = Position2D.ToVector3(Position2D.FromVector3(shadowP) + (to - from));
		var shadowS = shadowT.localScale;

		// Depth is set from the ground path in startP and endP, so automatic depth is off while
		// the height is added to y.
		Position2D.AutoDepth = false;

		// The boss can neither be hit nor push anything while airborne; both come back on landing.
		_hurtBox.enabled = false;
		Character.Collider.enabled = false;

		var lastHeight = 0f;
		while (timer < 1)
		{
			timer += Core.Constants.Elapsed * timeScale;
			var t = Mathf.Min(1, timer);

			// 4·timer·(1−timer) is 0 at take-off and landing and 1 at mid-jump; clamped, it is 0
			// once the timer passes 1.
			var t2 = Mathf.Clamp(timer * (1 - timer) * 4, 0, 1);

			var nextHeight = height * _jumpHeightCurve.Evaluate(t);
			if (nextHeight < lastHeight && !switched)
			{
				switched = true;
				PlayRandomPose();
			}
			lastHeight = nextHeight;

			var P = startP + (endP - startP) * t;
			P.y += nextHeight;
			transform.position = P;

			shadowT.position = shadowP + (shadowEndP - shadowP) * t;
			// The shadow shrinks to a quarter of its size at the top of the jump.
			shadowT.localScale = shadowS * (1 - t2 * 0.75f);
			yield return null;
		}

		_hurtBox.enabled = true;
		Character.Collider.enabled = true;

		Position2D.AutoDepth = true;

		Services.AudioManager.PlayOneShot(_landSounds, AudioManager.AudioLayer.World);
	}

	private Vector2 GetNewRandomPos(Vector2 startP, Bounds bounds)
	{
		// Example: bounds center (0,−1), extents (3,2) and random values 0.5 and −1 give startP +
		// (1.5, −3).
		var target = startP;
		target.x += bounds.center.x;
		target.y += bounds.center.y;

		var x = UnityEngine.Random.Range(-1f, 1f);
		var y = UnityEngine.Random.Range(-1f, 1f);
		target.x += bounds.extents.x * x;
		target.y += bounds.extents.y * y;

		return target;
	}

	private static float BeatTime(float quarters)
	{
		return quarters * Music_BPMScale * Music_MeasureScale;
	}

	private IEnumerator ThrowBell(bool homing = false)
	{
		sprite.Play("Throw");
		yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 2f));

		// Throw out a little bit
		var center = Character.Center;

		FishbunjinDumbbell magicBullet;
		if (homing)
		{
			magicBullet = Instantiate(_homingDumbbell, center,
				transform.rotation) as FishbunjinDumbbell;
		}
		else
		{
			magicBullet = Instantiate(_dumbbell, center,
				transform.rotation) as FishbunjinDumbbell;
		}

		// Aims at the player's position when the bell appears; only the homing dumbbell prefab can
		// follow later movement.
		var dir = (Services.Player.Position - center).normalized;
		magicBullet.Fire(dir, new Vector2(center.x, center.y + 0.35f));
		magicBullet.SetBounds(_projectileBounds);
		allDumbbells.Add(magicBullet);

		Services.AudioManager.PlayOneShot(_throwSound, AudioManager.AudioLayer.World);
	}

	private IEnumerator WaitForMusic(float measure = 2)
	{
		// Time inside a cycle of measure × 4 beats; it drops only when the cycle wraps, so the
		// loop ends on the next cycle boundary, which is up to about 4.2 s away for measure 2.
		var time = Mathf.Repeat(musicTrack.CurrentTime, Music_BPMScale * Music_MeasureScale * 4 * measure);
		var startTime = time;
		while (time >= startTime)
		{
			yield return null;
			time = Mathf.Repeat(musicTrack.CurrentTime, Music_BPMScale * Music_MeasureScale * 4 * measure);
		}
	}

	// Phase1: Jump around and throw bells
	private IEnumerator PhaseOne(Vector2 startP)
	{
		while (Character.Health > _phase1Hp)
		{
			// Jump to position
			yield return Jump(Character.Position, GetNewRandomPos(startP, _phase1Rect), _jumpHeight, _jumpTime);
			Services.CameraEffects.Impact(_landShake, _landShakeNegation);

			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1));

			// Throw
			yield return ThrowBell();

			yield return WaitForMusic(2);
		}
	}

	// Phase2: Throw bells rapidly, also spawn fish in (throw them up)
	private IEnumerator PhaseTwo(Vector2 startP, Vector2 realStartP)
	{
		while (Character.Health > _phase2Hp)
		{
			// Jump to position
			yield return Jump(Character.Position, GetNewRandomPos(startP, _phase2Rect), _jumpHeight, _jumpTime);
			Services.CameraEffects.Impact(_landShake, _landShakeNegation);

			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 2f));

			// Throw fish now?
			fishbunJumpCounter++;
			if (fishbunJumpCounter >= _phase2JumpsPerFishbun)
			{
				var fP = new Core.Point(
					Mathf.RoundToInt(UnityEngine.Random.Range(-1f, 1f) * _fishbunBounds.extents.x),
					Mathf.RoundToInt(UnityEngine.Random.Range(-1f, 1f) * _fishbunBounds.extents.y));
				// Fishbuns come in around the spawn point in realStartP, not around the boss.
				SpawnEnemy(realStartP, _fishbunPrefab, fP);
				fishbunJumpCounter = 0;
			}

			// Throw
			yield return ThrowBell();
			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 4f));
			PlayRandomPose();
			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(3 / 4f));
			yield return ThrowBell();
			yield return WaitForMusic(1);
			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1));
		}

		// Make a homing wave
		yield return ThrowBell(true);
		yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 2f));
	}

	// Phase3: Jump to the player's position and throw bell waves
	private IEnumerator PhaseThree(Vector2 startP, Vector2 realStartP)
	{
		// This phase has no exit, so phase 3 lasts until the boss dies or is despawned.
		while (true)
		{
			// Jump to position
			var target = Services.Player.Character.Position;
			target.x = Mathf.Clamp(target.x, startP.x + _phase2Rect.min.x, startP.x + _phase2Rect.max.x);
			target.y = Mathf.Clamp(target.y, startP.y + _phase2Rect.min.y, startP.y + _phase2Rect.max.y);
			yield return Jump(Character.Position, target, _jumpHeight, _jumpTime);

			Services.CameraEffects.Impact(_landShake, _landShakeNegation);

			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 2f));

			// Throw fish now?
			fishbunJumpCounter++;
			if (fishbunJumpCounter >= _phase3JumpsPerFishbun)
			{
				var fP = new Core.Point(
					Mathf.RoundToInt(UnityEngine.Random.Range(-1f, 1f) * _fishbunBounds.extents.x),
					Mathf.RoundToInt(UnityEngine.Random.Range(-1f, 1f) * _fishbunBounds.extents.y));
				SpawnEnemy(realStartP, _fishbunPrefab, fP);
				fishbunJumpCounter = 0;
			}

			yield return ThrowBell();
			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 4f));
			PlayRandomPose();
			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 4f));
			yield return ThrowBell();
			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 4f));
			PlayRandomPose();
			yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 4f));
			yield return ThrowBell();
			yield return WaitForMusic(1);
		}
	}

	private IEnumerator PhaseRestart(Vector2 realStartP, PhaseStartFunc func)
	{
		// Spawn a few fish while the boss is preparing
		var numBuns = Mathf.Min(_maxLaunchBuns, _maxLaunchBuns - restartCounter);
		restartCounter++;
		while (numBuns > 0)
		{
			var fP = new Core.Point(
				Mathf.RoundToInt(UnityEngine.Random.Range(-1f, 1f) * _fishbunBounds.extents.x),
				Mathf.RoundToInt(UnityEngine.Random.Range(-1f, 1f) * _fishbunBounds.extents.y));
			SpawnEnemy(realStartP, _fishbunPrefab, fP);
			numBuns--;
		}

		yield return ThrowBell();
		yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 4f));
		PlayRandomPose();
		yield return Core.Utility.Coroutines.WaitForTime(BeatTime(1 / 4f));
		yield return ThrowBell();
		yield return WaitForMusic(1);

		// Starts the current phase again from the top, which replaces phaseRoutine.
		func();
	}

	private IEnumerator Behavior()
	{
		var startP = Character.Position;
		// A half-tile offset from the transform, used as the drop origin for every Fishbun.
		var realStartP = (Vector2) transform.position + new Vector2(0.5f, -0.5f);

		// Done once here, so later bells use bounds placed around where the boss started.
		var pbc = _projectileBounds.center;
		pbc.x += startP.x;
		pbc.y += startP.y;
		_projectileBounds.center = pbc;

		var currentPhase = 0;

		var manager = Services.CoroutineManager;
		// Captures currentPhase by reference, so the same delegate always starts whatever phase is
		// current; phases above 3 start nothing.
		PhaseStartFunc startCurrentPhase = () =>
		{
			if (phaseRoutine != null)
				phaseRoutine.Stop();

			if (currentPhase == 1)
				phaseRoutine = manager.StartCoroutine(PhaseOne(startP));
			else if (currentPhase == 2)
				phaseRoutine = manager.StartCoroutine(PhaseTwo(startP, realStartP));
			else if (currentPhase == 3)
				phaseRoutine = manager.StartCoroutine(PhaseThree(startP, realStartP));
		};

		yield return WaitForMusic(2);

		while (true)
		{
			// When the phase is over, move on to the next phase
			if (phaseRoutine == null || !phaseRoutine.Active)
			{
				currentPhase++;
				startCurrentPhase();
			}

			// Runs after the phase check, so a restart replaces the routine that phase check may
			// just have started.
			if (forcePhaseRestart)
			{
				forcePhaseRestart = false;
				// Spawn fish and throw bells before restarting the phase
				phaseRoutine = manager.StartCoroutine(PhaseRestart(realStartP, startCurrentPhase));
			}

			yield return null;
		}
	}
	#region Fishbun Spawning
	private Enemy SpawnEnemy(Vector2 startP, Enemy enemyPrefab, Core.Point offset, bool drop = true)
	{
		// Spawn an enemy and tell it to drop at a random location
		var enemy = Instantiate(enemyPrefab) as Enemy;
		// The offset is added in tile space, then the Y axis is flipped: a tile Y of 3 becomes −4.
		var tilePosition = Core.Utility.Position.ToTilePosition(startP) + offset;
		tilePosition.Y = -tilePosition.Y - 1;
		enemy.CreateVisuals(tilePosition, Services.World.ActiveRoom);

		if (enemyPrefab is Pancake)
			enemy.Sprite.Play("Move");
		else
			enemy.Sprite.Play("IdleRight");
		enemy.SpawnedByBoss = true;
		// The enemy stays hidden, except for its shadow, until DropEnemy activates it on its first
		// frame.
		Core.Utility.Misc.SetActiveRecursively(enemy.GameObject, false);
		enemy.Character.ShadowSprite.GameObject.SetActiveRecursively(true);

		if (drop)
			Services.CoroutineManager.StartCoroutine(
				DropEnemy(enemy, 10, 1));

		// Find an empty slot and put the enemy in there
		for (var i = 0; i < allEnemies.Count; i++)
		{
			var nme = allEnemies[i];
			if (nme == null || (!nme.IsAlive && !nme.Character.IsVisible))
			{
				if (nme != null)
				{
					try
					{
						nme.PreExitBegin();
					}
					catch (Exception e)
					{
						Debug.LogWarning(e.Message);
					}
					Destroy(nme.GameObject);
				}

				allEnemies[i] = enemy;
				return enemy;
			}
		}

		// With no free slot the enemy is not added here; DropEnemy adds it after landing.
		return enemy;
	}

	private void MakeLandParticles(Enemy enemy)
	{
		var particles = new ParticleSystem("TitanFallImpact");
		// The particles go one unit further in z than the enemy, with the sign of y flipped.
		var pos = (Vector3)enemy.Character.Center;
		pos.z = enemy.transform.position.z + 1;
		pos.y *= -1;
		particles.Transform.position = pos;
		Destroy(particles.Transform.gameObject, 5);
	}

	private IEnumerator DropEnemy(Enemy enemy, float height, float time)
	{
		var startP = enemy.transform.position;
		var endP = startP;
		endP.y += height;
		var shadow = enemy.Character.ShadowSprite.Transform;
		var shadowP = shadow.position;
		var shadowS = shadow.localScale;

		// Counts down from 1 no matter what time is; callers pass 1.
		var timer = 1f;
		while (enemy != null && timer > 0)
		{
			timer -= Core.Constants.Elapsed;
			// mu rises from 0 to 1, and the factor 1 − mu² takes the enemy from height above down
			// to its spawn spot, speeding up as it falls; the shadow grows from 10% to full size.
			var mu = 1 - Mathf.Max(0, timer / time);
			var P = startP + (endP - startP) * (1 - mu * mu);
			enemy.transform.position = P;
			shadow.transform.localScale = shadowS * (0.1f + mu * 0.9f);
			shadow.transform.position = shadowP;

			if (!enemy.gameObject.active)
				Core.Utility.Misc.SetActiveRecursively(enemy.GameObject, true);

			yield return null;
		}

		if (enemy != null)
		{
			MakeLandParticles(enemy);
			enemy.EnterTransitionEnd();

			// Check to see if the enemy can be here
			if (!Core.Collision.CollisionManager.CanColliderBeHere(enemy.Character.Collider, enemy.Position2D.TilePosition)
				|| !IsAlive) // Also check if the boss is dead yet
			{
				// Kill it
				yield return null;
				enemy.PreExitBegin();
				Destroy(enemy.GameObject, 0.2f);
			}
			else
			{
				// Otherwise, add it to the list
				if (!allEnemies.Contains(enemy))
					allEnemies.Add(enemy);
			}
		}
	}
	#endregion

	protected override void OnBodyCollision(Core.Collision.RectCollider self, Core.Collision.RectCollider other)
	{
		base.OnBodyCollision(self, other);

		if (Core.CollisionLayer.IsEnemyBody(self.CollisionTags) &&
			Core.CollisionLayer.IsPlayer(other.CollisionTags))
		{
			var dir = (other.Center - self.Center).normalized;
			// Touching the boss body damages the player and knocks them away along the line from
			// the boss center to the player.
			var force = ((Core.ConstantTypes.Enemy)Core.Constants.Fishbunjin).KnockBackForce;
			Services.Player.Character.TakeDamage(((Core.ConstantTypes.Enemy)Core.Constants.Fishbunjin).Damage, dir * force, DamageType.Bump);
		}
	}

	public override void Tick()
	{
		base.Tick();

		// Clean up allEnemies list
		for (var i = allEnemies.Count - 1; i >= 0; i--)
		{
			if (allEnemies[i] == null)
				allEnemies.RemoveAt(i);
		}
	}

	public void Block()
	{

	}

	private IEnumerator LaunchRoutine()
	{
		var target = Character.Position;
		var superAnger = false;
		// While restarts remain below _launchTimes the boss makes a long, high jump in place (8×
		// height, 2× time); after that, a quick short hop.
		if (restartCounter < _launchTimes)
		{
			yield return Jump(Character.Position, target, _jumpHeight * 8, _jumpTime * 2);
		}
		else
		{
			superAnger = true;
			yield return Jump(Character.Position, target, _jumpHeight * 0.5f, _jumpTime * 0.25f);
		}

		Services.AudioManager.PlayOneShot(_explodeSound, AudioManager.AudioLayer.World);
		Services.CameraEffects.Impact(_landShake * 2, _landShakeNegation * 2);

		// Only the short hop also resolves the player's active teleport target.
		if (superAnger)
		{
			try
			{
				if (Services.Player.ActiveTeleportTarget != null)
					Services.Player.ActiveTeleportTarget.Resolve();
			}
			catch (Exception e)
			{
				Debug.LogWarning("Error resolving teleport target: " + e.Message);
			}
		}

		// Behavior resumes and, on its next frame, sees the flag and starts PhaseRestart.
		launchCoroutine = null;
		forcePhaseRestart = true;
		behaviorCoroutine.Resume();
	}

	public override void Launch()
	{
		// Does nothing while the player is dying, or before Behavior has started.
		if (Services.Player.IsDying)
			return;

		if (behaviorCoroutine != null)
		{
			behaviorCoroutine.Pause();

			// The paused phase is not resumed here; Behavior replaces it through PhaseRestart.
			if (phaseRoutine != null)
				phaseRoutine.Pause();
			launchCoroutine = Services.CoroutineManager.StartCoroutine(LaunchRoutine());
		}
	}
	#region Public properties

	/// <summary>
	/// Offsets the camera focus by a quarter unit on each axis from the boss position.
	/// </summary>
	public Vector2 CameraPosition => Position2D.Position + new Vector2(0.25f, 0.25f);

	public bool IntroCutsceneDone {
		get;
		private set;
	}

	public bool DeathAnimationIsRunning => deathAnimationRunning;
	#endregion
	#region Death

	private bool deathAnimationRunning;

	protected override IEnumerator NormalDieEffect()
	{
		CurrentBoss = null;

		Services.AudioManager.PlayOneShot(_inflateSound, AudioManager.AudioLayer.World);
		Services.AudioManager.MusicPlayer.BossDied("MASTERBOSS");
		sprite.PlaySingleFrame("Death", 0);

		Character.ShadowSprite.Visible = false;

		// Cleared so the wait below holds until OnDeathCameraArrived sets it.
		deathAnimationRunning = false;

		// Check if the player died first
		if (Services.Player.IsDying)
		{
			Debug.Log("Player is dying. Aborting boss death");
			yield break;
		}

		Services.Player.BossDied = true;
		Services.WorldCamera.BossDeathCutscene(this);

		// Wait until camera arrives
		while (!deathAnimationRunning)
			yield return null;

		sprite.Play("Death");

		yield return base.NormalDieEffect();

		Services.AudioManager.PlayOneShot(_explodeSound, AudioManager.AudioLayer.World);

		// Make some confetti!
		var particles =
			Services.ParticleSystemManager.CreateParticleSystem("BossConfetti", transform);
		var position = particles.transform.position;
		position += (Vector3) Data.DeathEffectOffset;
		particles.transform.position = position;

		// The boss is hidden after the confetti, and the flag is cleared again so
		// DeathAnimationIsRunning reports false.
		sprite.Alpha = 0;
		deathAnimationRunning = false;
	}

	public void OnDeathCameraMovementDone()
	{

	}

	public override void ExitTransitionBegin()
	{
		if (Services.Player.IsDying)
			playerDied = true;

		Services.Player.IgnoreRestartRoom = false;

		Services.WorldCamera.CancelAllBossCutscenes();

		// Stops the boss music when the boss leaves alive; NormalDieEffect stops it on death.
		if (IsAlive)
			Services.AudioManager.MusicPlayer.BossDied("MASTERBOSS");
	}

	public void OnDeathCameraArrived()
	{
		deathAnimationRunning = true;
	}
	#endregion

	private delegate void PhaseStartFunc();
}
