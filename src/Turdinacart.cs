/*
 * Drives a rail-riding enemy that uses the "Volcano" animation and constants. From spawn, one
 * coroutine moves it tile by tile along Rail tiles while another launches magma balls whenever the
 * player comes near. At each tile, movement picks a new heading if the next tile is not rail,
 * never reversing toward the tile it came from, and swaps the animation, particle placement and
 * turning sound to match. Any hit on its body collider kills it. The normal death effect then
 * explodes, registering an explosion collider for one frame and asking the room to check
 * bombables.
 */
using Core;
using Coroutines;
using System.Collections;
using UnityEngine;
using Collision = Core.Collision;

public class Turdinacart : Enemy, IBlockableEnemy
{
	// Serialized Fields

	[SerializeField]
	private Collision.RectCollider _collider;

	/// <summary>
	/// Damages the player on contact; registered in Initialize and unregistered in Cleanup,
	/// OnDespawn and NormalDieEffect.
	/// </summary>
	[SerializeField]
	private Collision.RectCollider _attackCollider;

	/// <summary>
	/// Tagged with this cart in Initialize and registered for exactly one frame during
	/// NormalDieEffect.
	/// </summary>
	[SerializeField]
	private Collision.RectCollider _explosionCollider;

	/// <summary>
	/// Cloned at the cart's position on every shot; the clone is not tracked afterwards.
	/// </summary>
	[SerializeField]
	private MagmaBall _magmaBallPrefab;

	/// <summary>
	/// Both emitters start when Move begins, are moved and rotated to a direction-specific side
	/// whenever the heading changes, and are stopped in OnDeath.
	/// </summary>
	[SerializeField]
	private UnityEngine.ParticleSystem _particleSystem1;

	[SerializeField]
	private UnityEngine.ParticleSystem _particleSystem2;

	[SerializeField]
	private AudioSource _explosionSound;

	[SerializeField]
	private AudioSource[] _crashesIntoWallSound;

	/// <summary>
	/// Looping rail sound started by Move and kept in loopSound.
	/// </summary>
	[SerializeField]
	private AudioSource[] _railingSounds;

	[SerializeField]
	private AudioSource[] _shootSounds;

	[SerializeField]
	private AudioSource[] _railTurningSounds;
	// Members

	private ICoroutineID moveCoroutine;
	/// <summary>
	/// Both handles are stopped and set to null by Stop and OnDespawn.
	/// </summary>
	private ICoroutineID shootCoroutine;
	private SpriteAnimation sprite;
	/// <summary>
	/// Holds the name of the playing animation; it is compared with direction.ToString(), so each
	/// heading needs an animation of that exact name and the sprite restarts only when the heading
	/// changes.
	/// </summary>
	private string currentAnimation;
	private Direction direction;
	/// <summary>
	/// Created on the first Block call and kept, so later blocks reuse it instead of spawning
	/// another spark.
	/// </summary>
	private Transform blockTransform;
	private AudioSource loopSound;

	// Properties

	public override World.ObjectType Type { get { return World.ObjectType.Turdinacart; } }

	public override int UpdateOrder { get { return Constants.UpdateOrder.Ghost; } }

	public override int StartOrder { get { return Constants.StartupOrder.Ghost; } }

	public Vector2 Position
	{
		get { return Position2D.Position; }
		set { Position2D.Position = value; }
	}

	public bool CanBlock { get { return true; } }

	// Methods

