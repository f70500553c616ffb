/*
 * Base behaviour for room enemies: a delayed spawn with smoke, freezing with a timed thaw and
 * shake, reactions to weapon, bomb and freezer hits, and a death sequence chosen by how the enemy
 * died. Initialize starts Spawn, which waits Data.SpawnDelay and then calls OnSpawn to register
 * colliders and hook Character callbacks; OnDespawn undoes that and thaws. Set must supply Data
 * before the spawn coroutine runs, because its timings and offsets come from Data.
 * Character.DeathCallback leads to OnDeath, which runs the Normal, Launch or Melt effect
 * coroutine; each ends in OnDied. Room transitions add the enemy and its Character to
 * UpdateManager and remove them.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Collision;
using Core.ConstantTypes;
using Core.Utility;
using Coroutines;
using World;
using World.Interfaces;
using World.Settings;

/// <summary>
/// Subclasses supply the sprite, call Set with their constants and override the On* hooks; the base
/// keeps the frozen, spawn and death state.
/// </summary>
public abstract class Enemy : PrefabListItem, IUpdatable, IRoomObjectTransitions, ISparkleObject, IRoomObject {
	
	#region Unity Fields
	
	[SerializeField]
	Position2D _position2D;
	[SerializeField]
	Character _character;
	[SerializeField]
	Heart _heartPrefab;
	
	[SerializeField]
	protected RectCollider _hurtBox;
	
	[SerializeField]
	protected AudioSource[] _freezeSound;
	[SerializeField]
	protected AudioSource _unfreezeSound;
	
	[SerializeField]
	protected AudioSource[] _iceBreakSound;
	
	[SerializeField]
	protected AudioSource[] _damagedBySwordSound;
	[SerializeField]
	protected AudioSource[] _damagedByStickSound;
	[SerializeField]
	protected AudioSource[] _damagedByExplosionSound;
	[SerializeField]
	protected AudioSource[] _spawnDespawnSmokeSounds;
	[SerializeField]
	protected AudioSource[] _deathSounds;

	#endregion
	
	#region Member Fields
	
	/// <summary>
	/// Non-null exactly while a freeze is running; IsFrozen is derived from it.
	/// </summary>
	ICoroutineID frozenCoroutine;
	protected ICoroutineID spawnCoroutine;	
	ICoroutineID deathCoroutine;
	
	/// <summary>
	/// Seconds spent in the current freeze; reset on every freeze and refreeze, so the thaw timer
	/// restarts.
	/// </summary>
	protected float frozenCounter = 0.0f;
	ParticleSystem frozenParticles;
	/// <summary>
	/// Makes sure OnFreezeShakeBegin runs only once per freeze.
	/// </summary>
	bool freezeShakeBegin = false;
	
	/// <summary>
	/// Chosen before Character.Kill so that OnDeath can choose the matching death effect;
	/// Initialize resets it to Normal.
	/// </summary>
	DeathReason deathReason;
	
	/// <summary>
	/// Looping warning sound started when the shake begins; it is kept so it can be destroyed once
	/// its clip ends.
	/// </summary>
	protected AudioSource unfreezeSound;
	
	/// <summary>
	/// Guards against adding or removing this enemy from UpdateManager twice across room
	/// transitions.
	/// </summary>
	bool isInUpdateManager = false;
	
	#endregion
	
	#region Interface Implementations
	
	public virtual int UpdateOrder {
		get { return Core.Constants.UpdateOrder.Enemy; }
	}
	public virtual int StartOrder {
		get { return Core.Constants.StartupOrder.Enemy; }
	}
	// Instance of the constant associated with this character.
	// Initialized after Set is called.
	public Core.ConstantTypes.Enemy Data {
		get;
		protected set;
	}

	public bool SpawnedByBoss {
		get;
		set;
	}
	#endregion
	
	public static IBoss CurrentBoss {
		get;
		set;
	}
	
	#region Properties
	
	/// <summary>
	/// The eccentric transform.  Used for matrix stuff.
	/// </summary>
	public Position2D Position2D {
		get { return _position2D; }
	}
	
	public Character Character {
		get { return _character; }
	}
	
	public virtual SpriteAnimation Sprite {
		get { return null; }
	}
	
	public virtual bool IsAlive {
		get { return Character.IsAlive; }
	}
	
	public virtual bool IsFrozen {
		get { return frozenCoroutine != null; }
	}
	
	public Transform Transform { 
		get { return transform; }
	}
	
	#endregion
	#region Methods
	
	/// <summary>
	/// Called when this object is fist created.
	/// </summary>
	public virtual void Initialize () {
		deathReason = DeathReason.Normal;
		// Data must already be set by Set, since Spawn reads SpawnDelay and DeathEffectOffset from
		// it.
		spawnCoroutine = Services.CoroutineManager.StartCoroutine(Spawn());
	}
	
	protected void Set(Core.ConstantTypes.Enemy data, GameObject drawerObject, bool isTileBased = false) {
		Data = data;
		// The tile-based flag and this enemy are passed on to Character.
		Character.Set(data, drawerObject, this, isTileBased);
	}
	/// <summary>
	/// Called when this gameobject is destroyed.
	/// </summary>
	public virtual void Cleanup () {
		// Stops a spawn that is still waiting, so OnSpawn cannot register colliders after cleanup.
		spawnCoroutine.Stop();
		spawnCoroutine = null;
		OnDespawn();
	}
	/// <summary>
	/// The coroutine that handles the spawn delay for this enemy.
	/// </summary>
	protected virtual IEnumerator Spawn() {
		Services.AudioManager.PlayOneShot (_spawnDespawnSmokeSounds, (Vector2)transform.position, AudioManager.AudioLayer.World, 0f, "nmes", 0.25f);
		Transform t = Services.ParticleSystemManager.CreateParticleSystem("EnemySpawn");
		// The smoke is placed at the same DeathEffectOffset used when the enemy vanishes in Stop,
		// and it is destroyed after 2 seconds.
		t.localPosition = transform.position + (Vector3)(Data.DeathEffectOffset);
		Destroy(t.gameObject, 2.0f);
		
		// Until this wait ends the enemy has no registered collider and ignores hits.
		yield return Core.Utility.Coroutines.WaitForTime(Data.SpawnDelay);
		OnSpawn();
		spawnCoroutine = null;
	}
	/// <summary>
	/// Cancels any death effect still running; a living enemy then vanishes in a puff of smoke, and
	/// its shadow is made transparent.
	/// </summary>
	public virtual void Stop() {
		if (deathCoroutine != null) {
			if (deathCoroutine.Active) {
				deathCoroutine.Stop();
			}
			deathCoroutine = null;
		}
		
		if (IsAlive) {
			Transform t = Services.ParticleSystemManager.CreateParticleSystem("EnemySpawn");
			t.localPosition = transform.position + (Vector3)(Data.DeathEffectOffset);
			Destroy(t.gameObject, 2.0f);
			
			Character.ShadowSprite.Alpha = 0;

			Services.AudioManager.PlayOneShot (_spawnDespawnSmokeSounds, (Vector2)transform.position, AudioManager.AudioLayer.World, 0f, "nmes", 0.25f);
		}
	}
	/// <summary>
	/// Called when the eneme spawn delay is over.
	/// </summary>
	protected virtual void OnSpawn() {
		Character.ShadowSprite.Visible = true;
		// Registering happens only after the spawn delay, so a spawning enemy cannot be hit or
		// touch the player.
		Character.Collider.Register();
		Character.Collider.CollisionCallback += OnBodyCollision;
		Character.TakeDamageCallback += OnTakeDamage;
		Character.DeathCallback += OnDeath;
		Character.TeleportCallback += OnTeleport;
		
		// Tagging the hurt box with Character lets colliders it touches treat it as this
		// character's body.
		_hurtBox.Tag = Character;
		_hurtBox.CollisionCallback += OnBodyCollision;
		_hurtBox.Register();
	}
	/// <summary>
	/// Called when this enemy despawns.
	/// </summary>
	protected virtual void OnDespawn() {
		Character.ShadowSprite.Visible = false;
		// Despawning while frozen also stops the freeze coroutine, its particles and its sound.
		Thaw();
		Character.Collider.Unregister();
		Character.Collider.CollisionCallback -= OnBodyCollision;
		Character.TakeDamageCallback -= OnTakeDamage;
		Character.DeathCallback -= OnDeath;
		
		_hurtBox.CollisionCallback -= OnBodyCollision;
		_hurtBox.Unregister();
	}

	/// <summary>
	/// Tick this enemy.
	/// </summary>
	virtual public void Tick() {}

	public virtual void LateTick () {}

	/// <summary>
	/// Freeze this enemy.  Calls OnFreeze if the enemy was not frozen.  Otherwise calls OnRefreeze.
	/// </summary>
	public virtual void Freeze() {
		// A FreezeTime of zero means the enemy cannot be frozen at all.
		if (Data.FreezeTime != 0.0f) {
			if (!IsFrozen) {
				OnFreeze();
				frozenCoroutine = Services.CoroutineManager.StartCoroutine(Frozen());
			} else {
				OnRefreeze();
			}
		}
	}
	/// <summary>
	/// Called when this enemy is frozen for the first time.
	/// </summary>
	protected virtual void OnFreeze() {
		frozenCounter = 0.0f;
		// Particles left over from an earlier freeze stop emitting before new ones are created.
		if (frozenParticles != null) {
			frozenParticles.Emit = false;
		}
		frozenParticles = new ParticleSystem("EnemyFrozen", gameObject.transform, true);
		Vector3 particlePosition = frozenParticles.Transform.localPosition;
		// The data offset's y is negated for Unity local space, as FeetOffset is for hearts in
		// OnDied.
		particlePosition += new Vector3(Data.FreezeParticleOffset.x, -Data.FreezeParticleOffset.y, 0);
		frozenParticles.Transform.localPosition = particlePosition;
		frozenParticles.Emit = true;
		Services.AudioManager.PlayOneShot(_freezeSound, (Vector2)transform.position, AudioManager.AudioLayer.World);
	}
	/// <summary>
	/// The coroutine that counts how long this enemy will be frozen for.
	/// </summary>
	protected virtual IEnumerator Frozen() {
		int frameCounter = 0;
		// Runs once per frame until FreezeTime has passed, then thaws.
		while (frozenCounter < Data.FreezeTime) {
			frozenCounter += Constants.Elapsed;
			// The shake offset is updated only on every second frame.
			if (++frameCounter % 2 == 0) {
				float fraction = frozenCounter / Data.FreezeTime;
				// Example: with FreezeTime 2, FreezeShakeStartAtFraction 0.5 and 1.5 seconds gone,
				// fraction is 0.75 and shakeFraction 0.25, so the magnitude is a quarter of the
				// way from the minimum toward the maximum. Before the start fraction,
				// shakeFraction is 0 and there is no shake.
				float shakeFraction = Mathf.Max(0.0f, fraction - Data.FreezeShakeStartAtFraction);
				if (shakeFraction != 0) {
					if (!freezeShakeBegin) {
						OnFreezeShakeBegin();
						freezeShakeBegin = true;
					}
					float delta = Constants.Turnip.FreezeShakeMaxMagnitude - Constants.Turnip.FreezeShakeMinMagnitude;
					float magnitude = Constants.Turnip.FreezeShakeMinMagnitude + delta * shakeFraction;
					OnFreezeShake(Random.insideUnitCircle * magnitude);
				}
			}
			yield return null;
		}
		Thaw();
	}
	/// <summary>
	/// Called when a freeze is started when this enemy is already frozen.
	/// </summary>
	protected virtual void OnRefreeze() {
		// A refreeze restarts the timer and the shake, and drops the warning sound so
		// OnFreezeShakeBegin can start it again.
		frozenCounter = 0.0f;
		freezeShakeBegin = false;
		if (unfreezeSound != null) {
			// The sound object is destroyed after its clip length, not at once.
			Destroy(unfreezeSound.gameObject, unfreezeSound.clip.length);
			unfreezeSound = null;
		}
		Services.AudioManager.PlayOneShot(_freezeSound, (Vector2)transform.position, AudioManager.AudioLayer.World);
	}
	
	protected virtual void OnFreezeShakeBegin() {
		// Only one warning sound plays at a time.
		if (unfreezeSound == null) {
			unfreezeSound = Services.AudioManager.Play(_unfreezeSound, (Vector2)transform.position, AudioManager.AudioLayer.World);
		}
	}

	/// <summary>
	/// Stops freezing this enemy.
	/// </summary>
	public void Thaw() {
		// When the enemy is not frozen, this still resets the shake offset and clears the
		// particles and sound; OnThaw runs only if a freeze coroutine existed.
		freezeShakeBegin = false;
		OnFreezeShake(Vector2.zero);
		if (frozenParticles != null) {
			frozenParticles.Emit = false;
			frozenParticles = null;
		}
		if (frozenCoroutine != null) {
			OnThaw();
			frozenCoroutine.Stop();
			frozenCoroutine = null;
		}
		if (unfreezeSound != null) {
			Destroy(unfreezeSound.gameObject, unfreezeSound.clip.length);
			unfreezeSound = null;
		}
	}
	/// <summary>
	/// Called when this enemy is no longer frozen.
	/// </summary>
	protected virtual void OnThaw() {
	}
	
	protected virtual void OnFreezeShake(Vector2 vector) {
	}
	
	protected virtual void OnBodyCollision(RectCollider self, RectCollider other) {
		// Bit tests on the flag values: a melee hit is handled first, and a freezer counts only
		// when the other collider is not a melee weapon.
		if ((other.CollisionTags & CollisionTags.MeleeWeapon) != 0) {
			if (IsFrozen) {
				MeleeWeapon weapon = other.Tag as MeleeWeapon;
				// A burning weapon on a frozen enemy melts it, and the return skips the bomb
				// damage below.
				if (weapon != null && weapon.IsBurning) {
					Melt();
					return;
				}
			}
			// A bomb is recognised by a Bomb component on the colliding object's parent.
			if (other.transform.parent.GetComponent<Bomb>() != null) {
				// The direction runs from the bomb to this enemy, so the knockback pushes the
				// enemy away from the blast.
				Core.Direction direction = Position.GeneralDirectionFromVector(self.Center - other.Center);
				Character.TakeDamage(Constants.Bomb.EnemyDamage, Position.GetVectorFromDirection(direction) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
			}
		} else if ((other.CollisionTags & CollisionTags.EnemyFreezer) != 0 && Data.CanFreeze) {
			Freeze();
		}
	}
	
	protected virtual void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType) {
		switch (damageType) {
			
		case DamageType.Explosion:
			Services.AudioManager.PlayOneShot(_damagedByExplosionSound, AudioManager.AudioLayer.World);
			break;
			
		case DamageType.Sword:
			Services.AudioManager.PlayOneShot(_damagedBySwordSound, AudioManager.AudioLayer.World);
			break;
			
		case DamageType.Stick:
		// Stick hits and every other damage type share the stick sound.
		default:
			Services.AudioManager.PlayOneShot(_damagedByStickSound, AudioManager.AudioLayer.World);
			break;
		}
	}
	
	protected virtual void OnDeath() {
		// Half the visible height is the orthographic size and half the width is aspect times
		// that; with size 5 and aspect 16/9, halfWidth is about 8.89. An enemy that dies beyond
		// either half-extent from the camera unlocks the achievement.
		float halfHeight = Services.WorldCamera.camera.orthographicSize;
		float halfWidth = Services.WorldCamera.camera.aspect * halfHeight;
		Vector2 offset = transform.position - Services.WorldCamera.camera.transform.position;
		if (Mathf.Abs(offset.x) > halfWidth || Mathf.Abs(offset.y) > halfHeight) {
			Services.ProfileManager.GlobalProfile.UnlockAchivement(Achivement.TechnicalPacifist);
		}
		// Despawning first unregisters the colliders and callbacks, so the dying enemy cannot be
		// hit or freeze during its effect.
		OnDespawn();
		switch (deathReason) {
		case DeathReason.Normal:
			deathCoroutine = Services.CoroutineManager.StartCoroutine(NormalDieEffect());
			break;
		case DeathReason.Launch:
			deathCoroutine = Services.CoroutineManager.StartCoroutine(FlyDieEffect());
			break;
		case DeathReason.Melt:
			deathCoroutine = Services.CoroutineManager.StartCoroutine(MeltDieEffect());
			break;
		}
	}
	
	public virtual void OnTeleport() {}
	
	public virtual void Launch() {
		// The reason is set before Kill because OnDeath, reached through DeathCallback, reads it.
		deathReason = DeathReason.Launch;
		Character.Kill();
	}
	
	public virtual void Melt() {
		deathReason = DeathReason.Melt;
		Character.Kill();
		Services.AudioManager.PlayOneShot(_iceBreakSound, (Vector2)transform.position, AudioManager.AudioLayer.World);
	}
	/// <summary>
	/// Called when the enemy is completely dead.
	/// </summary>
	protected virtual void OnDied() {
		// Launched enemies never drop hearts. Each pass rolls against the remaining chance and
		// then takes away 100; with 150 the first heart always drops, the second drops half the
		// time, and a chance of 0 or less rolls nothing.
		if (deathReason != DeathReason.Launch && _heartPrefab != null) {
			float chance = Data.PercentageOfHeartDrops;
			int heartCount=0;
			while (chance>0)
			{
				if ( Random.Range(0f,100f) < chance) 
				{
					Heart h = Instantiate(_heartPrefab) as Heart;
					Vector3 heartOffset = (Vector3)(Character.FeetOffset);
					heartOffset.y = -heartOffset.y;
					// heartCount gives each new heart a 1-based index within this drop.
					h.Create(transform.position + heartOffset, ++heartCount);
				}
				chance -= 100.0f;
			}
		}
		Room room = (Services.World.ActiveRoom as Room);
		// Unless a boss spawned it, the enemy sends a sparkle from its body to each portal object
		// while the room's monster triggers are not all on, and the room then rechecks its monster
		// doors.
		if (!(SpawnedByBoss) && !room.MonsterTriggerGroup.IsAllTriggersOn) {
			foreach (GameObject i in room.MonsterTriggerGroup.PortalObjects) {
				Services.SparkleManager.CreateSingle(Character.Collider.UnityCenter, i.transform.position + new Vector3(0.5f, -0.5f), true);
			}
		}
		room.CheckMonsterDoors();
	}
	
	protected virtual void PostDeathEffect() {
		// Only boss-spawned enemies remove themselves: they leave the update loop and are
		// destroyed two seconds later.
		if (SpawnedByBoss) {
			PreExitBegin();
			Destroy(gameObject, 2.0f);
		}
	}
	
	protected virtual IEnumerator NormalDieEffect() {
		Services.AudioManager.PlayOneShot(_deathSounds, (Vector2)transform.position, AudioManager.AudioLayer.World);
		// The death sound plays at once, the particles appear after DieParticleDelay, and OnDied
		// follows DeathDelay later.
		yield return Core.Utility.Coroutines.WaitForTime(Data.DieParticleDelay);
		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyDie", transform);
		Vector3 position = particles.position;
		position += (Vector3)(Data.DeathEffectOffset);
		particles.position = position;
		yield return Core.Utility.Coroutines.WaitForTime(Data.DeathDelay);
		OnDied();
	}
	
	protected virtual IEnumerator FlyDieEffect() {
		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyFlySmoke");
		Vector2 startPosition = Position2D.Position;
		
		Position2D.Set2DPosition(particles, startPosition, Constants.DepthOrder.EnemyFlySmokeParticle);
		 
		yield return Core.Utility.Coroutines.DoActionForTime(Data.FlyTime, delegate(float t) {
			// The enemy and its smoke move along negative y by t times FlyDistance, while the
			// smoke keeps the depth set above.
			Vector2 dest = new Vector2(startPosition.x, startPosition.y - t * Data.FlyDistance);
			Position2D.Position = dest;
			Position2D.Set2DPositionNoDepthChange(particles, dest);
			
		});
		
		// Emitters stop and their object is destroyed after the longest particle lifetime, so
		// particles already emitted can finish.
		ParticleEmitter[] emitters = particles.GetComponentsInChildren<ParticleEmitter>();
		float highestTTL = 0.0f;
		foreach (var emitter in emitters) {
			emitter.emit = false;
			highestTTL = Mathf.Max(highestTTL, emitter.maxEnergy);
		}
		
		Destroy(particles.gameObject, highestTTL);
		OnDied();
	}
	
	protected virtual IEnumerator MeltDieEffect() {
		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", transform);
		Position2D.Set2DPosition(particles, Position2D.Position + Data.MeltOffset,  Constants.DepthOrder.EnemyFlySmokeParticle);
		Services.CameraEffects.Impact(Data.DeathShakeStrength, Data.DeathShakeNegation);
		
		yield return Core.Utility.Coroutines.WaitForTime(Data.DeathDelay);
		OnDied();
	}

	#region IRoomObject Implementation

	public virtual void CreateVisuals (Point tilePosition, IRoom owningRoom) {
		Position2D.TilePosition = tilePosition;
	}
	public virtual void DestroyVisuals (IRoom owningRoom) {}

	#endregion

	#region IRoomObjectTransitions Implementation

	public virtual void EnterTransitionBegin () {}
	public virtual void EnterTransitionTick (float f) {}
	public virtual void EnterTransitionEnd () {
		// The flag keeps repeated transition ends from adding the enemy or its Character to
		// UpdateManager twice.
		if (!isInUpdateManager) {
			UpdateManager.Add(this);
			UpdateManager.Add(Character);
			isInUpdateManager = true;
		}
	}

	public virtual void PreExitBegin () {
		if (isInUpdateManager) {
			UpdateManager.Remove(this);
			UpdateManager.Remove(Character);
			isInUpdateManager = false;
		}
		// Leaving the room also stops any death effect and, for a living enemy, plays the vanish
		// smoke.
		Stop();
		if (IsFrozen) {
			Thaw();
		}
	}
	public void PreExitTick (float f) {}
	public void PreExitEnd () {}

	public virtual void ExitTransitionBegin () {}
	public virtual void ExitTransitionTick (float f) {}
	public virtual void ExitTransitionEnd () {}

	#endregion

	public GameObject GameObject {
		get { return gameObject; }
	}

	#region ISparkleObject Implementation

	public virtual Vector3 SparklePosition {
		get { return Character.Collider.UnityCenter; }
	}

	#endregion

	#endregion
	/// <summary>
	/// Selects which effect coroutine OnDeath starts.
	/// </summary>
	enum DeathReason {
		Normal,
		Launch,
		Melt
	}
}
