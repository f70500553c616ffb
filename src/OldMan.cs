/*
 * An old man who reacts to the player's hits instead of fighting. A collision callback sorts each
 * hit into a burning hit, a plain stick hit, a bomb or a freeze. Each reaction stops the looping
 * sound and either shows a speech bubble or starts a coroutine. Burning counts down and then
 * explodes, which hides him, marks him dead and runs the room's door and bombable checks. Freezing
 * runs a shaking countdown and then thaws, and frozenCoroutine and burningCoroutine record which
 * of the two is running. When SpawnedByBoss is set, no loop sound or bubble is made and an
 * explosion ends with the object being destroyed.
 */
using System;
using System.Collections;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;

class OldMan : Enemy, IOldMan {

	/// <summary>
	/// IsFrozen comes only from whether the freeze coroutine handle is held, so clearing that
	/// handle in Thawed is what ends the frozen state.
	/// </summary>
	public override bool IsFrozen { get { return this.frozenCoroutine != null; } }

	public override int UpdateOrder { get { return Constants.UpdateOrder.Sign; } }

	public override int StartOrder { get { return Constants.StartupOrder.Sign; } }

	public override bool IsAlive { get { return this._isAlive; } }

	public override ObjectType Type { get { return ObjectType.Old_Man; } }

	public bool Insane { get; set; }

	public string MessageID { get; set; }

	public SpriteAnimation ShadowSprite { get { return this.shadowSprite; } }

	[SerializeField]
	private RectCollider _bodyCollider;

	[SerializeField]
	private SpeechBubble _speechBubblePrefab;

	[SerializeField]
	private RectCollider _explosionCollider;

	[SerializeField]
	private AudioSource[] _oldManBurningSounds;

	[SerializeField]
	private AudioSource[] _oldManExplodingSounds;

	[SerializeField]
	private AudioSource[] _swingSounds;

	[SerializeField]
	private AudioSource[] _stickDeflectSounds;

	private AudioSource loopSound;

	private SpeechBubble speechBubble;

	private SpriteAnimation spriteAnimation;

	private SpriteAnimation shadowSprite;

	private ICoroutineID frozenCoroutine;

	private ICoroutineID burningCoroutine;

	/// <summary>
	/// Seconds left during which Collided ignores every hit; each handled hit sets it to 0.75, and
	/// Tick counts it down by the frame time.
	/// </summary>
	private float ignoreCollisionTime = 0f;

	/// <summary>
	/// The sprite's resting local position; LateTick adds shakeVector to it each frame, so the
	/// shake is always measured from here and never drifts.
	/// </summary>
	private Vector3 originalSpriteOffset;

	private Vector3 shakeVector;

	/// <summary>
	/// Seconds spent frozen so far; Freezed resets it to zero while Frozen is running, which
	/// restarts the full freeze time.
	/// </summary>
	private float freezeCounter;

	private bool _isAlive;

	public bool Removing { get; private set; }

	public override Vector3 SparklePosition { get { return this.transform.position; } }

	/// <summary>
	/// Message keys for an insane old man; EnterTransitionEnd picks one with the integer
	/// Random.Range, whose upper bound is exclusive, so each index from 0 to Length-1 can come up.
	/// </summary>
	private static readonly string[] insaneTexts = new string[] {
		"OldManUseButtons",
		"OldManAboutBombs",
		"OldManTeleportation",
		"OldManHiddenRoom",
		"OldManFrozenPancakes",
		"OldManGlorifiedKey",
		"OldManHiddenInSnow",
		"OldManRelive",
		"OldManNoMoneyNoArrows",
		"OldManForeverDoor",
		"OldManDangerousStairs",
		"OldManRealJerk",
		"OldManTurnipsPush",
		"OldManMapsEqualsMaps",
		"OldManTheBossHasIt",
		"OldManBringHearts",
		"OldManDontDestroy",
		"OldManStrawMan",
		"OldManMasterCave",
		"OldManFoxJenny"
	};

	public override void Cleanup() {}

	protected override void OnDespawn() {}

   	/// <summary>
   	/// Centres him in his tile by adding half a tile to the tile's world position. It then builds
   	/// the sprite, the speech bubble and a faded, flattened shadow, and tags both colliders with
   	/// this object. The swing loop is created only when he isn't spawned by a boss, and every later
   	/// Stop or Play on loopSound is guarded by the same check.
   	/// </summary>
   	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		Vector2 position = Position.ToWorldPosition(tilePosition) +
			new Vector2(0.5f, 0.5f);
		this.transform.Set2DPositionAutoDepth(position);

