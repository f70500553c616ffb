/*
 * Runs a boss fight as a set of coroutines driven through Services.CoroutineManager. After a
 * scripted drop-in intro, Bobbing animates the sprite while Move roams inside a box around the
 * spawn point and charges when the player lines up, leaving fire-trail colliders that
 * RemoveFireTrail later clears. A "ruby_spawn_bomb" trigger command places a bomb, and its
 * explosion starts Jumping. Jumping stops the other coroutines, drops a wave of minions chosen by
 * remaining health, waits for them to die, then lands and restarts Bobbing and Move. Block,
 * OnTakeDamage and the death cutscene interrupt or pause Move through the stored coroutine
 * handles.
 */
using Core;
using Core.Collision;
using Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using World;
using World.Interfaces;

/// <summary>
/// Boss enemy that blocks hits, drives boss camera cutscenes and reacts to the "ruby_spawn_bomb"
/// trigger command it registers for in Initialize.
/// </summary>
public class TheRuby : Enemy, IBlockableEnemy, IBoss, ITriggeredEventExecutor
{
	[SerializeField]
	private RectCollider _attackCollider;

	[SerializeField]
	private Bomb _bombPrefab;

	[SerializeField]
	private AudioSource _introFlashSound;

	[SerializeField]
	private AudioSource[] _attackSound;

	[SerializeField]
	private AudioSource _diesSound;

	[SerializeField]
	private AudioSource _enemiesLandSound;

	[SerializeField]
	private AudioSource[] _parrySound;

	[SerializeField]
	private AudioSource[] _startChargeSound;

	[SerializeField]
	private AudioSource _bombAppearsSound;

	[SerializeField]
	private AudioSource _landsSound;

	[SerializeField]
	private AudioSource[] _movingSound;

	[SerializeField]
	private AudioSource[] _chargeAlertSounds;

	[SerializeField]
	private Fishbun _fishbunPrefab;

	[SerializeField]
	private Pancake _pancakePrefab;

	/// <summary>
	/// Minion slots filled by SpawnEnemy during Jumping; the index passed to SpawnEnemy is the
	/// slot, so a new wave replaces the minion left in the same slot.
	/// </summary>
	private Enemy[] enemies = new Enemy[3];

	private SpriteAnimation sprite;

	private Transform blockTransform;

	private ICoroutineID bobbingCoroutine;

	private ICoroutineID moveCoroutine;

	private ICoroutineID blockingCoroutine;

	private ICoroutineID pauseCoroutine;

	private ICoroutineID jumpCoroutine;

	private ICoroutineID removeFireTrailCoroutine;

	/// <summary>
	/// Anchor for roaming, bomb placement, minion placement and landing: the position at OnSpawn
	/// shifted by (0.5, -0.5).
	/// </summary>
	private Vector2 spawnPosition;

	/// <summary>
	/// Half-size of the roaming box around spawnPosition: up to 5 units sideways and 3 units
	/// vertically.
	/// </summary>
	private Vector2 distance;

	private Vector2 target;

	/// <summary>
	/// Distance covered per frame step, so a walk of length d takes ceil(d / movementSpeed) frames.
	/// </summary>
	private float movementSpeed;

	private int numMoveSteps;

	/// <summary>
	/// Resting local position of the shadow, which is ShadowOffset with its y negated; the drop-in
	/// and jump tweens end or start here.
	/// </summary>
	private Vector3 shadowPosition;

	private Bomb bomb;

	private ITriggerGroup triggerGroup;

	/// <summary>
	/// Two trail lists are used in turns so a new charge can add particles to one list while the
	/// other is being faded out and destroyed.
	/// </summary>
	private List<Transform> trailParticles1;

	private List<Transform> trailParticles2;

	private Direction _direction;

	/// <summary>
	/// Selects which trail list TrailParticles returns: 1 picks trailParticles1, any other value
	/// picks trailParticles2.
	/// </summary>
	private int _trailParticleIndex;

	/// <summary>
	/// Countdown until the active trail list is retired; RemoveFireTrail acts only while it is
	/// positive and fires when it drops below zero.
	/// </summary>
	private float removeFireTrailCounter;

	/// <summary>
	/// Set by OnDeathCameraMovementDone and polled by NormalDieEffect, so the death animation waits
	/// for the camera.
	/// </summary>
	private bool deathAnimationRunning;

	public override ObjectType Type
	{
		get
		{
			return ObjectType.Unknown_414;
		}
	}

	public bool CanBlock
	{
		get
		{
			return true;
		}
	}

	private Direction Direction
	{
		get
		{
			return this._direction;
		}
		set
		{
			this._direction = value;
		}
	}

	/// <summary>
	/// The list that new trail particles go into; RemoveFireTrail flips _trailParticleIndex after
	/// taking this list, so later particles go into the other one.
	/// </summary>
	public List<Transform> TrailParticles
	{
		get
		{
			return (this._trailParticleIndex != 1) ? this.trailParticles2 : this.trailParticles1;
		}
	}

	/// <summary>
	/// True from a bomb explosion until Jumping finishes and clears the handle; Block does nothing
	/// while this holds.
	/// </summary>
	public bool IsJumping
	{
		get
		{
			return this.jumpCoroutine != null;
		}
	}

