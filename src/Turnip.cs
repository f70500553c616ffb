/*
 * Drives a spinning enemy that travels one step at a time in a straight line and turns whenever
 * its collider can't fit at the next position, pushing pushables and activating crystals it bumps
 * on the way. Move runs as a coroutine from spawn to despawn while a reserver collider sits on the
 * target of each step. Freezing pauses the coroutine, the loop sound and the attack's player
 * damage; thawing restores them, and burning while frozen melts the turnip. Contact with the
 * player deals damage, and bomb contact on either collider damages the turnip.
 */
using Core;
using Coroutines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Collision = Core.Collision;

public class Turnip : Enemy
{
	// Consts

	private const Collision.CollisionTags _pushes = (Collision.CollisionTags)17563744;
	// Serialized Fields

	[SerializeField]
	private Collision.RectCollider _attackCollider;

	/// <summary>
	/// Kept on the target position of the current step each frame and tagged with Character while
	/// spawned.
	/// </summary>
	[SerializeField]
	private Collision.RectCollider _reserver;

	[SerializeField]
	private AudioSource[] _hitWallSound;

	[SerializeField]
	private AudioSource[] _spinningSound;
	// Members

	private ICoroutineID moveCoroutine;
	private Direction direction;
	/// <summary>
	/// Set by OnTeleport and cleared by Move, which then drops the step in progress.
	/// </summary>
	private bool teleported;

	/// <summary>
	/// Captured in Initialize; freeze shakes offset the sprite from this point so repeated shakes
	/// never drift.
	/// </summary>
	Vector2 originalSpriteLocalPosition;
	private SpriteAnimation sprite;
	private AudioSource loopSound;
	// Properties

	public override World.ObjectType Type { get { return World.ObjectType.Turnip; } }

	public override int UpdateOrder { get { return Constants.UpdateOrder.Turnip; } }

	public override int StartOrder { get { return Constants.StartupOrder.Turnip; } }

	public Vector2 Position
	{
		get { return Position2D.Position; }
		set { Position2D.Position = value; }
	}

	// Methods

