/*
 * Drives a thrown axe projectile. Fire builds its spinning sprite, smoke trail and looping sound,
 * and CustomLateTick keeps turning the sprite while it flies. On any collision, OnCollision
 * damages the player if a Player-tagged collider is among the hits, and Remove then plays an
 * impact sound, unhooks the axe and starts the Removing coroutine, which bounces, spins and fades
 * it before destroying it. The spin field is shared by flight and removal, so the rotation carries
 * on without a jump.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using World.Interfaces;

class Axe : Projectile {
	private SpriteAnimation sprite;
	private ParticleSystem particles;

	[SerializeField]
	private AudioSource[] _loopSound;
	private AudioSource loopSound;

	[SerializeField]
	private AudioSource[] _impactSound;
	[SerializeField]
	private AudioSource[] _impactCharacterSound;

	/// <summary>
	/// North and West use the "Right" animation and a decreasing spin angle in flight; South and
	/// East do the opposite.
	/// </summary>
	bool SpinningRight {
		get {
			return direction == Direction.North || direction == Direction.West;
		}
	}

	public bool HasBeenTeleported {
		get;
		private set;
	}
	
	/// <summary>
	/// SpinningRight and this.direction are read only after base.Fire has run.
	/// </summary>
	public override void Fire(Direction direction, Vector2 position) {
		base.Fire(direction, position);
		sprite = Services.AnimationManager.CreateAnimation("Axe", transform);
		sprite.Play(SpinningRight ? "Right" : "Left");
		particles = new ParticleSystem("AirSmokeTrail", transform, true);
		if(this.direction == Direction.West) {
			particles.Transform.localPosition = Vector3.zero;
			sprite.Transform.localPosition = Vector3.zero;
		}

		Create(Constants.Axe);

		// The loop sound is parented at the axe's origin so it travels with it; Remove destroys
		// it.
		loopSound = Services.AudioManager.Play(_loopSound, transform.position, AudioManager.AudioLayer.World);
		loopSound.transform.parent = transform;
		loopSound.transform.localPosition = Vector3.zero;
	}

	protected override void CustomLateTick() {
		spin += (SpinningRight ? -Constants.Axe.SpinSpeed : Constants.Axe.SpinSpeed) * Constants.Elapsed;
		sprite.Transform.localRotation = Quaternion.Euler(new Vector3(0, 0, spin));
	}
	
	float spin;

	bool hitCharacter = false;
	/// <summary>
	/// The isAlive check makes a second call a no-op, so the impact sound and teardown happen only
	/// once.
	/// </summary>
	protected override void Remove() {
		if(!isAlive) {
			return;
		}
		if(hitCharacter) {
			Services.AudioManager.PlayOneShot(_impactCharacterSound, transform.position, AudioManager.AudioLayer.World);
		} else {
			Services.AudioManager.PlayOneShot(_impactSound, transform.position, AudioManager.AudioLayer.World);
		}
		GameObject.Destroy(loopSound);
		isAlive = false;
		// Unregistering from updates, the room and collision stops the axe ticking or hitting
		// anything while the coroutine animates it.
		UpdateManager.Remove(this);
		Services.World.ActiveRoom.RemoveObject(this);
		Collider.Unregister();
		Services.CoroutineManager.StartCoroutine(Removing());
	}

	IEnumerator Removing() {
		// Only one axis of this drift is used below: the y component for East and West, and the x
		// component for North and South.
		Vector2 velocity = new Vector2(-directionVector.x, directionVector.y) * 1.25f;
		if(direction == Direction.South || direction == Direction.North) {
			velocity += new Vector2(0, 0.5f);
		}
		// Local bounce: it starts rising at 0.9 per second under a gravity of 5, so it peaks after
		// 0.18 s; once below -0.25 it is reflected at 75% of its speed.
		Vector2 localVelocity = new Vector2(0, 0.9f);

		float counter = 0;
		sprite.Play(SpinningRight ? "Left" : "Right");
		particles.Emit = false;
		float shadowStartAlpha = shadowSprite.Alpha;
		while(counter < 0.9f) {
			// Goes from 1 to 0 over 0.9 s; at counter 0.45 it is 0.5, giving half sprite alpha,
			// half the starting shadow alpha and half the extra spin speed.
			float invertedFraction = 1f - counter / 0.9f;
			Vector2 position = sprite.Transform.localPosition;
			position += new Vector2(0, localVelocity.y) * Constants.Elapsed;
			sprite.Transform.localPosition = position;

			Vector2 wPosition = transform.position;
			if((direction == Direction.East) || (direction == Direction.West)) {
				wPosition += new Vector2(0, velocity.y) * Constants.Elapsed;
			} else {
				wPosition += new Vector2(velocity.x, 0) * Constants.Elapsed;
			}
			transform.position = wPosition;
			
			localVelocity += new Vector2(0, -5f) * Constants.Elapsed;
			shadowSprite.GameObject.transform.localPosition = data.ShadowOffset;
			spin += (SpinningRight ? Constants.Axe.SpinSpeed : -Constants.Axe.SpinSpeed) * Constants.Elapsed * 2f * invertedFraction;
			sprite.Transform.localRotation = Quaternion.Euler(new Vector3(0, 0, spin));
			Color color = sprite.Color;
			color.a = invertedFraction;
			sprite.Color = color;
			shadowSprite.Alpha = invertedFraction * shadowStartAlpha;
			if(sprite.Transform.localPosition.y < -0.25f) {
				localVelocity.y = -localVelocity.y * 0.75f;
			}
			counter += Constants.Elapsed;
			// The depth z is recomputed from the new 2D position on every frame.
			transform.position = new Vector3(transform.position.x, transform.position.y, Position2D.GetDepth(transform.position));
			yield return null;
		}
		if(sprite.IsAlive) {
			sprite.Visible = false;
			sprite.PackedSprite.Delete();
		}
		if(shadowSprite.IsAlive) {
			shadowSprite.Destroy();
		}
		GameObject.Destroy(gameObject, particles.MaxEnergy);
	}

	protected override void OnCollision(List<RectCollider> collidingObjects) {
		hitCharacter = false;
		// Damage direction is the vector from the axe's centre to the player's; the loop stops at
		// the first Player collider.
		foreach(RectCollider collider in collidingObjects) {
			if((collider.CollisionTags & CollisionTags.Player) != 0) {
				Services.Player.Character.TakeDamage(Constants.Axe.Damage, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Axe);
				hitCharacter = true;
				if(HasBeenTeleported) {
					Services.ProfileManager.GlobalProfile.UnlockAchivement(Achivement.MasterfullyExecutedFailure);
				}
				break;
			}
		}
		Remove();
	}

	public override void Teleport(Point tile) {
		HasBeenTeleported = true;
		Vector2 position = Core.Utility.Position.ToWorldPosition(tile);
		position2D.Position = position + Constants.TeleportWandTarget.IceBulletTeleportOffset;
	}

	void LateUpdate() {
		if(loopSound != null) {
			loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
		}
	}
}
