using Core;
using Core.Collision;
using Core.ConstantTypes;
using Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using World.Interfaces;
using World;
using World.Rooms;

/// <summary>
/// Base class for blue Richie Jennys.
/// </summary>
public class JennyRichBlue : Enemy
{
	/// <summary>
	/// Object to spawn when the Jenny fires a laser.
	/// </summary>
	[SerializeField]
	private Laser _laserPrefab;

	/// <summary>
	/// Played looped while the Jenny charges; the returned source is kept in loopSound so it can be
	/// destroyed when the attack ends, on freeze or on despawn.
	/// </summary>
	[SerializeField]
	private AudioSource[] _chargeSounds;

	[SerializeField]
	private AudioSource[] _dizzySounds;

	[SerializeField]
	private AudioSource[] _shootsSounds;

	[SerializeField]
	private AudioSource[] _startsChargingSounds;

	// Move coroutine
	private Coroutines.ICoroutineID moveCoroutine;

	// Current move direction
	private Direction moveDirection;

	/// <summary>
	/// Can the Jenny move?
	/// </summary>
	private bool CanMove { get { return !Character.IsKnocked && !IsAttacking; } }

	/// <summary>
	/// The local position of the animator object, before Freeze() caused it to shake.
	/// </summary>
	private Vector2 originalAnimatorLocalPosition;

	/// <summary>
	/// Cooldown time before he can attack again.
	/// </summary>
	private float attackCooldown;

	/// <summary>
	/// Set by OnFreeze so a running Attack() can see the freeze and abandon the rest of its bursts;
	/// Attack() clears it again at start and when it bails out.
	/// </summary>
	private bool wasFrozen;

	/// <summary>
	/// Toggled once per burst and never reset, so the 45 degree rotation alternates across bursts
	/// and also carries over from one attack to the next.
	/// </summary>
	private bool shootMode;

	/// <summary>
	/// Only one looped sound lives at a time; every path that starts a new one or ends the state
	/// destroys the previous one first.
	/// </summary>
	private AudioSource loopSound;

	/// <summary>
	/// Jenny animator class.
	/// </summary>
	public JennyAnimator Animator { get; private set; }

	/// <summary>
	/// Is the Jenny attacking the player?
	/// </summary>
	public bool IsAttacking { get; private set; }

	public override int UpdateOrder { get { return Constants.UpdateOrder.Jenny; } }

	public override int StartOrder { get { return Constants.StartupOrder.Jenny; } }

	public override ObjectType Type { get { return ObjectType.RichBlueJenny; } }

	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		Animator = new JennyAnimator();
		Animator.Create("JennyRichBlue", transform);