	public override void CreateVisuals(Core.Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);
		// The sprite is created as a child of this transform, so the sprite's local position is
		// what Bobbing offsets.
		this.sprite = Services.AnimationManager.CreateAnimation("TheRuby", this.transform);
		base.Set(Constants.TheRuby, this.sprite.GameObject, false);
		this.trailParticles1 = new List<Transform>();
		this.trailParticles2 = new List<Transform>();
		this.shadowPosition = Constants.TheRuby.ShadowOffset;
		this.shadowPosition.y = -this.shadowPosition.y;
		// Registers this instance as the current boss; NormalDieEffect clears it again.
		Enemy.CurrentBoss = this;
	}

	public override void Initialize()
	{
		base.Initialize();
		this.sprite.Play("Down");
		// The sprite starts invisible; the Spawn coroutine sets alpha to 1 when the drop-in
		// begins.
		this.sprite.Alpha = 0f;
		// Subscribes to the command handled in Execute; Cleanup removes the same subscription.
		EventManager.Add("ruby_spawn_bomb", this);
	}

	/// <summary>
	/// Intro cutscene: on unscaled time it waits, flashes the overlay four times, then drops the
	/// boss from 10 units above its placed position while the shadow grows from zero scale. It
	/// shakes the camera, triggers a cutscene and starts boss music, then calls OnSpawn after a
	/// final 2 second wait.
	/// </summary>
	protected override IEnumerator Spawn()
	{
		Services.AudioManager.MusicPlayer.StopAllMusic(false);
		this.IntroCutsceneDone = false;
		Services.WorldCamera.BossIntroCutscene(this);
		yield return Core.Utility.Coroutines.WaitForTime(3f, UpdateLayer.WorldUnscaled);
		Services.AudioManager.PlayOneShot(this._introFlashSound, AudioManager.AudioLayer.World, 0f, null, 0f);
		yield return null;
		Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);
		yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.WorldUnscaled);
		Services.PostProcessCamera.Overlay.Flash(2f, 0.2f);
		yield return Core.Utility.Coroutines.WaitForTime(1.6f, UpdateLayer.WorldUnscaled);
		Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);
		yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.WorldUnscaled);
		Services.PostProcessCamera.Overlay.Flash(2f, 0.3f);
		Services.AudioManager.PlayOneShot(this._landsSound, AudioManager.AudioLayer.World, 0.85f, null, 0f);
		float counter = 0f;
		this.Character.ShadowSprite.Visible = true;
		Vector3 startPosition = this.transform.position;
		// The placed position is kept as the landing point; the boss is moved 10 units up and
		// eased back down onto it.
		Vector3 endPosition = startPosition + new Vector3(0f, 10f, 0f);
		this.transform.position = endPosition;
		this.sprite.Alpha = 1f;
		Vector3 shadowEndScale = this.Character.ShadowSprite.Transform.localScale;
		// Counter is clamped to 1.6 so the last frame's value is exactly 1 and the tween ends on
		// the landing point.
		while (counter < 1.6f)
		{
			counter += Constants.Elapsed;
			if (counter > 1.6f)
			{
				counter = 1.6f;
			}
			float value = counter / 1.6f;
			this.transform.position = Core.Utility.Misc.QubicEaseIn(endPosition, startPosition, value);
			this.Character.ShadowSprite.Transform.localScale = Core.Utility.Misc.QubicEaseIn(Vector3.zero, shadowEndScale, value);
			this.Character.ShadowSprite.Transform.localPosition = Core.Utility.Misc.QubicEaseIn(new Vector3(Constants.TheRuby.ShadowOffset.x, -10f - Constants.TheRuby.ShadowOffset.x, 0f), this.shadowPosition, value);
			yield return null;
		}
		ParticleSystem dustUpImpactParticles = new ParticleSystem("TitanFallImpact", null, true);
		Vector3 newPosition = this.Character.Collider.Center;
		newPosition.z = base.gameObject.transform.position.z + 1f;
		// Collider coordinates use the opposite y sign from Unity world space, so y is negated
		// before placing the dust particles; Jumping does the same for its dust effects.
		newPosition.y *= -1f;
		dustUpImpactParticles.Transform.position = newPosition;
		Services.CameraEffects.Impact(1.25f, 1.8f);
		yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.WorldUnscaled);
		Services.CutsceneManager.Trigger(10, (Vector3)this.Character.Collider.Center, string.Empty, 0f, true, true);
		yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.WorldUnscaled);
		Services.AudioManager.MusicPlayer.BossSpawn("FIREBOSS");
		// Set before the final wait, so anything reading IntroCutsceneDone sees the intro as
		// finished 2 seconds before the boss starts moving.
		this.IntroCutsceneDone = true;
		yield return Core.Utility.Coroutines.WaitForTime(2f, UpdateLayer.WorldUnscaled);
		this.OnSpawn();
		this.spawnCoroutine = null;
		yield break;
	}

	public override void Cleanup()
	{
		base.Cleanup();
		this.sprite.Destroy();
		EventManager.Remove("ruby_spawn_bomb", this);
	}

	/// <summary>
	/// Starts the fight proper: it fixes the roaming anchor and speed, starts the Bobbing, Move and
	/// RemoveFireTrail coroutines, and hooks the attack collider's callback.
	/// </summary>
	protected override void OnSpawn()
	{
		base.OnSpawn();
		// Example: a transform at (10, -6) gives spawnPosition (10.5, -6.5). Jumping's final
		// landing at spawnPosition + (-0.5, 0.5) brings it back to (10, -6).
		this.spawnPosition = new Vector2(this.transform.position.x, this.transform.position.y) + new Vector2(0.5f, -0.5f);
		this.distance = new Vector2(5f, 3f);
		this.target = Vector2.zero;
		this.movementSpeed = 1.5f * Constants.Elapsed;
		this.numMoveSteps = 0;
		this.bobbingCoroutine = Services.CoroutineManager.StartCoroutine(this.Bobbing(), null, CoroutineLayer.Default);
		this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move(), null, CoroutineLayer.Default);
		this.removeFireTrailCoroutine = Services.CoroutineManager.StartCoroutine(this.RemoveFireTrail(), null, CoroutineLayer.Default);
		// The attack collider only reports hits while registered, which happens only during a
		// charge in Move.
		this._attackCollider.CollisionCallback += this.AttackCollision;
		// Set here and cleared in OnDespawn and ExitTransitionBegin.
		Services.Player.IgnoreRestartRoom = true;
	}

	/// <summary>
	/// Any contact with the registered attack collider deals 1 Sword damage to the player, knocked
	/// away from the boss center.
	/// </summary>
	private void AttackCollision(RectCollider self, RectCollider other)
	{
		Services.Player.Character.TakeDamage(1, Services.Player.Character.Collider.Center - this.Character.Collider.Center, DamageType.Sword);
	}

	/// <summary>
	/// Stops every coroutine this class started and drops the handles. The bomb is destroyed after
	/// 2 seconds, and the player and camera state set for the fight is restored.
	/// </summary>
	protected override void OnDespawn()
	{
		base.OnDespawn();
		this.bobbingCoroutine.Stop();
		this.bobbingCoroutine = null;
		this.moveCoroutine.Stop();
		this.moveCoroutine = null;
		this.blockingCoroutine.Stop();
		this.blockingCoroutine = null;
		this.pauseCoroutine.Stop();
		this.pauseCoroutine = null;
		this.jumpCoroutine.Stop();
		this.jumpCoroutine = null;
		this.removeFireTrailCoroutine.Stop();
		this.removeFireTrailCoroutine = null;
		Destroy(this.bomb, 2f);
		Services.Player.IgnoreRestartRoom = false;
		Services.WorldCamera.CancelAllBossCutscenes();
	}

	/// <summary>
	/// Same coroutine teardown as OnDespawn, without touching the bomb, player or camera.
	/// </summary>
	public override void Stop()
	{
		base.Stop();
		this.bobbingCoroutine.Stop();
		this.bobbingCoroutine = null;
		this.moveCoroutine.Stop();
		this.moveCoroutine = null;
		this.blockingCoroutine.Stop();
		this.blockingCoroutine = null;
		this.pauseCoroutine.Stop();
		this.pauseCoroutine = null;
		this.jumpCoroutine.Stop();
		this.jumpCoroutine = null;
		this.removeFireTrailCoroutine.Stop();
		this.removeFireTrailCoroutine = null;
	}

	/// <summary>
	/// Bobs the sprite up and down by 0.125 units on a sine wave advancing 8 radians per unit of
	/// Constants.Elapsed. A moving sound plays near the bottom of each cycle.
	/// </summary>
	private IEnumerator Bobbing()
	{
		float counter = 0f;
		float startY = this.sprite.Transform.localPosition.y;
		float soundCooldown = 0f;
		while (true)
		{
			counter += Constants.Elapsed * 8f;
			// Wrapping at 2π keeps the phase small; the sine result is unchanged.
			if (counter > 6.28318548f)
			{
				counter -= 6.28318548f;
			}
			if (soundCooldown >= 0f)
			{
				soundCooldown -= Constants.Elapsed;
			}
			float sinned = Mathf.Sin(counter);
			// sin < -0.94 holds only for a short span around the trough. The 0.2 cooldown keeps
			// that span from firing the sound on several consecutive frames.
			if (sinned < -0.94f && soundCooldown < 0f)
			{
				Services.AudioManager.PlayOneShot(this._movingSound, (Vector2)this.transform.position, AudioManager.AudioLayer.World, 0f, null, 0f);
				soundCooldown = 0.2f;
			}
			this.sprite.Transform.localPosition = new Vector3(this.sprite.Transform.localPosition.x, startY + sinned * 0.125f, this.sprite.Transform.localPosition.z);
			yield return null;
		}
	}

	/// <summary>
	/// Main behaviour loop. Each pass picks a random tile-aligned point in the roaming box on the
	/// player's side of spawnPosition and walks there one step per frame. If the player lines up
	/// during the walk, it charges instead, then waits 2 seconds and picks a new point.
	/// </summary>
	private IEnumerator Move()
	{
		yield return Core.Utility.Coroutines.WaitForTime(1f, UpdateLayer.WorldUnscaled);
		while (true)
		{
			Vector2 startPosition = this.transform.position;
			// Only the signs of this vector are used, to pick which quadrant of the roaming box
			// the random target falls in.
			Vector2 relVec = (Vector2)Services.Player.Character.Collider.UnityCenter - this.spawnPosition;
			Vector2 ittleRelVec = relVec.normalized;
			Vector2 random = UnityEngine.Random.insideUnitCircle;
			// Taking absolute values puts the random point in the positive quadrant. It is then
			// scaled by distance and mirrored toward the player.
			random.x = Mathf.Abs(random.x);
			random.y = Mathf.Abs(random.y);
			random.x *= this.distance.x;
			random.y *= this.distance.y;
			if (ittleRelVec.x < 0f)
			{
				random.x = -random.x;
			}
			if (ittleRelVec.y < 0f)
			{
				random.y = -random.y;
			}
			this.target = this.spawnPosition + random;
			// Snaps the target to the tile grid with fixed offsets. Example: spawn (10.5, -6.5)
			// plus random (2.3, 1.1) gives (12.8, -5.4), which becomes (13.5, -5.75).
			target.x = (Mathf.RoundToInt(target.x) + 0.5f);
			target.y = (Mathf.RoundToInt(target.y) - 0.75f);
			Vector2 dir = this.target - (Vector2)this.transform.position;
			// y is negated before conversion to a Direction, as at every other call here.
			// NorthWest is then replaced by South before the direction is used as an animation
			// name.
			this.Direction = Core.Utility.Position.GeneralDirectionFromVector(new Vector2(dir.x, -dir.y));
			if (this.Direction == Direction.NorthWest)
			{
				this.Direction = Direction.South;
			}
			this.sprite.Play(this.Direction.ToString());
			// Ceiling so the walk always takes at least one step. Each step lerps from the start
			// point, so the last step lands exactly on the target.
			this.numMoveSteps = Mathf.CeilToInt(dir.magnitude / this.movementSpeed);
			for (int moveStep = 0; moveStep < this.numMoveSteps; moveStep++)
			{
				this.transform.position = Core.Utility.Misc.LinearStep(startPosition, this.target, (float)(moveStep + 1) / (float)this.numMoveSteps);
				Vector2 playerDelta = Services.Player.Character.FeetPosition - this.Character.FeetPosition;
				// Charge condition: the player's feet are within 0.15 units of the boss's feet on
				// either axis and less than 5 units away (squared distance under 25).
				if ((Mathf.Abs(playerDelta.x) < 0.15f || Mathf.Abs(playerDelta.y) < 0.15f) && playerDelta.sqrMagnitude < 25f)
				{
					Services.AudioManager.PlayOneShot(this._chargeAlertSounds, AudioManager.AudioLayer.World, 0f, null, 0f);
					// relVec is reused here as the player direction scaled to length 5; that
					// length later sets the charge duration.
					relVec = Services.Player.transform.position - this.transform.position;
					relVec = relVec.normalized * 5f;
					this.Direction = Core.Utility.Position.GeneralDirectionFromVector(new Vector2(relVec.x, -relVec.y));
					if (this.Direction == Direction.NorthWest)
					{
						this.Direction = Direction.South;
					}
					Direction direction = this.Direction;
					// East and West charges keep the boss's y and aim at the player's x. North and
					// South keep x and aim at the player's y. Any other direction leaves the
					// roaming target in place.
					if (direction != Direction.East)
					{
						if (direction != Direction.West)
						{
							if (direction == Direction.North || direction == Direction.South)
							{
								this.target = new Vector2(this.transform.position.x, Services.Player.transform.position.y);
							}
						}
						else
						{
							this.target = new Vector2(Services.Player.transform.position.x, this.transform.position.y);
						}
					}
					else
					{
						this.target = new Vector2(Services.Player.transform.position.x, this.transform.position.y);
					}
					// Plays the telegraph animation and waits for it to finish before the charge
					// begins.
					this.sprite.Play("Tell" + this.Direction.ToString());
					while (!this.sprite.IsDone)
					{
						yield return null;
					}
					Services.AudioManager.PlayOneShot(this._startChargeSound, AudioManager.AudioLayer.World, 0f, null, 0f);
					dir = this.target - (Vector2)this.transform.position;
					this.Direction = Core.Utility.Position.GeneralDirectionFromVector(new Vector2(dir.x, -dir.y));
					if (this.Direction == Direction.NorthWest)
					{
						this.Direction = Direction.South;
					}
					this.sprite.Play(this.Direction.ToString());
					// The charge length uses the fixed length 5, not the distance to the player.
					// Example: with Constants.Elapsed of 1/60, movementSpeed is 0.025, 5 / 0.025 =
					// 200, and 200 / 7 gives 28 steps in integer division.
					this.numMoveSteps = Mathf.RoundToInt(relVec.magnitude / this.movementSpeed) / 7;
					int chargeStep = 0;
					bool hasAttacked = false;
					int numSpawned = 0;
					// A tiny positive value makes RemoveFireTrail retire the previous charge's
					// trail almost at once, before the first new particle resets the counter to
					// 10.
					this.removeFireTrailCounter = 0.01f;
					this._attackCollider.Register();
					this._attackCollider.transform.localPosition = new Vector3(0f, 0f, 0f);
					while (chargeStep < this.numMoveSteps)
					{
						// chargeStep is incremented before dividing, so a trail particle spawns
						// every 7th step. With 28 steps, particles appear at steps 7, 14, 21 and
						// 28.
						if (++chargeStep / 7 > numSpawned)
						{
							numSpawned++;
							Transform newParticle;
							if (this.Direction == Direction.South || this.Direction == Direction.North)
							{
								newParticle = Services.ParticleSystemManager.CreateParticleSystem("TheRubyFireTrailVert");
							}
							else
							{
								newParticle = Services.ParticleSystemManager.CreateParticleSystem("TheRubyFireTrail");
							}
							newParticle.transform.position = this.transform.position + new Vector3(0.5f, -0.5f, 0f);
							this.TrailParticles.Add(newParticle);
							this.removeFireTrailCounter = 10f;
							// Each trail particle carries its own collider, registered here and
							// unregistered by RemoveFireTrail.
							newParticle.GetComponentInChildren<RectCollider>().Register();
						}
						// A blocked move ends the charge by jumping chargeStep to the end; the
						// attack check below then fires at once if it has not already.
						if (!this.Character.Move(this.Direction, 10f))
						{
							chargeStep = this.numMoveSteps;
						}
						// The attack starts when 8 or fewer steps remain. Example: with 28 steps,
						// it begins at step 20. The attack collider is moved 0.75 units toward the
						// charge direction.
						if (!hasAttacked && this.numMoveSteps - chargeStep <= 8)
						{
							hasAttacked = true;
							this.sprite.Play("Attack" + this.Direction.ToString());
							Services.AudioManager.PlayOneShot(this._attackSound, AudioManager.AudioLayer.World, 0f, null, 0f);
							switch (this.Direction)
							{
							case Direction.North:
								this._attackCollider.transform.localPosition = new Vector3(0f, 0.75f, 0f);
								break;
							case Direction.East:
								this._attackCollider.transform.localPosition = new Vector3(0.75f, 0f, 0f);
								break;
							case Direction.South:
								this._attackCollider.transform.localPosition = new Vector3(0f, -0.75f, 0f);
								break;
							case Direction.West:
								this._attackCollider.transform.localPosition = new Vector3(-0.75f, 0f, 0f);
								break;
							}
						}
						yield return null;
					}
					this._attackCollider.Unregister();
					float counter = 1f;
					// Waits for the attack animation to end, but no more than about one unit of
					// Elapsed-based time.
					while (!this.sprite.IsDone && counter > 0f)
					{
						counter -= Constants.Elapsed;
						yield return null;
					}
					this._attackCollider.Unregister();
					if (this.Direction == Direction.NorthWest)
					{
						this.Direction = Direction.South;
					}
					this.sprite.Play(this.Direction.ToString());
					yield return Core.Utility.Coroutines.WaitForTime(2f, UpdateLayer.WorldUnscaled);
					// Leaves the step loop so the outer loop picks a fresh roaming target after
					// the 2 second rest.
					break;
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// Watches removeFireTrailCounter. When it expires, it takes the current trail list and
	/// switches new particles to the other list. It then stops emission and colliders at once and
	/// destroys the objects one unscaled second later.
	/// </summary>
	private IEnumerator RemoveFireTrail()
	{
		while (true)
		{
			if (this.removeFireTrailCounter > 0f)
			{
				this.removeFireTrailCounter -= Constants.Elapsed;
				if (this.removeFireTrailCounter < 0f)
				{
					List<Transform> trailParticles = this.TrailParticles;
					// Flipped before the wait, so particles from a charge that starts during the 1
					// second fade go into the other list and survive the Clear below.
					this._trailParticleIndex = ((this._trailParticleIndex != 1) ? 1 : 0);
					foreach (Transform trailParticle in trailParticles)
					{
						trailParticle.GetComponent<UnityEngine.ParticleSystem>().Stop(true);
						trailParticle.GetComponentInChildren<RectCollider>().Unregister();
					}
					yield return Core.Utility.Coroutines.WaitForTime(1f, UpdateLayer.WorldUnscaled);
					foreach (Transform trailParticle in trailParticles)
					{
						UnityEngine.Object.Destroy(trailParticle.gameObject);
					}
					trailParticles.Clear();
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Bomb explosions start the jump phase. The spent bomb object is destroyed 6 seconds later.
	/// </summary>
	private void OnBombExplode(Bomb bomb)
	{
		UnityEngine.Object.Destroy(bomb.gameObject, 6f);
		this.jumpCoroutine = Services.CoroutineManager.StartCoroutine(this.Jumping(), null, CoroutineLayer.Default);
	}

	/// <summary>
	/// Reacts to a blocked hit unless the boss is jumping. While the previous block spark still
	/// exists, blockTransform is non-null and repeat blocks are ignored.
	/// </summary>
	public void Block()
	{
		if (this.IsJumping)
		{
			return;
		}
		if (this.blockTransform == null)
		{
			this.blockingCoroutine.Stop();
			this.blockingCoroutine = Services.CoroutineManager.StartCoroutine(this.Blocking(), null, CoroutineLayer.Default);
			// Move is stopped here and restarted by Blocking after the defense pose. The attack
			// collider is dropped so a charge cut short cannot keep hurting the player.
			this.moveCoroutine.Stop();
			this._attackCollider.Unregister();
		}
	}

	/// <summary>
	/// Shows a spark that lasts 0.3 seconds, faces the player and plays the defense animation.
	/// After a 2.75 second pause it starts a fresh Move coroutine, which begins with its own 1
	/// second wait.
	/// </summary>
	private IEnumerator Blocking()
	{
		this.blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", this.transform);
		UnityEngine.Object.Destroy(this.blockTransform.gameObject, 0.3f);
		Services.AudioManager.PlayOneShot(this._parrySound, (Vector2)this.transform.position, AudioManager.AudioLayer.World, 0f, null, 0f);
		Vector2 dir = Services.Player.transform.position - this.transform.position;
		dir.y = -dir.y;
		this.Direction = Core.Utility.Position.GeneralDirectionFromVector(dir);
		if (this.Direction == Direction.NorthWest)
		{
			this.Direction = Direction.South;
		}
		this.sprite.Play("Defense" + this.Direction.ToString());
		while (!this.sprite.IsDone)
		{
			yield return null;
		}
		// Two extra frames keep the last defense frame on screen before the idle animation
		// returns.
		yield return null;
		yield return null;
		this.sprite.Play(this.Direction.ToString());
		yield return Core.Utility.Coroutines.WaitForTime(2.75f, UpdateLayer.WorldUnscaled);
		this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move(), null, CoroutineLayer.Default);
		yield break;
	}

	/// <summary>
	/// Jump phase. The boss leaps off-screen and drops a wave of three minions picked by its
	/// health. It waits until none of them is alive, then lands back on its start position and
	/// resumes bobbing and moving.
	/// </summary>
	private IEnumerator Jumping()
	{
		// One frame of delay so damage from the same explosion is applied before IsAlive is
		// checked; a killed boss ends the phase here.
		yield return null;
		if (!this.Character.IsAlive)
		{
			yield break;
		}
		this.bobbingCoroutine.Stop();
		this.bobbingCoroutine = null;
		this.moveCoroutine.Stop();
		this.moveCoroutine = null;
		this.blockingCoroutine.Stop();
		this.blockingCoroutine = null;
		this.pauseCoroutine.Stop();
		this.pauseCoroutine = null;
		this.sprite.Play("Down");
		yield return Core.Utility.Coroutines.WaitForTime(0.5f, UpdateLayer.WorldUnscaled);
		Vector3 shadowBeginScale = this.Character.ShadowSprite.Transform.localScale;
		float counter = 0f;
		this.Character.ShadowSprite.Visible = true;
		Vector3 startPosition = this.transform.position;
		// spawnPosition + (-0.5, 9.5) is 9 units above the position the boss had at OnSpawn, out
		// of view.
		Vector3 endPosition = (Vector3)this.spawnPosition + new Vector3(-0.5f, 9.5f, 0f);
		while (counter < 1.2f)
		{
			counter += Constants.Elapsed;
			float value = counter / 1.2f;
			this.transform.position = Core.Utility.Misc.QubicEaseOut(startPosition, endPosition, value);
			this.Character.ShadowSprite.Transform.localScale = Core.Utility.Misc.QubicEaseIn(shadowBeginScale, Vector3.zero, value);
			this.Character.ShadowSprite.Transform.localPosition = Core.Utility.Misc.QubicEaseOut(this.shadowPosition, new Vector3(Constants.TheRuby.ShadowOffset.x, Constants.TheRuby.ShadowOffset.x - 10f, 0f), value);
			yield return null;
		}
		yield return Core.Utility.Coroutines.WaitForTime(1.5f, UpdateLayer.WorldUnscaled);
		// Health 3 drops three fishbuns, health 2 two fishbuns and a pancake, and health 1 two
		// pancakes and a fishbun. Offsets are in tiles from the spawn tile.
		switch (this.Character.Health)
		{
		case 3:
			this.SpawnEnemy(0, this._fishbunPrefab, new Core.Point(4, 3));
			this.SpawnEnemy(1, this._fishbunPrefab, new Core.Point(-4, 3));
			this.SpawnEnemy(2, this._fishbunPrefab, new Core.Point(0, 0));
			break;
		case 2:
			this.SpawnEnemy(0, this._fishbunPrefab, new Core.Point(4, -3));
			this.SpawnEnemy(1, this._fishbunPrefab, new Core.Point(-4, -3));
			this.SpawnEnemy(2, this._pancakePrefab, new Core.Point(0, 0));
			break;
		case 1:
			this.SpawnEnemy(0, this._pancakePrefab, new Core.Point(-4, -3));
			this.SpawnEnemy(1, this._pancakePrefab, new Core.Point(4, 3));
			this.SpawnEnemy(2, this._fishbunPrefab, new Core.Point(0, 0));
			break;
		}
		Services.AudioManager.PlayOneShot(this._enemiesLandSound, AudioManager.AudioLayer.World, 0.2f, null, 0f);
		counter = 0f;
		Vector3[] minionLandings = new Vector3[]
		{
			this.enemies[0].transform.position,
			this.enemies[1].transform.position,
			this.enemies[2].transform.position
		};
		// Each minion is first placed at its landing spot, then tweened down from 10 units above
		// it while its shadow grows from zero.
		Vector3[] minionDropStarts = new Vector3[]
		{
			minionLandings[0] + new Vector3(0f, 10f, 0f),
			minionLandings[1] + new Vector3(0f, 10f, 0f),
			minionLandings[2] + new Vector3(0f, 10f, 0f)
		};
		Vector3[] shadowPosition = new Vector3[]
		{
			this.enemies[0].Character.ShadowSprite.Transform.localPosition,
			this.enemies[1].Character.ShadowSprite.Transform.localPosition,
			this.enemies[2].Character.ShadowSprite.Transform.localPosition
		};
		for (int i = 0; i < 3; i++)
		{
			this.enemies[i].Character.ShadowSprite.GameObject.SetActiveRecursively(true);
		}
		while (counter < 1f)
		{
			counter += Constants.Elapsed;
			float dropProgress = counter / 1f;
			for (int j = 0; j < 3; j++)
			{
				this.enemies[j].transform.position = Core.Utility.Misc.QubicEaseIn(minionDropStarts[j], minionLandings[j], dropProgress);
				this.enemies[j].Character.ShadowSprite.Transform.localScale = Core.Utility.Misc.QubicEaseIn(Vector3.zero, (Vector3)this.enemies[j].Character.Data.ShadowScale, dropProgress);
				this.enemies[j].Character.ShadowSprite.Transform.localPosition = Core.Utility.Misc.QubicEaseIn(new Vector3(shadowPosition[j].x, shadowPosition[j].y - 10f, 0f), shadowPosition[j], dropProgress);
			}
			yield return null;
		}
		Services.CameraEffects.Impact(1.25f, 1.8f);
		for (int k = 0; k < 3; k++)
		{
			ParticleSystem dustUpImpactParticles = new ParticleSystem("TitanFallImpact", null, true);
			Vector3 newPosition = this.enemies[k].Character.Center;
			newPosition.z = this.enemies[k].transform.position.z + 1f;
			newPosition.y *= -1f;
			dustUpImpactParticles.Transform.position = newPosition;
		}
		for (int l = 0; l < 3; l++)
		{
			// Minions are only started after their drop and the dust effects finish.
			this.enemies[l].EnterTransitionEnd();
		}
		yield return null;
		bool enemiesAlive = true;
		// Polls once per frame until every slot is empty or holds a dead minion.
		while (enemiesAlive)
		{
			enemiesAlive = false;
			for (int m = 0; m < this.enemies.Length; m++)
			{
				if (this.enemies[m] != null && this.enemies[m].IsAlive)
				{
					enemiesAlive = true;
					break;
				}
			}
			if (enemiesAlive)
			{
				yield return null;
			}
		}
		Services.AudioManager.PlayOneShot(this._landsSound, AudioManager.AudioLayer.World, 0.85f, null, 0f);
		counter = 0f;
		this.Character.ShadowSprite.Visible = true;
		// Lands on spawnPosition + (-0.5, 0.5), the position the boss had at OnSpawn, dropping
		// from 10 units above it.
		startPosition = (Vector3)this.spawnPosition + new Vector3(-0.5f, 0.5f, 0f);
		Vector3 landStart = startPosition + new Vector3(0f, 10f, 0f);
		this.transform.position = landStart;
		while (counter < 1.6f)
		{
			counter += Constants.Elapsed;
			float landProgress = counter / 1.6f;
			this.transform.position = Core.Utility.Misc.QubicEaseIn(landStart, startPosition, landProgress);
			this.Character.ShadowSprite.Transform.localScale = Core.Utility.Misc.QubicEaseIn(Vector3.zero, shadowBeginScale, landProgress);
			this.Character.ShadowSprite.Transform.localPosition = Core.Utility.Misc.QubicEaseIn(new Vector3(Constants.TheRuby.ShadowOffset.x, Constants.TheRuby.ShadowOffset.x - 10f, 0f), this.shadowPosition, landProgress);
			yield return null;
		}
		Services.CameraEffects.Impact(1.25f, 1.8f);
		ParticleSystem landingDust = new ParticleSystem("TitanFallImpact", null, true);
		Vector3 dustPosition = this.Character.Collider.Center;
		dustPosition.z = base.gameObject.transform.position.z + 1f;
		dustPosition.y *= -1f;
		landingDust.Transform.position = dustPosition;
		// Re-arms the trigger group that sent "ruby_spawn_bomb", so the next bomb can be
		// triggered.
		this.triggerGroup.Reset();
		yield return Core.Utility.Coroutines.WaitForTime(1f, UpdateLayer.WorldUnscaled);
		this.bobbingCoroutine = Services.CoroutineManager.StartCoroutine(this.Bobbing(), null, CoroutineLayer.Default);
		this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move(), null, CoroutineLayer.Default);
		// Clearing the handle ends IsJumping, which lets Block react again.
		this.jumpCoroutine = null;
		yield break;
	}

	/// <summary>
	/// Fills one minion slot. Any previous occupant is told to exit and destroyed after 0.2
	/// seconds. The new minion is placed at the spawn tile plus offset and given its starting
	/// animation.
	/// </summary>
	private void SpawnEnemy(int index, Enemy enemyPrefab, Core.Point offset)
	{
		if (this.enemies[index] != null)
		{
			this.enemies[index].PreExitBegin();
			UnityEngine.Object.Destroy(this.enemies[index].gameObject, 0.2f);
			this.enemies[index] = null;
		}
		this.enemies[index] = (UnityEngine.Object.Instantiate(enemyPrefab) as Enemy);
		Core.Point tilePosition = Core.Utility.Position.ToTilePosition(this.spawnPosition) + offset;
		// Flips the tile row the same way Execute does for the bomb. Example: tile (10, 6) plus
		// offset (4, 3) gives (14, 9), and Y becomes -10.
		tilePosition.Y = -tilePosition.Y - 1;
		this.enemies[index].CreateVisuals(tilePosition, Services.World.ActiveRoom);
		if (enemyPrefab is Pancake)
		{
			this.enemies[index].Sprite.Play("Move");
		}
		else
		{
			this.enemies[index].Sprite.Play("WalkRight");
		}
		this.enemies[index].SpawnedByBoss = true;
	}

	/// <summary>
	/// While the boss survives a hit, Move pauses for 1.5 seconds. The attack collider is dropped
	/// in every case.
	/// </summary>
	protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
	{
		base.OnTakeDamage(damage, knockForce, damageType);
		if (this.Character.IsAlive)
		{
			this.pauseCoroutine = Services.CoroutineManager.StartCoroutine(this.PauseForAWhile(), null, CoroutineLayer.Default);
		}
		this._attackCollider.Unregister();
	}

	/// <summary>
	/// Does nothing when no Move handle is held, as during Jumping; otherwise it freezes Move and
	/// resumes it on the same handle.
	/// </summary>
	private IEnumerator PauseForAWhile()
	{
		if (this.moveCoroutine == null)
		{
			yield break;
		}
		this.moveCoroutine.Pause();
		yield return Core.Utility.Coroutines.WaitForTime(1.5f, UpdateLayer.WorldUnscaled);
		this.moveCoroutine.Resume();
	}

	/// <summary>
	/// Only the boss's hurt box reacts, and only to colliders whose parent holds a Bomb. Each such
	/// contact costs 1 health as Explosion damage, which is how the boss loses health here.
	/// </summary>
	protected override void OnBodyCollision(RectCollider self, RectCollider other)
	{
		if (self == this._hurtBox && other.transform.parent.GetComponent<Bomb>() != null)
		{
			this.Character.TakeDamage(1, Vector2.zero, DamageType.Explosion);
		}
	}

	/// <summary>
	/// Ends the boss music and shows the first death frame. If the player is dying, it stops there;
	/// otherwise it starts the camera death cutscene and waits until the camera reports it is done.
	/// It then plays the death animation, with sound and confetti on frame 6, before the base death
	/// effect runs.
	/// </summary>
	protected override IEnumerator NormalDieEffect()
	{
		Enemy.CurrentBoss = null;
		Services.AudioManager.MusicPlayer.BossDied("FIREBOSS");
		this.sprite.PlaySingleFrame("Death", 0);
		// Cleared before the wait so only a callback from this cutscene can release it.
		this.deathAnimationRunning = false;
		if (Services.Player.IsDying)
		{
			UnityEngine.Debug.Log("Player is dying. Aborting boss death");
			yield break;
		}
		Services.Player.BossDied = true;
		Services.WorldCamera.BossDeathCutscene(this);
		while (!this.deathAnimationRunning)
		{
			yield return null;
		}
		this.Character.ShadowSprite.Visible = false;
		this.sprite.Play("Death");
		bool hasPlayedParticles = false;
		while (!this.sprite.IsDone)
		{
			// The flag makes the sound and confetti fire once even if frame 6 stays current for
			// several updates.
			if (!hasPlayedParticles && this.sprite.GetAnimation("Death").CurrentFrame == 6)
			{
				Services.AudioManager.PlayOneShot(this._diesSound, AudioManager.AudioLayer.World, 0f, null, 0f);
				Transform confettiPrefab = Services.ParticleSystemManager.CreateParticleSystem("BossConfetti", this.transform);
				Transform transform = confettiPrefab;
				transform.position += new Vector3(0.5f, -0.4f);
				UnityEngine.Object.Destroy(confettiPrefab.gameObject, 10f);
				hasPlayedParticles = true;
			}
			yield return null;
		}
		yield return base.NormalDieEffect();
		this.deathAnimationRunning = false;
		// Moves the sprite to the dead-enemy depth so it draws behind live objects.
		global::Position2D.SetDepth(this.sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
		yield break;
	}

	public Vector2 CameraPosition
	{
		get
		{
			// Point the boss cutscene camera should centre on, offset slightly from the boss
			// position.
			return this.Position2D.Position + new Vector2(0.25f, 0.5f);
		}
	}

	public bool DeathAnimationIsRunning
	{
		get
		{
			return this.deathAnimationRunning;
		}
	}

	public bool IntroCutsceneDone { get; private set; }

	/// <summary>
	/// Camera callback that releases the wait in NormalDieEffect.
	/// </summary>
	public void OnDeathCameraMovementDone()
	{
		this.deathAnimationRunning = true;
	}

	public void OnDeathCameraArrived()
	{
	}

	/// <summary>
	/// Handles only "ruby_spawn_bomb". It places a bomb 3 tiles from the spawn tile with the row
	/// flipped, hooks its explosion to OnBombExplode and plays spawn effects. It also keeps the
	/// trigger group so it can be reset after the jump phase or on exit.
	/// </summary>
	public void Execute(string command, ITriggerGroup triggerGroup)
	{
		if (command == "ruby_spawn_bomb")
		{
			Core.Point tilePosition = Core.Utility.Position.ToTilePosition(this.spawnPosition) + new Core.Point(0, 3);
			tilePosition.Y = -tilePosition.Y - 1;
			this.bomb = (UnityEngine.Object.Instantiate(this._bombPrefab) as Bomb);
			this.bomb.CreateVisuals(tilePosition, Services.World.ActiveRoom);
			this.bomb.EnterTransitionEnd();
			this.bomb.OnExplode += this.OnBombExplode;
			Services.AudioManager.PlayOneShot(this._bombAppearsSound, (Vector2)this.transform.position, AudioManager.AudioLayer.World, 0f, null, 0f);
			Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemySpawn");
			particles.localPosition = this.bomb.transform.position + new Vector3(0.5f, -0.5f, 0f);
			UnityEngine.Object.Destroy(particles.gameObject, 2f);
			this.triggerGroup = triggerGroup;
		}
	}

	/// <summary>
	/// Leaving the room resets the trigger group and removes minions and the bomb after 0.1
	/// seconds. It also restores the player and camera state, and stops the boss music if the boss
	/// is still alive.
	/// </summary>
	public override void ExitTransitionBegin()
	{
		base.ExitTransitionBegin();
		if (this.triggerGroup != null)
		{
			this.triggerGroup.Reset();
		}
		for (int i = 0; i < 3; i++)
		{
			if (this.enemies[i] != null)
			{
				this.enemies[i].PreExitBegin();
				UnityEngine.Object.Destroy(this.enemies[i].gameObject, 0.1f);
				this.enemies[i] = null;
			}
		}
		if (this.bomb != null)
		{
			this.bomb.PreExitBegin();
			UnityEngine.Object.Destroy(this.bomb.gameObject, 0.1f);
		}
		Services.Player.IgnoreRestartRoom = false;
		Services.WorldCamera.CancelAllBossCutscenes();
		if (base.IsAlive)
		{
			Services.AudioManager.MusicPlayer.BossDied("FIREBOSS");
		}
	}
}