	public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		// CreateAnimation throws ArgumentException if "Volcano" is not registered for the active
		// tileset.
		sprite = Services.AnimationManager.CreateAnimation("Volcano", transform);
		Set(Constants.Volcano, sprite.GameObject);
	}

	public override void Initialize()
	{
		base.Initialize();

		// Character.Collider is the body collider; its callback kills the cart on any contact.
		Character.Collider.CollisionCallback += Collision;
		_attackCollider.CollisionCallback += AttackCollision;

		_attackCollider.Register();

		// Set before the explosion collider is ever registered, so any collider it meets can read
		// this cart from Tag.
		_explosionCollider.Tag = this;
	}

	public override void Cleanup()
	{
		base.Cleanup();

		sprite.Destroy();

		Character.Collider.CollisionCallback -= Collision;
		_attackCollider.Unregister();
		_attackCollider.CollisionCallback -= AttackCollision;
	}

	protected override void OnSpawn()
	{
		base.OnSpawn();

		// Move and Shoot run side by side on the shared coroutine manager; the handles let Stop,
		// OnDespawn and OnDeath end them.
		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
		shootCoroutine = Services.CoroutineManager.StartCoroutine(Shoot());
	}

	public override void Stop()
	{
		base.Stop();
		sprite.Visible = false;
		moveCoroutine.Stop();
		moveCoroutine = null;
		shootCoroutine.Stop();
		shootCoroutine = null;
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();

		moveCoroutine.Stop();
		moveCoroutine = null;

		shootCoroutine.Stop();
		shootCoroutine = null;

		_attackCollider.Unregister();
	}
	#region Move

	private IEnumerator Move()
	{
		// Every spawn restarts heading left from the current position, and numSteps of zero makes
		// the first unfrozen frame start a fresh step.
		direction = Core.Direction.LEFT;
		Vector2 newPosition = Position;
		Vector2 step = Vector2.zero;
		int numSteps = 0;

		_particleSystem1.Play();
		_particleSystem1.enableEmission = true;
		_particleSystem2.Play();
		_particleSystem2.enableEmission = true;




		// Parenting makes the loop sound follow the cart; LateUpdate then converts its position
		// each frame.
		loopSound = Services.AudioManager.Play(_railingSounds, transform.position, AudioManager.AudioLayer.World);
		loopSound.transform.parent = transform;
		loopSound.transform.localPosition = Vector3.zero;


		while (true)
		{
			// While frozen, the pending step count and increment are kept, so motion resumes
			// mid-step after thawing.
			if (IsFrozen)
			{
				yield return null;
				continue;
			}
			else
			{
				// Start a new step if the last one has finished
				if (numSteps == 0)
				{
					// Snapping to the finished step's target discards any rounding left over from
					// the per-frame increments.
					Position = newPosition;
					int loopCounter = 0;
					bool didTurn = false;

					// Check to see if you should go the other way
					Direction impossibleDirection = Core.Utility.Position.FlipDirection(direction);
					// Looks one heading-vector ahead; as long as that tile is not Rail, the
					// heading is rotated by decrementing it, skipping the reverse heading.
					while (Services.World.GetTileTypeAt(Core.Utility.Position.ToTilePosition(Position + Core.Utility.Position.GetVectorFromDirection(direction))) != World.TileType.Rail)
					{
						didTurn = true;

						// Find a new direction that is not the one I came from
						do
						{
							// Decrementing below zero wraps to COUNT - 1.
							direction--;
							if (direction < 0)
							{
								direction = Direction.COUNT - 1;
							}

							// loopCounter counts every decrement in the whole search, so the
							// fourth one logs an error and ends Move with yield break, leaving the
							// cart where it stands.
							if (++loopCounter == 4)
							{
								Debug.LogError("Can't find any tracks to move to (not even the one I came from), how is this possible?");
								yield break;
							}
						} while (direction == impossibleDirection);
					}

					//update the animation if needed
					if (direction.ToString() != currentAnimation)
					{
						// The assignment inside the call records the new name and plays it in one
						// step.
						sprite.Play(currentAnimation = direction.ToString());

						// Places the two emitters on a heading-specific side of the sprite, with a
						// matching rotation.
						switch (direction)
						{
							case Direction.UP:
								_particleSystem1.transform.localPosition = new Vector3(-0.2f, 0.5f, 0.1f);
								_particleSystem2.transform.localPosition = new Vector3(0.2f, 0.5f, 0.1f);
								_particleSystem1.transform.localRotation = Quaternion.Euler(270, 90, 0);
								_particleSystem2.transform.localRotation = Quaternion.Euler(270, 90, 0);
								break;
							case Direction.RIGHT:
								_particleSystem1.transform.localPosition = new Vector3(0.5f, -0.2f, 0.1f);
								_particleSystem2.transform.localPosition = new Vector3(0.5f, 0.2f, 0.1f);
								_particleSystem1.transform.localRotation = Quaternion.Euler(0, 90, 0);
								_particleSystem2.transform.localRotation = Quaternion.Euler(0, 90, 0);
								break;
							case Direction.DOWN:
								_particleSystem1.transform.localPosition = new Vector3(-0.2f, -0.3f, 0.1f);
								_particleSystem2.transform.localPosition = new Vector3(0.2f, -0.3f, 0.1f);
								_particleSystem1.transform.localRotation = Quaternion.Euler(90, 90, 0);
								_particleSystem2.transform.localRotation = Quaternion.Euler(90, 90, 0);
								break;
							case Direction.LEFT:
								_particleSystem1.transform.localPosition = new Vector3(-0.5f, -0.2f, 0.1f);
								_particleSystem2.transform.localPosition = new Vector3(-0.5f, 0.2f, 0.1f);
								_particleSystem1.transform.localRotation = Quaternion.Euler(180, 90, 0);
								_particleSystem2.transform.localRotation = Quaternion.Euler(180, 90, 0);
								break;
						}
					}

					// The turning sound plays only when this step's search changed the heading.
					if (didTurn)
					{
						Services.AudioManager.PlayOneShot(_railTurningSounds, transform.position, AudioManager.AudioLayer.World);
					}




					// Calculate the first step
					newPosition = Position + Core.Utility.Position.GetVectorFromDirection(direction);
					// Per-frame increment: a unit vector toward newPosition scaled by MoveSpeed
					// times the frame time.
					step = (newPosition - Position).normalized * Data.MoveSpeed * Constants.Elapsed;
					// A step length of 0.3 gives 1 / 0.3 ≈ 3.33, floored to 3 frames adding 0.9;
					// the snap at the start of the next step covers the rest of the way to
					// newPosition.
					numSteps = Mathf.FloorToInt(1 / step.magnitude);
				}
				else // This is a continuing step from the last frame
				{
					// Counts down and adds one increment per frame until the step is used up.
					numSteps--;
					Position += step;
				}

				yield return null;
			}
		}
	}

	#endregion

	#region Shoot

	private IEnumerator Shoot()
	{
		// Starting at a full cooldown delays the first shot by one cooldown after spawn.
		float cooldown = Constants.Volcano.FireCooldown;

		while (true)
		{
			if (cooldown > 0)
			{
				cooldown -= Constants.Elapsed;
			}
			else
			{
				// Only shoot when the player is close enough
				Vector2 toPlayer = Character.Collider.Center - Services.Player.Character.Collider.Center;
				// Only the squared length is used, so the sign of toPlayer does not matter. Once
				// the cooldown has run out, this test repeats every frame until the player is in
				// range; the cooldown resets only after a shot.
				if (toPlayer.sqrMagnitude < Constants.Volcano.FireDistanceSquared)
				{
					MagmaBall magmaBall = (MagmaBall)Object.Instantiate(_magmaBallPrefab);
					magmaBall.transform.position = transform.position;

					Services.AudioManager.PlayOneShot(_shootSounds, transform.position, AudioManager.AudioLayer.World);

					cooldown = Constants.Volcano.FireCooldown;
				}
			}

			yield return null;
		}
	}

	#endregion

	#region Block

	public void Block()
	{
		// Only the first block creates a spark.
		if (blockTransform == null)
		{
			blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
		}
	}
	#endregion

	private void AttackCollision(Collision.RectCollider self, Collision.RectCollider other)
	{
		// Only player-tagged colliders are hurt, and the knockback points from the cart's center
		// toward the player.
		if (other.CollisionTags.HasFlag(Core.Collision.CollisionTags.Player))
		{
			// Calculate knockback
			Vector2 knockback = (other.Center - self.Center).normalized * Constants.Volcano.KnockBackForce;

			Services.Player.Character.TakeDamage(Constants.Volcano.Damage, knockback, DamageType.Bump);
		}
	}

	private void Collision(Collision.RectCollider self, Collision.RectCollider other)
	{
		// No tag is checked, so contact with any collider kills the cart and plays a crash sound.
		Character.Kill();
		Services.AudioManager.PlayOneShot(_crashesIntoWallSound, transform.position, AudioManager.AudioLayer.World);
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		// Stops movement and the particles, and unregisters the body collider so Collision gets no
		// further calls.
		moveCoroutine.Stop();
		_particleSystem1.Stop();
		_particleSystem2.Stop();

		_collider.Unregister();
	}

	protected override void OnDied()
	{
		base.OnDied();
	}

	protected override IEnumerator NormalDieEffect()
	{
		//Disable all Colliders
		_attackCollider.Unregister();

		//Hide the shadow
		Character.ShadowSprite.Visible = false;


		//Play the animation
		sprite.Play("Explode");

		// Explosion particles are parented to the cart and raised slightly above its origin.
		Transform explosionTransform = Services.ParticleSystemManager.CreateParticleSystem("Explosion", this.gameObject.transform);
		explosionTransform.localPosition = new Vector3(0, 0.15f, 0);

		GameObject.Destroy(loopSound);
		Services.AudioManager.PlayOneShot(_explosionSound, transform.position, AudioManager.AudioLayer.World);

		// Check to explode bombables
		Room room = (Room)Services.World.ActiveRoom;
		// The cast needs the active room to be a Room; otherwise it throws InvalidCastException.
		room.CheckBombables(Position2D.Position);

		// Register, wait one frame, unregister: the blast collider is live for a single frame.
		_explosionCollider.Register();

		yield return null;

		_explosionCollider.Unregister();

		// Fall through the ground...
		yield return base.NormalDieEffect();

		// After the base effect finishes, the sprite is pushed back one unit in z, sorted at the
		// dead-enemy depth and hidden.
		sprite.GameObject.transform.localPosition += new Vector3(0, 0, 1);
		Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
		sprite.Visible = false;
	}

	protected override IEnumerator FlyDieEffect()
	{
		// Freezes the sprite on its current frame before the fly-away effect runs.
		sprite.Paused = true;
		yield return base.FlyDieEffect();
	}

	protected override IEnumerator MeltDieEffect()
	{
		// The sprite is hidden before the melt effect runs.
		sprite.Visible = false;
		yield return base.MeltDieEffect();
	}

	private void LateUpdate()
	{
		// The null check also catches a destroyed source, because Unity objects compare equal to
		// null once destroyed.
		if (loopSound != null)
		{
			// Runs on every LateUpdate call, converting the parented loop sound's position with
			// ToAudioPosition.
			loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
		}
	}
}
