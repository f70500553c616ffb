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
/// Base class for yellow Richie Jennys.
/// </summary>
public class JennyRichYellow : Enemy
{
	/// <summary>
	/// Object to spawn when the Jenny throws an axe.
	/// </summary>
	[SerializeField]
	private Axe _axePrefab;

	[SerializeField]
	private AudioSource[] _throwSounds;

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

	private bool wasFrozen;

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

	public override ObjectType Type { get { return ObjectType.RichYellowJenny; } }

	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		Animator = new JennyAnimator();
		Animator.Create("JennyRichYellow", transform);

		Set(Constants.JennyRichYellow, Animator.GameObject, false);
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

		Services.CutsceneManager.Trigger(Cutscene.JennyRichMed, Character.Collider.Center);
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

				// Attack if it's time to
				if (attackCooldown < 0f)
				{
					// An attack needs the player inside AttackRange and also roughly in line on
					// one axis, within DirectionAttackRange.
					Vector2 playerVec = Services.Player.Position;
					// Squared lengths are compared so no square root is needed.
					if ((playerVec - Position2D.Position).sqrMagnitude < Constants.JennyRichYellow.AttackRange * Constants.JennyRichYellow.AttackRange)
					{
						if ((Mathf.Abs(playerVec.x - Position2D.Position.x) <
							Constants.JennyRichYellow.DirectionAttackRange || Mathf.Abs(playerVec.y - Position2D.Position.y) <
							Constants.JennyRichYellow.DirectionAttackRange))
						{
							IsAttacking = true;
						}
					}
					// If the player is not lined up, the cooldown stays negative and the check
					// runs again every frame until it succeeds.
					if (IsAttacking)
						yield return  Attack();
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
		Services.AudioManager.PlayOneShot(_throwSounds, transform.position, AudioManager.AudioLayer.World);
		moveDirection = Position.GeneralDirectionFromVector(Services.Player.Character.Center - Character.Center);
		Animator.LookDirection = moveDirection;
		Animator.State = JennyAnimation.Attack;

		float animationLength = Animator.GetCurrentAnimationSettings().Length;
		float counter = 0f;
		bool thrown = false;

		while ((counter += Constants.Elapsed) < animationLength)
		{
			if (wasFrozen)
			{
				wasFrozen = false;
				// A freeze ends the throw early but still falls through to reset the cooldown,
				// unlike the blue Jenny.
				break;
			}

			// The axe leaves three quarters of the way through the animation, and only once per
			// attack.
			if (!thrown && counter > 0.75f * animationLength)
			{
				// Instantiate the axe and set its direction
				var axe = UnityEngine.Object.Instantiate(_axePrefab) as Axe;
				// Each facing uses its own spawn point on the collider; any other direction value
				// throws.
				switch(Animator.LookDirection)
				{
				case Direction.East:
					axe.Fire(Animator.LookDirection, Character.Collider.BottomRight);
					break;
				case Direction.South:
					axe.Fire(Animator.LookDirection, Character.Collider.CenterBottom);
					break;
				case Direction.West:
					axe.Fire(Animator.LookDirection, Character.Collider.BottomLeft);
					break;
				case Direction.North:
					axe.Fire(Animator.LookDirection, Character.Collider.Center);
					break;
				default:
					throw new System.Exception("Trying to throw an axe in no direction.");
				}

				thrown = true;
			}

			yield return null;
		}

		attackCooldown = Constants.JennyRichYellow.AttackCooldown;
		IsAttacking = false;
		Animator.State = JennyAnimation.Walk;
	}

	/// <summary>
	/// Return a new walk time.
	/// </summary>
	/// <returns>Walk time in seconds.</returns>
	private float GetNewMoveTime()
	{
		return UnityEngine.Random.Range(
			Constants.JennyRichYellow.MinWalkTime,
			Constants.JennyRichYellow.MaxWalkTime);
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
							(Constants.JennyRichYellow.MoveSpeed * Constants.Elapsed);
			Vector2 target = Position2D.Position + move;

			if (CollisionManager.CanColliderBeHere(Character.Collider, target))
				return (Direction)dir;
		}

		// When every direction is blocked, the current direction is kept rather than picking a
		// random one.
		return moveDirection;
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

				Services.Player.Character.TakeDamage(Constants.JennyRichYellow.Damage,
														knockBack, DamageType.Bump);
			}
		}
	}

	protected override void OnFreeze()
	{
		base.OnFreeze();

		Animator.State = JennyAnimation.Frozen;
		moveCoroutine.Pause();
		// Unlike blue, this flag is not cleared when an attack starts, so a freeze outside an
		// attack cuts short the next throw.
		wasFrozen = true;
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