	public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		this.sprite = Services.AnimationManager.CreateAnimation("Turnip", transform);
		this.Set(Constants.Turnip, sprite.GameObject, true);
	}

	public override void Initialize()
	{
		base.Initialize();

		// Read after CreateVisuals has built the sprite, so this is its resting offset.
		originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
	}

	public override void Cleanup()
	{
		base.Cleanup();

		sprite.Destroy();
		Object.Destroy(loopSound);
	}

	protected override void OnSpawn()
	{
		base.OnSpawn();

		// Colliders, tags and callbacks set here on every spawn are undone in the same order by
		// OnDespawn.
		_attackCollider.Register();
		_attackCollider.CollisionCallback += OnCollisionAttack;
		_attackCollider.Tag = Character;
		_reserver.Register();
		_reserver.Tag = Character;

		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

		// The burn callback lets a frozen turnip melt; see OnBurned.
		Character.BurnedCallback += OnBurned;
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();

		_attackCollider.Tag = null;
		_attackCollider.CollisionCallback -= OnCollisionAttack;
		_attackCollider.Unregister();
		_reserver.Tag = null;
		_reserver.Unregister();

		moveCoroutine.Stop();
		moveCoroutine = null;

		Character.BurnedCallback -= OnBurned;

		// loopSound exists only once Move has started.
		if(loopSound != null)
		{
			loopSound.Stop();
			Object.Destroy(loopSound);
		}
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

		// Every tick passes the collider center to cutscene trigger 8.
		Services.CutsceneManager.Trigger(8, Character.Collider.Center);
	}

	#region Move

	private IEnumerator Move()
	{
		// Play move animation
		sprite.Play("Spin");

		// Start from a fresh position
		direction = Direction.LEFT;

		// For checking crystal collisions
		List<Collision.RectCollider> collisions = new List<Collision.RectCollider>(5);
		Vector2 newPosition = Position;
		Vector2 step = Vector2.zero;
		int numSteps = 0;
		// Cleared at the start so a teleport from a previous spawn is not applied.
		teleported = false;

		loopSound = Services.AudioManager.Play(_spinningSound, transform.position, AudioManager.AudioLayer.World);
		loopSound.transform.parent = transform;
		loopSound.transform.localPosition = Vector3.zero;

		while (true)
		{
			if (IsFrozen)
			{
				yield return null;
				continue;
			}
			else
			{
				// Just teleported
				if (teleported)
				{
					// After a teleport, the new position becomes the start of a fresh step,
					// dropping the leftover increments and the old target.
					newPosition = Position;
					numSteps = 0;
					teleported = false;
				}

				// Ready to start a new step?
				if (numSteps == 0)
				{
					// Snaps to the finished target and moves the reserver onto it before searching
					// for the next move.
					Position = newPosition;
					_reserver.Position = newPosition;
					int loopCounter = 0;
					// The list is passed to CanColliderBeHere and read afterwards, so it is
					// emptied at the start of each step.
					collisions.Clear();
					bool didTurn = false;
					bool stuck = false;

					// Check to see if you should turn the other way
					while (!Collision.CollisionManager.CanColliderBeHere(Character.Collider, Position + Core.Utility.Position.GetVectorFromDirection(direction), false, collisions))
					{
						didTurn = true;

						// Check for collidable crystals
						foreach (Collision.RectCollider collider in collisions)
						{
							// Any tag inside the _pushes mask counts; a Pushable is pushed along
							// the blocked heading before the turnip turns.
							if ((collider.CollisionTags & _pushes) != 0)
							{
								Pushable pushable = collider.Tag as Pushable;
								if (pushable != null)
								{
									pushable.Push(direction);
								}
							}

							// A Block-tagged collider whose Tag is a Crystal is activated.
							if (collider.CollisionTags.HasFlag(Collision.CollisionTags.Block))
							{
								Crystal crystal = collider.Tag as Crystal;
								if (crystal != null)
								{
									crystal.Activate();
								}
							}
						}

						// Find a new direction to go
						if (--direction < 0)
						{
							// Decrementing below zero wraps to COUNT - 1.
							direction = Direction.COUNT - 1;
						}

						// Four blocked attempts in one search mark the turnip as stuck.
						if (++loopCounter == 4)
						{
							stuck = true;
							break;
						}
					}

					// Can't move in any direction, wait for the next frame
					if (stuck)
					{
						// numSteps stays zero, so the next unfrozen frame retries the whole search
						// from the current heading.
						yield return null;
						continue;
					}

					if (didTurn)
					{
						// Any turn plays the wall-hit sound.
						Services.AudioManager.PlayOneShot(_hitWallSound, transform.position, AudioManager.AudioLayer.World);
					}

					// Calculate the first step
					newPosition = Position + Core.Utility.Position.GetVectorFromDirection(direction);
					step = (newPosition - Position).normalized * Data.MoveSpeed * Constants.Elapsed;
					// Rounded rather than floored: a step length of 0.15 gives 1 / 0.15 ≈ 6.67, or
					// 7 frames; the snap at the next step start settles any overshoot or shortfall
					// at newPosition.
					numSteps = Mathf.RoundToInt(1 / step.magnitude);
					// Reserves the target of the new step.
					_reserver.Position = newPosition;
				}
				else // This is a continuing step from the last frame
				{
					numSteps--;
					Position += step;
					// The reserver stays on the target during every increment.
					_reserver.Position = newPosition;

					if (loopSound != null)
					{
						// The loop sound's position is converted only on frames that continue a
						// step.
						loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
					}
				}

				yield return null;
			}
		}
	}

	#endregion

	#region Collision

	public override void LateTick()
	{
		base.LateTick();
	}
	#endregion

	public override void OnTeleport()
	{
		base.OnTeleport();
		// Move reads the flag on its next unfrozen frame.
		teleported = true;
	}


	// Actions

	protected override void OnFreeze()
	{
		base.OnFreeze();

		// Pauses sound and movement, then removes the Character tag so OnCollisionAttack's
		// player-damage check fails while frozen.
		loopSound.Pause();

		moveCoroutine.Pause();

		_attackCollider.CollisionTags &= ~Collision.CollisionTags.Character;

		sprite.Play("Frozen");

	}

	protected override void OnThaw()
	{
		base.OnThaw();
		loopSound.Play();

		// The handle is null after Stop or OnDespawn, so movement is resumed only if it still
		// exists.
		if(moveCoroutine != null)
		{
			moveCoroutine.Resume();
		}

		// Restoring the Character tag lets the attack collider damage the player again.
		_attackCollider.CollisionTags |= Collision.CollisionTags.Character;

		sprite.Play("Spin");

		loopSound.Play();
	}

	protected override void OnFreezeShake(Vector2 vector)
	{
		base.OnFreezeShake(vector);
		// Each shake sets an absolute offset from the captured resting position instead of adding
		// to the current one.
		sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
	}

	private void OnCollisionAttack(Collision.RectCollider self, Collision.RectCollider other)
	{
		// Both tags are required: the attack collider must still carry Character, and the other
		// collider must carry Player.
		if (self.CollisionTags.HasFlag(Collision.CollisionTags.Character) && other.CollisionTags.HasFlag(Collision.CollisionTags.Player))
		{
			// Calculate knockback
			Vector2 knockback = (other.Center - self.Center).normalized * Constants.Turnip.KnockBackForce;

			Services.Player.Character.TakeDamage(Constants.Turnip.Damage, knockback, DamageType.Bump);
		}

		// Needs the Bomb tag plus a Bomb component on the other collider's parent; the knockback
		// is snapped to the general direction of the vector between the two centers.
		if (other.CollisionTags.HasFlag(Collision.CollisionTags.Bomb) && other.transform.parent.GetComponent<Bomb>() != null)
		{
			// Calculate knockback
			Direction knockDirection = Core.Utility.Position.GeneralDirectionFromVector(other.Center - self.Center);

			Character.TakeDamage(Constants.Bomb.EnemyDamage, Core.Utility.Position.GetVectorFromDirection(knockDirection) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
		}
	}

	protected override void OnBodyCollision(Collision.RectCollider self, Collision.RectCollider other)
	{
		if (other.CollisionTags.HasFlag(Collision.CollisionTags.Bomb))
		{
			if (other.transform.parent.GetComponent<Bomb>() != null)
			{
				// Calculate knockback
				Direction knockDirection = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
				Character.TakeDamage(Constants.Bomb.EnemyDamage, Core.Utility.Position.GetVectorFromDirection(knockDirection) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
			}
		}
		else if (other.CollisionTags.HasFlag(Collision.CollisionTags.Freezable))
		{
			// Touching a Freezable-tagged collider freezes the turnip.
			Freeze();
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		// Ends movement as soon as death begins.
		moveCoroutine.Stop();
	}

	protected override IEnumerator NormalDieEffect()
	{
		Character.ShadowSprite.Visible = false;

		//Play the animation
		sprite.Play("Death");

		// The sprite is pushed back one unit in z before the base effect runs, and is sorted at
		// the dead-enemy depth after it finishes.
		sprite.GameObject.transform.localPosition += new Vector3(0, 0, 1);
		yield return base.NormalDieEffect();

		Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
	}

	protected override IEnumerator FlyDieEffect()
	{
		// This is not an iterator, so Paused is set as soon as the effect is requested and the
		// base enumerator is returned unchanged.
		sprite.Paused = true;
		return base.FlyDieEffect();
	}

	protected override IEnumerator MeltDieEffect()
	{
		sprite.Visible = false;
		return base.MeltDieEffect();
	}

	#region Bombable
	/// <summary>
	/// Returns true when the burn melted a frozen turnip, and false, with no effect, otherwise.
	/// </summary>
	bool OnBurned()
	{
		if(IsFrozen)
		{
			Melt();
			return true;
		}

		return false;
	}
	#endregion

}