		Set(Constants.JennyRichBlue, Animator.GameObject, false);
	}

	public override void Initialize()
	{
		base.Initialize();

		originalAnimatorLocalPosition = Animator.GameObject.transform.localPosition;
	}

	public override void Cleanup()
	{
		base.Cleanup();

		Animator.Destroy();
	}

	protected override void OnSpawn()
	{
		base.OnSpawn();

		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

		IsAttacking = false;
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();

		// Stop() also stops and nulls the coroutine, so despawning after Stop() would call Stop on
		// null here.
		moveCoroutine.Stop();
		moveCoroutine = null;

		if (loopSound != null)
			UnityEngine.Object.Destroy(loopSound.gameObject);
	}

	public override void Stop()
	{
		base.Stop();
		Animator.IsVisible = false;
		moveCoroutine.Stop();
		moveCoroutine = null;
	}

	public override void Tick()
	{
		base.Tick();

		Services.CutsceneManager.Trigger(Cutscene.JennyRichClose, Character.Collider.Center);
	}

	/// <summary>
	/// Move the Jenny around.
	/// </summary>
	/// <returns>Coroutine.</returns>
	private IEnumerator Move()
	{
		Animator.Play();
		Character.IsVisible = true;

		float moveTime = 0f;
		bool wasBlocked = false;

		// The first attack waits a full cooldown after spawning instead of firing at once.
		attackCooldown = Constants.JennyRichBlue.AttackCooldown;

		while (true)
		{
			Animator.State = JennyAnimation.Walk;

			// Decide on new move direction
			moveDirection = FindNewWalkDirection(wasBlocked);
			Animator.LookDirection = moveDirection;

			// Decide on new move time
			moveTime = GetNewMoveTime();
			wasBlocked = false;

			// Move for a while
			while (moveTime > 0f)
			{
				// Update movement time
				moveTime -= Constants.Elapsed;

				// Stop if we can't move anymore
				if (!CanMove)
					break;

				// Disable player collision if the player is invincible
				CollisionTags oldTags = Character.Collider.CollidesWithTags;
				// The player tag is only masked for this one Move call and restored on both paths
				// below, so an invincible player can be walked through without changing the
				// collider for good.
				if (Services.Player.Character.IsInvincible)
				{
					Character.Collider.CollidesWithTags &= ~CollisionTags.Player;
				}

				// Stop moving if there is a wall or something in the way.
				if (!Character.Move(moveDirection))
				{
					wasBlocked = true;
					Character.Collider.CollidesWithTags = oldTags;
					break;
				}

				Character.Collider.CollidesWithTags = oldTags;

				// Attack if it's time to
				if (attackCooldown < 0f)
				{
					// The movement coroutine waits for the whole attack and the dizzy spell; the
					// Jenny does not walk while either runs.
					yield return Attack();
					// An attack broken off by a freeze leaves the charge loop playing, so it is
					// cleared here before Confused() replaces loopSound.
					if (loopSound != null)
						UnityEngine.Object.Destroy(loopSound.gameObject);

					yield return Confused();
				}
				else
				{
					attackCooldown -= Constants.Elapsed;
				}

				yield return null;
			}

			// Waiting while knocked back
			if (Character.IsKnocked)
			{
				while (Character.IsKnocked)
				{
					yield return null;
				}
			}
			else
			{
				yield return null;
			}
		} // while
	}

	/// <summary>
	/// Attack the player.
	/// </summary>
	/// <returns></returns>
	private IEnumerator Attack()
	{
		loopSound = Services.AudioManager.Play(_chargeSounds, transform.position, AudioManager.AudioLayer.World);
		Services.AudioManager.PlayOneShot(_startsChargingSounds, transform.position, AudioManager.AudioLayer.World);

		// Clears any freeze flag left over from a freeze that happened outside an attack, so that
		// old freeze does not cancel this attack.
		wasFrozen = false;

		moveDirection = Position.GeneralDirectionFromVector(Services.Player.Character.Center - Character.Center);
		Animator.LookDirection = moveDirection;
		Animator.State = JennyAnimation.Attack;

		float animationLength = Animator.GetCurrentAnimationSettings().Length;
		float counter = 0f;
		// Gives 1 to 4 bursts. For example, Range returning 10 gives 10 % 4 + 1 = 3 bursts.
		int burstCount = (UnityEngine.Random.Range(0, int.MaxValue) % 4) + 1;

		// Wait for animation to be charged
		while ((counter += Constants.Elapsed) < animationLength)
		{
			if (wasFrozen)
			{
				wasFrozen = false;
				// A freeze skips the cooldown reset below, so attackCooldown stays negative and
				// the Jenny attacks again on its next movement step after thawing.
				yield break;
			}

			yield return null;
		}

		for (int k = 0; k < burstCount; ++k)
		{
			shootMode = !shootMode;

			counter = 0;

			// Wait for animation to be charged
			while ((counter += Constants.Elapsed) < animationLength)
			{
				if (wasFrozen)
				{
					wasFrozen = false;
					yield break;
				}

				yield return null;
			}

			// Spawn 4 evenly spaced lasers, rotated by 45 degrees on every other burst
			for (int i = 0; i < 4; ++i)
			{
				var laser = UnityEngine.Object.Instantiate(_laserPrefab) as Laser;
				// Angles 0, 90, 180 and 270 degrees; with shootMode they become 45, 135, 225 and
				// 315.
				float angle = (2f * (float)Math.PI * i) / 4f;
				if (shootMode)
					angle += (float)Math.PI / 4f;

				Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
				laser.Fire(direction, Character.Collider.Center);
				Services.AudioManager.PlayOneShot(_shootsSounds, transform.position, AudioManager.AudioLayer.World);
			}


			// Wait for animation to be charged
			counter = 0;
			while ((counter += Constants.Elapsed) < animationLength)
			{
				if (wasFrozen)
				{
					wasFrozen = false;
					yield break;
				}

				yield return null;
			}

			yield return null;
		}

		attackCooldown = Constants.JennyRichBlue.AttackCooldown;
		IsAttacking = false;
		Animator.State = JennyAnimation.Walk;
	}

	private IEnumerator Confused()
	{
		loopSound = Services.AudioManager.Play(_dizzySounds, transform.position, AudioManager.AudioLayer.World);
		Animator.State = JennyAnimation.Special;
		// The dizzy spell lasts a random 1 to 2 seconds.
		float counter = 1f + UnityEngine.Random.Range(0f, 1f) * 1f;
		float startVolume = loopSound.volume;
		while( counter > 0f )
		{
			counter -= Constants.Elapsed;
			if( counter < 0.3f && loopSound != null )
			{
				// Fades the loop out over the last 0.3 seconds. For example, with 0.15 s left the
				// volume is half of startVolume.
				loopSound.volume = Misc.LinearStep(0f, startVolume, counter / 0.3f);
			}
			yield return null;
		}
		Animator.State = JennyAnimation.Walk;
		// loopSound is not nulled here; later null checks rely on Unity treating a destroyed
		// object as null.
		if (loopSound != null)
			UnityEngine.Object.Destroy(loopSound.gameObject);
	}

	/// <summary>
	/// Return a new walk time.
	/// </summary>
	/// <returns>Walk time in seconds.</returns>
	private float GetNewMoveTime()
	{
		return UnityEngine.Random.Range(
			Constants.JennyRichBlue.MinWalkTime,
			Constants.JennyRichBlue.MaxWalkTime);
	}

	/// <summary>
	/// Find a new walk direction, avoid a wall.
	/// </summary>
	/// <param name="wasBlocked">Was the Jenny blocked by a wall? Try another direction.</param>
	/// <returns>New direction.</returns>
	private Direction FindNewWalkDirection(bool wasBlocked)
	{
		// A random starting side keeps the search from always favouring the same direction when
		// several are free.
		int offset = UnityEngine.Random.Range(0, 4);

		for (int i = 0; i < 4; ++i)
		{
			int dir = (offset + i) % 4;

			if (wasBlocked && dir == (int)moveDirection)
				continue;

			Vector2 move = Position.GetVectorFromDirection((Direction)dir) * 
							(Constants.JennyRichBlue.MoveSpeed * Constants.Elapsed);
			Vector2 target = Position2D.Position + move;

			if (CollisionManager.CanColliderBeHere(Character.Collider, target))
				return (Direction) dir;
		}

		// When every direction is blocked, a random one is returned even if it is blocked; Move
		// then breaks out at once and tries again on the next loop.
		return (Direction)UnityEngine.Random.Range(0, 4);
	}

	/// <summary>
	/// Find the direction the player is in compared to this Jenny.
	/// </summary>
	/// <returns>Direction towards the player.</returns>
	private Direction GetPlayerDirection()
	{
		Vector2 direction = Services.Player.Character.Center - Character.Center;

		if (Math.Abs(direction.x) > Math.Abs(direction.y))
		{
			if (direction.x > 0f)
				return Direction.East;
			else
				return Direction.West;
		}
		else
		{
			if (direction.y > 0f)
				return Direction.South;
			else
				return Direction.North;
		}
	}

	protected override void OnBodyCollision(RectCollider self, RectCollider other)
	{
		base.OnBodyCollision(self, other);

		if (!IsFrozen)
		{
			if ((other.CollisionTags & CollisionTags.Player) != 0 && !IsAttacking && !Character.IsKnocked)
			{
				// If the Jenny touches the player, do damage and knock him back
				Vector2 knockBack = (other.Center - self.Center).normalized 
									* Constants.Titan.KnockBackForce;

				Services.Player.Character.TakeDamage(Constants.JennyRichBlue.Damage,
														knockBack, DamageType.Bump);
			}
		}
	}

	protected override void OnFreeze()
	{
		base.OnFreeze();

		Animator.State = JennyAnimation.Frozen;
		moveCoroutine.Pause();
		// Lets a running Attack() stop at its next frame once the coroutine is resumed after
		// thawing.
		wasFrozen = true;

		// Destroy looped sounds
		if (loopSound != null)
			UnityEngine.Object.Destroy(loopSound.gameObject);
	}

	protected override void OnThaw()
	{
		base.OnThaw();

		Animator.State = JennyAnimation.Walk;
		Animator.GameObject.transform.localPosition = originalAnimatorLocalPosition;

		// Stop() or despawn may have nulled the coroutine before the thaw arrives.
		if (moveCoroutine != null)
			moveCoroutine.Resume();
	}

	protected override void OnFreezeShake(Vector2 vector)
	{
		base.OnFreezeShake(vector);

		// Shake offsets are always applied to the stored rest position, so they never accumulate;
		// OnThaw puts the animator back there.
		Animator.GameObject.transform.localPosition = originalAnimatorLocalPosition + vector;
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		Services.ProfileManager.ActiveProfile.JennysKilled++;
		GlobalProfile.Instance.JennysKilled++;
	}

	protected override IEnumerator FlyDieEffect()
	{
		Animator.Pause();
		return base.FlyDieEffect();
	}

	protected override IEnumerator NormalDieEffect()
	{
		if (loopSound != null)
			UnityEngine.Object.Destroy(loopSound.gameObject);

		Animator.State = JennyAnimation.Die;
		// The die animation is also awaited after the base effect, and the sprite is hidden only
		// once it finishes.
		yield return base.NormalDieEffect();

		while (!Animator.IsDone)
		{
			yield return null;
		}

		Animator.Color = Color.clear;
	}

	protected override IEnumerator MeltDieEffect()
	{
		Animator.IsVisible = false;
		return base.MeltDieEffect();
	}
}
