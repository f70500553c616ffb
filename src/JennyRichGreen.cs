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
/// Base class for green Richie Jennys.
/// </summary>
public class JennyRichGreen : Enemy
{
	[SerializeField]
	private AudioSource[] _attackSounds;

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
	/// Jenny animator class.
	/// </summary>
	public JennyAnimator Animator { get; private set; }

	/// <summary>
	/// Is the Jenny attacking the player?
	/// </summary>
	public bool IsAttacking { get; private set; }

	public override int UpdateOrder { get { return Constants.UpdateOrder.Jenny; } }

	public override int StartOrder { get { return Constants.StartupOrder.Jenny; } }

	public override ObjectType Type { get { return ObjectType.RichGreenJenny; } }

	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		Animator = new JennyAnimator();
		Animator.Create("JennyRichGreen", transform);

		Set(Constants.JennyRichGreen, Animator.GameObject, false);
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

		moveCoroutine.Stop();
		moveCoroutine = null;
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
				// IsAttacking is set by OnBodyCollision; CanMove then breaks the walk loop and the
				// attack runs here, unless the Jenny is knocked back.
				if (IsAttacking)
				{
					yield return Attack();
				}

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
		moveDirection = Position.GeneralDirectionFromVector(Services.Player.Character.Center - Character.Center);
		Animator.LookDirection = moveDirection;
		Animator.State = JennyAnimation.Attack;

		// The knockback follows the four-way facing direction, not the exact vector to the player.
		Vector2 knockBackForce = Position.GetVectorFromDirection(moveDirection) * Constants.JennyRichGreen.KnockBackForce;
		Services.AudioManager.PlayOneShot(_attackSounds, transform.position, AudioManager.AudioLayer.World);
		// Damage lands at the start of the attack; the wait below only holds the Jenny still for
		// the animation.
		Services.Player.Character.TakeDamage(Constants.JennyRichGreen.Damage, knockBackForce, DamageType.Misc);

		float attackLength = Animator.GetCurrentAnimationSettings().Length;
		yield return Core.Utility.Coroutines.WaitForTime(attackLength);

		// Cleared only after the animation, so repeated contact during the attack cannot start
		// another one.
		IsAttacking = false;
	}

	/// <summary>
	/// Return a new walk time.
	/// </summary>
	/// <returns>Walk time in seconds.</returns>
	private float GetNewMoveTime()
	{
		return UnityEngine.Random.Range(
			Constants.JennyRichGreen.MinWalkTime,
			Constants.JennyRichGreen.MaxWalkTime);
	}

	/// <summary>
	/// Find a new walk direction, avoid a wall.
	/// </summary>
	/// <param name="wasBlocked">Was the Jenny blocked by a wall? Try another direction.</param>
	/// <returns>New direction.</returns>
	private Direction FindNewWalkDirection(bool wasBlocked)
	{
		int offset = UnityEngine.Random.Range(0, 4);

		for (int i = 0; i < 4; ++i)
		{
			int dir = (offset + i) % 4;

			if (wasBlocked && dir == (int)moveDirection)
				continue;

			Vector2 move = Position.GetVectorFromDirection((Direction)dir) * 
							(Constants.JennyRichGreen.MoveSpeed * Constants.Elapsed);
			Vector2 target = Position2D.Position + move;

			if (CollisionManager.CanColliderBeHere(Character.Collider, target))
				return (Direction) dir;
		}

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
			// Contact only marks the Jenny as attacking; the damage itself is dealt later by
			// Attack() from the Move coroutine.
			if ((other.CollisionTags & CollisionTags.Player) != 0 && !IsAttacking && 
				!Character.IsKnocked && !Services.Player.Character.IsInvincible)
			{
				IsAttacking = true;
			}
		}
	}

	protected override void OnFreeze()
	{
		base.OnFreeze();

		Animator.State = JennyAnimation.Frozen;
		// Green has no wasFrozen flag, so a frozen attack resumes its wait after thawing and still
		// finishes.
		moveCoroutine.Pause();
	}

	protected override void OnThaw()
	{
		base.OnThaw();

		Animator.State = JennyAnimation.Walk;
		Animator.GameObject.transform.localPosition = originalAnimatorLocalPosition;

		if (moveCoroutine != null)
			moveCoroutine.Resume();
	}

	protected override void OnFreezeShake(Vector2 vector)
	{
		base.OnFreezeShake(vector);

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
		Animator.State = JennyAnimation.Die;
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
