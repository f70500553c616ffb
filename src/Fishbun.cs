/*
 * A grid-walking enemy that idles for one to two seconds, then moves one tile in a chosen
 * direction over several frames and repeats. Move is a frame-by-frame state machine driven by
 * numSteps, and the _reserver collider is kept on the destination tile while a step is in
 * progress. Freezing pauses Move and the walk sound and removes the LivingBody tag so touching the
 * player stops hurting; thawing undoes these. Burning a frozen Fishbun melts it, and each death
 * effect ends by hiding the sprite and calling PostDeathEffect.
 */
using System;
using Core;
using Core.ConstantTypes;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using System.Collections;
using Coroutines;
using World;
using World.Settings;

public class Fishbun : Enemy {
	
	#region Unity Fields
	
	/// <summary>
	/// Collider kept at the tile being moved into; it is tagged with Character and registered only
	/// while spawned.
	/// </summary>
	[SerializeField]
	RectCollider _reserver;

	[SerializeField]
	AudioSource[] _movesInsideSounds;
	[SerializeField]
	AudioSource[] _movesOutsideSounds;
	[SerializeField]
	AudioSource[] _movesVoiceSounds;

	#endregion
	#region Member Fields
	
	ICoroutineID moveCoroutine;
	/// <summary>
	/// The last chosen direction; it builds animation names such as "Idle" or "Frozen" followed by
	/// the direction.
	/// </summary>
	Direction direction;
	/// <summary>
	/// Set by OnTeleport so Move restarts from the new position instead of finishing a stale step.
	/// </summary>
	bool teleported;
	/// <summary>
	/// Rest position of the sprite; the freeze shake offsets from it.
	/// </summary>
	Vector2 originalSpriteLocalPosition;
	AudioSource moveSound;
	SpriteAnimation sprite;
	string currentAnimation;
	/// <summary>
	/// A paused AudioSource reports not playing, so this flag keeps LateTick from destroying a
	/// paused walk sound.
	/// </summary>
	bool pausedMoveSound;

	#endregion
	#region Overriden Properties
	
	public override ObjectType Type {
		get { return ObjectType.Fishbun; }
	}
	public override int UpdateOrder {
		get { return Core.Constants.UpdateOrder.Turnip; }
	}
	public override int StartOrder {
		get { return Core.Constants.StartupOrder.Turnip; }
	}

	#endregion
	
	#region Properties
	
	public Vector2 Position {
		get { return Position2D.Position; }
		set { Position2D.Position = value; }
	}

	public override SpriteAnimation Sprite {
		get { return sprite; }
	}
	
	#endregion

	#region Overriden Methods

	public override void CreateVisuals (Point tilePosition, World.Interfaces.IRoom owningRoom) {
		base.CreateVisuals(tilePosition, owningRoom);
		sprite = Services.AnimationManager.CreateAnimation("Fishbun", transform);
		// CreateVisuals must run before Initialize, since Initialize reads the sprite and Spawn
		// reads the Data set here.
		Set(Constants.Fishbun, sprite.GameObject, true);
	}
	
	public override void Initialize() {
		base.Initialize();
		originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
	}
	public override void Cleanup() {
		base.Cleanup();
		sprite.Destroy();
	}

	protected override void OnSpawn() {
		base.OnSpawn();
		pausedMoveSound = false;
		_reserver.Register();
		_reserver.Tag = Character;
		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

		Character.BurnedCallback += OnBurned;
	}
	protected override void OnDespawn() {
		base.OnDespawn();
		_reserver.Tag = null;
		_reserver.Unregister();
		moveCoroutine.Stop();
		moveCoroutine = null;

		Character.BurnedCallback -= OnBurned;
	}
	public override void Stop() {
		base.Stop();
		sprite.Visible = false;
		moveCoroutine.Stop();
		moveCoroutine = null;
	}

	#region Custom methods