		this.spriteAnimation = Services.AnimationManager.CreateAnimation("OldMan", this.transform);
		this.spriteAnimation.PlaySingleFrame("Idle", 0);

		this.speechBubble = (SpeechBubble) UnityEngine.Object.Instantiate(this._speechBubblePrefab);
		this.speechBubble.transform.parent = this.transform;

		// Read after the sprite is created, so shake offsets are added to the sprite's default
		// position.
		this.originalSpriteOffset = this.spriteAnimation.Transform.localPosition;
		this.shakeVector = Vector3.zero;

		this.shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", this.transform);
		this.shadowSprite.Play("Character");
		this.shadowSprite.Transform.SetDepth(Constants.DepthOrder.Shadow);
		this.shadowSprite.Transform.localPosition = new Vector3(0, 0.03f, 0);
		this.shadowSprite.Transform.localScale = new Vector3(0.75f, 0.5f, 1);
		this.shadowSprite.Alpha = 0.3f;

		this._explosionCollider.Tag = this;
		this._bodyCollider.Tag = this;

		this._isAlive = true;

		if(this.SpawnedByBoss == false)
		{
			this.loopSound = Services.AudioManager.Play(this._swingSounds, this.transform.position, AudioManager.AudioLayer.World);
			this.loopSound.transform.parent = this.transform;
			this.loopSound.transform.localPosition = Vector3.zero;
		}
	}

	protected override IEnumerator Spawn()
	{
		yield break;
	}

	public override void Stop() {}

	public override void Tick()
	{
		if(this.ignoreCollisionTime > 0)
		{
			this.ignoreCollisionTime -= Constants.Elapsed;
		}
	}

	/// <summary>
	/// Reapplied on every late tick while the sprite is alive, so setting shakeVector to zero is
	/// enough to put the sprite back at rest.
	/// </summary>
	public override void LateTick()
	{
		if (this.spriteAnimation.IsAlive)
		{
			this.spriteAnimation.Transform.localPosition = this.originalSpriteOffset + this.shakeVector;
		}
	}

	/// <summary>
	/// Passes the loop sound's current position through AudioManager.ToAudioPosition on every Unity
	/// late update.
	/// </summary>
	public void LateUpdate()
	{
		if(this.loopSound != null)
		{
			this.loopSound.transform.position = AudioManager.ToAudioPosition(this.loopSound.transform.position);
		}
	}

	/// <summary>
	/// Handles a hit only after the cooldown has run out. A player damager tagged as a melee weapon
	/// burns him if it is burning and otherwise counts as a stick hit. One tagged as a bomb counts
	/// as a bomb hit, and any other damager does nothing and leaves the cooldown alone. Freeze tags
	/// are checked only when no damager bit is set.
	/// </summary>
	public void Collided(RectCollider self, RectCollider other)
	{
		if(this.ignoreCollisionTime <= 0)
		{
			if((other.CollisionTags & CollisionTagMask.PLAYER_ENEMY_DAMAGER) != 0)
			{
				MeleeWeapon melee = other.Tag as MeleeWeapon;
				if(melee != null)
				{
					if(melee.IsBurning == true)
					{
						this.Burned();
						this.ignoreCollisionTime = 0.75f;
					}
					else
					{
						this.Sticked();
						this.ignoreCollisionTime = 0.75f;
					}
				}
				else
				{
					Bomb bomb = other.Tag as Bomb;
					if(bomb != null)
					{
						this.Bombed();
						this.ignoreCollisionTime = 0.75f;
					}
				}
			}
			else if((other.CollisionTags & CollisionTags.Freeze) != 0)
			{
				this.Freezed();
				this.ignoreCollisionTime = 0.75f;
			}
		}
	}

	/// <summary>
	/// Boss-spawned men never get bubbles; otherwise the bubble is shown from a coroutine so the
	/// old one can close first.
	/// </summary>
	private void CreateBubble(string message)
	{
		if(this.SpawnedByBoss == true)
		{
			return;
		}

		Services.CoroutineManager.StartCoroutine(this.CreatingBubble(message));
	}

    /// <summary>
    /// Closes the current bubble, waits two frames and then waits until the bubble reports Ended
    /// before reusing it for the new message. The position takes the body collider's centre with y
    /// negated into transform space and adds the configured offset.
    /// </summary>
    private IEnumerator CreatingBubble(string message)
	{
		this.RemoveBubble();

		yield return null;
		yield return null;

		while(this.speechBubble.Ended == false)
		{
			yield return null;
		}

		Vector3 speechBubblePosition = new Vector3(this._bodyCollider.Center.x, -this._bodyCollider.Center.y, this.transform.position.z) + Constants.OldMan.SpeechBubbleOffset;
		this.speechBubble.Activate(message, speechBubblePosition, this.transform, false);
	}

	/// <summary>
	/// Does nothing before CreateVisuals has made the bubble; otherwise both flags go straight to
	/// Deactivate.
	/// </summary>
	private void RemoveBubble(bool quickRemove = false, bool autoDestroy = false)
	{
		if(this.speechBubble == null)
		{
			return;
		}

		this.speechBubble.Deactivate(quickRemove, autoDestroy);
	}

	/// <summary>
	/// A burning hit on a frozen man only thaws him. He starts burning only when he is neither
	/// frozen nor already burning, so repeated burning hits don't restart the timer.
	/// </summary>
	private void Burned()
	{
		if(this.SpawnedByBoss == false)
		{
			this.loopSound.Stop();
		}

		if(this.IsFrozen == true)
		{
			this.Thawed();
		}
		else if(this.burningCoroutine == null)
		{
			this.burningCoroutine = Services.CoroutineManager.StartCoroutine(this.Burning());
		}
	}

	/// <summary>
	/// Plays the burning animation and sound, counts down BurnTimeBeforeImminentDeath seconds of
	/// frame time, then starts Explode on this component's own coroutine runner.
	/// </summary>
	private IEnumerator Burning()
	{
		this.RemoveBubble();

		this.spriteAnimation.Play("Burning");

		Services.AudioManager.PlayOneShot(this._oldManBurningSounds, this.transform.position, AudioManager.AudioLayer.World);

		float time = Constants.OldMan.BurnTimeBeforeImminentDeath;
		while(time > 0)
		{
			time -= Constants.Elapsed;
			yield return null;
		}

		this.StartCoroutine(this.Explode());
	}

	/// <summary>
	/// Turns off the body collider, hides both sprites, closes the bubble and sets IsAlive to
	/// false, all before the room's monster door and bombable checks run. If the room's monster
	/// triggers aren't all on, a sparkle flies from him to each portal object. The explosion
	/// collider is registered across a single yielded frame and then removed.
	/// </summary>
	private IEnumerator Explode()
	{
		Services.AudioManager.PlayOneShot(this._oldManExplodingSounds, this.transform.position, AudioManager.AudioLayer.World);

		Transform emitter = Services.ParticleSystemManager.CreateParticleSystem("Explosion", this.transform);
		emitter.position += Constants.OldMan.ExplosionOffset;

		this._bodyCollider.Unregister();
		this.spriteAnimation.Visible = false;
		this.shadowSprite.Visible = false;
		this.RemoveBubble();
		this._isAlive = false;

		Room activeRoom = (Services.World.ActiveRoom as Room);
		if (!activeRoom.MonsterTriggerGroup.IsAllTriggersOn)
		{
			foreach (GameObject o in activeRoom.MonsterTriggerGroup.PortalObjects)
			{
				Services.SparkleManager.CreateSingle(this.transform.position, o.transform.position + new Vector3(0.5f, -0.5f));
			}
		}

		activeRoom.CheckMonsterDoors();
		activeRoom.CheckBombables(Position2D.FromVector3(this.transform.position));

		this._explosionCollider.Register();
		yield return null;
		this._explosionCollider.Unregister();

		// A boss-spawned man runs his own exit steps here, and his game object is destroyed two
		// seconds later.
		if(this.SpawnedByBoss)
		{
			this.ExitTransitionBegin();
			this.ExitTransitionEnd();

			UnityEngine.Object.Destroy(this.gameObject, 2.0f);
		}
	}

	/// <summary>
	/// Freezing cancels a burn in progress, so a man frozen before the burn timer ends never
	/// explodes. While he is already frozen, only freezeCounter is reset, and the running Frozen
	/// loop reads it. The animation, the bubble and the coroutine start only on the first freeze.
	/// </summary>
	private void Freezed()
	{
		if(this.SpawnedByBoss == false)
		{
			this.loopSound.Stop();
		}

		// unburn if burning
		if(this.burningCoroutine != null)
		{
			this.burningCoroutine.Stop();
			this.burningCoroutine = null;
		}

		// reset duration if already started
		if(this.frozenCoroutine != null)
		{
			this.freezeCounter = 0;
		}
		else  // start new if not already started
		{
			this.spriteAnimation.Play("Frozen");
			this.CreateBubble("OldManFrozen");
			this.frozenCoroutine = Services.CoroutineManager.StartCoroutine(this.Frozen());
		}
	}

	/// <summary>
	/// Adds frame time until FreezeTime is reached. On every second frame, once the elapsed
	/// fraction passes FreezeShakeStartFraction, the shake grows linearly with the amount past that
	/// point, using the Constants.Turnip magnitudes. For example, with a start of 0.5 and a
	/// fraction of 0.75, shakeFraction is 0.25 and the magnitude is the minimum plus a quarter of
	/// the range. LateTick applies the random offset, and the end of the loop calls Thawed.
	/// </summary>
	protected override IEnumerator Frozen()
	{
		int frameCounter = 0;
		float fraction;

		this.freezeCounter = 0.0f;
		while(this.freezeCounter < Constants.OldMan.FreezeTime)
		{
			this.freezeCounter += Constants.Elapsed;
			if(++frameCounter % 2 == 0)
			{
				fraction = this.freezeCounter / Constants.OldMan.FreezeTime;
				float shakeFraction = Math.Max(0.0f, fraction - Constants.OldMan.FreezeShakeStartFraction);
				if(shakeFraction != 0.0f)
				{
					float delta = Constants.Turnip.FreezeShakeMaxMagnitude - Constants.Turnip.FreezeShakeMinMagnitude;
					float magnitude = Constants.Turnip.FreezeShakeMinMagnitude + delta * shakeFraction;
					this.shakeVector = UnityEngine.Random.insideUnitCircle * magnitude;
				}
			}

			yield return null;
		}

		this.Thawed();
	}

	/// <summary>
	/// Runs both when the freeze time runs out and when a burning hit lands on a frozen man. It
	/// resumes the loop and zeroes the shake so LateTick returns the sprite to rest. It clears the
	/// frozen handle so IsFrozen turns false, then shows the idle pose, vapor and a thawed bubble.
	/// </summary>
	private void Thawed()
	{
		if(this.SpawnedByBoss == false)
		{
			this.loopSound.Play();
		}

		this.shakeVector = Vector3.zero;

		this.frozenCoroutine.Stop();
		this.frozenCoroutine = null;

		this.spriteAnimation.Play("Idle");

		Transform particle = Services.ParticleSystemManager.CreateParticleSystem("Vapor", this.gameObject.transform);
		particle.localPosition += new Vector3(-0.5f, 0.8f, 0); // Corrects the particle position.

		this.CreateBubble("OldManThawed");
	}

	/// <summary>
	/// A bomb hit only silences the loop and shows a bubble; nothing else about him changes.
	/// </summary>
	private void Bombed()
	{
		if(this.SpawnedByBoss == false)
		{
			this.loopSound.Stop();
		}

		this.CreateBubble("OldManBombed");
	}

	/// <summary>
	/// Compares real time since startup with the player stick's ExtinguishTime. A hit less than one
	/// second after the stick went out shows the almost-burned line, and any other hit shows the
	/// ordinary stick line. A spark and a deflect sound play either way.
	/// </summary>
	private void Sticked()
	{
		if(this.SpawnedByBoss == false)
		{
			this.loopSound.Stop();
		}

		float time = Time.realtimeSinceStartup;

		if(time - ((Stick) Services.Player.Stick).ExtinguishTime < 1.0f)
		{
			this.CreateBubble("OldManAlmostBurned");
		}
		else
		{
			this.CreateBubble("OldManSticked");
		}

		Transform particle = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", this.transform);
		particle.position += new Vector3(-0.15f, 0.3f);

		Services.AudioManager.PlayOneShot(this._stickDeflectSounds, this.transform.position, AudioManager.AudioLayer.World);
	}

	/// <summary>
	/// Closes the bubble quickly and lets it destroy itself, then destroys both animations; the
	/// loop sound exists only when he isn't spawned by a boss.
	/// </summary>
	public override void DestroyVisuals(IRoom owningRoom)
	{
		this.RemoveBubble(true, true);

		this.spriteAnimation.Destroy();
		this.shadowSprite.Destroy();

		if(this.SpawnedByBoss == false)
		{
			UnityEngine.Object.Destroy(this.loopSound);
		}
	}

	public override void EnterTransitionBegin()
	{
		this.spriteAnimation.Play("Idle");
	}

	public override void EnterTransitionTick(float f) {}

	/// <summary>
	/// Joins the update loop and shows either a random insane line or the configured MessageID, or
	/// nothing when that is null or empty. It then registers the body collider and hooks Collided,
	/// so hits count only after the enter transition ends.
	/// </summary>
	public override void EnterTransitionEnd()
	{
		UpdateManager.Add(this);

		if(this.Insane == true)
		{
			this.CreateBubble(OldMan.insaneTexts[UnityEngine.Random.Range(0, OldMan.insaneTexts.Length)]);
		}
		else if(String.IsNullOrEmpty(this.MessageID) == false)
		{
			this.CreateBubble(this.MessageID);
		}

		this._bodyCollider.Register();
		this._bodyCollider.CollisionCallback += this.Collided;
	}

	public override void PreExitBegin() {}

	/// <summary>
	/// Stops the burn coroutine so no explosion starts during the exit, and closes the bubble with
	/// auto destroy.
	/// </summary>
	public override void ExitTransitionBegin()
	{
		this.burningCoroutine.Stop();
		this.RemoveBubble(false, true);
	}

	/// <summary>
	/// The Removing flag makes the unregistering run once, even when it is called more than once,
	/// such as directly from Explode for a boss-spawned man.
	/// </summary>
	public override void ExitTransitionEnd()
	{
		if(this.Removing == false)
		{
			this.Removing = true;

			UpdateManager.Remove(this);
			this._bodyCollider.Unregister();
			this._bodyCollider.CollisionCallback -= this.Collided;
		}
	}

	/// <summary>
	/// Closes the bubble quickly, then moves him to the centre of the target tile and shows the
	/// teleported message right away, without waiting for the old bubble to end.
	/// </summary>
	public void Teleport(Point tile)
	{
		this.RemoveBubble(true);

		Services.CoroutineManager.StartCoroutine(this.Teleported(tile, "OldManTeleported"));
	}

	public override void Launch()
	{
		this.RemoveBubble(true);
		Services.CoroutineManager.StartCoroutine(this.FlyDieEffect());
	}

	/// <summary>
	/// Starts a smoke emitter at his spot, with y negated into 2D space. Over FlyTime it moves him
	/// and the smoke by minus t times FlyHeight on y, using the progress value t from
	/// DoActionForTime. It then stops every emitter and destroys the smoke after the longest
	/// particle lifetime, so particles already emitted can finish.
	/// </summary>
	protected override IEnumerator FlyDieEffect()
	{
		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyFlySmoke");
		Vector2 startPosition = new Vector2(this.transform.position.x, -this.transform.position.y);
		particles.Set2DPosition(startPosition, Constants.DepthOrder.EnemyFlySmokeParticle);
		
		yield return Core.Utility.Coroutines.DoActionForTime(Constants.OldMan.FlyTime, delegate(float t)
		{
			Vector2 current = new Vector2(startPosition.x, startPosition.y - (t * Constants.OldMan.FlyHeight));
			this.transform.Set2DPositionAutoDepth(current);
			particles.Set2DPositionNoDepthChange(current);
		});

		ParticleEmitter[] emitters = particles.GetComponentsInChildren<ParticleEmitter>();
		float highestTTL = 0.0f;
		foreach(ParticleEmitter emitter in emitters)
		{
			emitter.emit = false;
			highestTTL = Math.Max(highestTTL, emitter.maxEnergy);
		}

		UnityEngine.Object.Destroy(particles.gameObject, highestTTL);
	}

	private IEnumerator Teleported(Point tile, string message)
	{
		Vector2 position = Position.ToWorldPosition(tile) +
			new Vector2(0.5f, 0.5f);
		this.transform.Set2DPositionAutoDepth(position);

		if(this.SpawnedByBoss == false)
		{
			Vector3 speechBubblePosition = new Vector3(this._bodyCollider.Center.x, -this._bodyCollider.Center.y, this.transform.position.z) + Constants.OldMan.SpeechBubbleOffset;
			this.speechBubble.Activate(message, speechBubblePosition, this.transform, false);
		}

		yield return null;
	}
}