	/// <summary>
	/// numSteps 0 means idle, -1 means choose the next tile, and a positive value is the number of
	/// frames left in the current step.
	/// </summary>
	IEnumerator Move() {
		direction = Direction.Down;
		Direction newDirection = (Direction)UnityEngine.Random.Range(0, 3);
		Vector2 newPosition = Position;
		Vector2 step = Vector2.zero;
		int numSteps = 0;
		teleported = false;
		while (true) {
			if (teleported) {
				newPosition = Position;
				numSteps = 0;
				teleported = false;
			}
			if (numSteps == 0) {
				sprite.Play(currentAnimation = "Idle" + direction.ToString());
				// Idle time is a random 1 to 2 seconds, counted down by frame time.
				float counter = UnityEngine.Random.Range(1.0f, 2.0f);
				while ((counter -= Core.Constants.Elapsed) > 0) {
					yield return null;
				}
				numSteps = -1;
			} else if (numSteps == -1) {
				// Snaps to the exact tile so rounding in the frame steps does not build up.
				Position = newPosition;
				_reserver.Position = newPosition;
				if (IsFrozen) {
					yield return null;
					continue;
				}
				// There is a one in three chance of trying a new direction; otherwise the previous
				// one is tried first.
				if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.33f) {
					newDirection = (Direction)UnityEngine.Random.Range(0, 3);
				}
				int loopCounter = 0;
				bool blocked = false;
				// The player is ignored during this test only, so standing next to it does not block
				// the choice; the tag is restored right after, on every path out of the loop.
				Character.Collider.CollidesWithTags &= ~CollisionTags.PlayerBody;
				// Tries the current direction and then turns through the others, wrapping below
				// zero to 3; after four failed tries it waits a frame and chooses again.
				while (!CollisionManager.CanColliderBeHere(Character.Collider, Position + Core.Utility.Position.GetVectorFromDirection(newDirection))) {
					if ((--newDirection) < 0) {
						newDirection = (Direction)3;
					}
					if (++loopCounter == 4) {
						blocked = true;
						break;
					}
				}
				Character.Collider.CollidesWithTags |= CollisionTags.PlayerBody;
				if (blocked) {
					yield return null;
					continue;
				}
				direction = newDirection;
				newPosition = Position + Core.Utility.Position.GetVectorFromDirection(direction);
				_reserver.Position = newPosition;
				// Example: MoveSpeed 4 and frame time 1/60 give a step of about 0.067, so numSteps
				// rounds to 15 frames for one tile.
				step = (newPosition - Position).normalized * Data.MoveSpeed * Core.Constants.Elapsed;
				numSteps = Mathf.RoundToInt(1.0f / step.magnitude);
				sprite.Play(currentAnimation = "Walk" + direction.ToString());
				// In the tutorial zone the walk sound is kept in moveSound so LateTick can destroy
				// it later; elsewhere it is a one-shot sound.
				if (ProgressionTracker.CurrentZone == "TUTORIAL") {
					moveSound = Services.AudioManager.Play(_movesInsideSounds, transform.position, AudioManager.AudioLayer.World);
				} else {
					Services.AudioManager.PlayOneShot(_movesOutsideSounds, transform.position, AudioManager.AudioLayer.World);
				}
				// One move in four also plays a voice sound, which replaces the kept moveSound
				// reference.
				if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.25f) {
					moveSound = Services.AudioManager.Play(_movesVoiceSounds, transform.position, AudioManager.AudioLayer.World);
				}
			} else {
				--numSteps;
				Position += step;
				_reserver.Position = newPosition;
			}
			yield return null;
		}
	}

	public override void LateTick () {
		base.LateTick();
		// Destroys the kept sound object once it has finished, unless it was paused by a freeze.
		if (moveSound != null && !pausedMoveSound && !moveSound.isPlaying) {
			Destroy(moveSound.gameObject);
			moveSound = null;
		}
	}

	public override void OnTeleport () {
		base.OnTeleport();
		teleported = true;
	}

	protected override void OnFreeze() {
		base.OnFreeze();
		if (moveSound != null && moveSound.isPlaying) {
			moveSound.Pause();
			pausedMoveSound = true;
		}
		moveCoroutine.Pause();
		sprite.Play("Frozen" + direction.ToString());
		// Without LivingBody, OnBodyCollision no longer deals bump damage to the player while
		// frozen.
		Character.Collider.CollisionTags &= ~CollisionTags.LivingBody;
	}
	
	protected override void OnThaw() {
		base.OnThaw();
		if (pausedMoveSound) {
			moveSound.Play();
			pausedMoveSound = false;
		}
		if (moveCoroutine != null) {
			moveCoroutine.Resume();
		}
		// Resumes the idle or walk animation the Frozen animation replaced; it is empty only if
		// Move never played one.
		if (!string.IsNullOrEmpty(currentAnimation)) {
			sprite.Play(currentAnimation);
		}
		Character.Collider.CollisionTags |= CollisionTags.LivingBody;
	}
	
	public override void Launch() {
		base.Launch();
		sprite.Play("Launched");
	}
	
	protected override void OnFreezeShake(Vector2 vector) {
		base.OnFreezeShake(vector);
		sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
	}
	
	protected override void OnBodyCollision(RectCollider self, RectCollider other) {
		base.OnBodyCollision(self, other);
		// Bump damage needs this enemy to be living and unfrozen and the other collider to be the
		// player's body, and it knocks the player away from the enemy.
		if ((self.CollisionTags & CollisionTags.LivingBody) != 0 && (other.CollisionTags & CollisionTags.PlayerBody) != 0) {
			Vector2 knockForce = (other.Center - self.Center).normalized * Constants.Turnip.KnockBackForce;
			Services.Player.Character.TakeDamage(Constants.Turnip.Damage, knockForce, DamageType.Bump);
		}
		if ((other.CollisionTags & CollisionTags.MeleeWeapon) != 0 && other.transform.parent.GetComponent<Bomb>() != null) {
			Core.Direction direction = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
			Character.TakeDamage(Constants.Bomb.EnemyDamage, Core.Utility.Position.GetVectorFromDirection(direction) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
		}
	}
	
	protected override void OnDeath() {
		base.OnDeath();
		moveCoroutine.Stop();
	}
	
	protected override void OnDied() {
		base.OnDied();
	}
	
	protected override IEnumerator NormalDieEffect() {
		Character.ShadowSprite.Visible = false;
		sprite.Play("Explode");
		// The explode animation started above plays while the base death sequence runs; the sprite
		// is made clear only after both have finished.
		yield return base.NormalDieEffect();
		while (!sprite.IsDone) {
			yield return null;
		}
		sprite.Color = Color.clear;
		PostDeathEffect();
	}
	
	protected override IEnumerator FlyDieEffect() {
		sprite.Paused = true;
		yield return base.FlyDieEffect();
		PostDeathEffect();
	}
	
	protected override IEnumerator MeltDieEffect() {
		sprite.Visible = false;
		yield return base.MeltDieEffect();
		PostDeathEffect();
	}

	/// <summary>
	/// Returns true only when the burn melted a frozen Fishbun.
	/// </summary>
	private bool OnBurned() {
		if (IsFrozen) {
			Melt();
			return true;
		}
		return false;
	}

	#endregion

	#endregion
}
