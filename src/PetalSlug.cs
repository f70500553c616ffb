/*
 * Runs a slug enemy that walks in random directions for a random time, then stops and plays a
 * charge-up. It then fires eight thorns evenly around itself before walking again. The Move
 * coroutine owns this cycle; it is started on spawn and stopped on despawn or Stop. Tick
 * separately plays a movement sound each time the Idle clip wraps to its first frame. Blocking is
 * always allowed and only produces spark particles and a deflect sound chosen by the player's
 * current weapon.
 */
using UnityEngine;
using System.Collections;
using Coroutines;
using Core;
using ConstantTypes = Core.ConstantTypes;
using World;
using World.Interfaces;
using Core.Collision;
using Core.Utility;

public class PetalSlug : Enemy, IBlockableEnemy
{
    public override int UpdateOrder { get { return Constants.UpdateOrder.PetalSlug; } }
	public override int StartOrder { get { return Constants.StartupOrder.PetalSlug; } }
	public override ObjectType Type { get { return ObjectType.PetalSlug; } }

	private ICoroutineID moveCoroutine;

    [SerializeField]
    private Thorn _thornPrefab;
    
    [SerializeField]
    private AudioSource[] _stickDeflectSounds;

    [SerializeField]
    private AudioSource[] _swordDeflectSounds;

    [SerializeField]
    private AudioSource[] _chargingSounds;

    [SerializeField]
    private AudioSource[] _shootingSounds;

    [SerializeField]
    private AudioSource[] _movementSounds;
    
	private Direction moveDirection;

	private SpriteAnimation sprite;
    public override SpriteAnimation Sprite { get { return sprite; } }

	private Transform blockTransform;
	private UnityEngine.ParticleSystem blockParticles;

	public bool CanBlock { get { return true; } }
	
	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

        sprite = Services.AnimationManager.CreateAnimation("PetalSlug", transform);
		Set(Constants.PetalSlug, sprite.GameObject, false);
	}

	public override void Initialize()
	{
		base.Initialize();
	}

    public override void Cleanup()
    {
        base.Cleanup();
        sprite.Destroy();
    }

	protected override void OnSpawn()
	{
		base.OnSpawn();
		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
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

        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;
    }

    /// <summary>
    /// Idle frame seen on the previous Tick. Starting at -1 means a first Tick that is already on
    /// frame 0 still counts as a wrap.
    /// </summary>
    private int currentFrame = -1;

    public override void Tick()
    {
        base.Tick();

        // Fires only when Idle reaches frame 0 from another frame, so the sound plays once per
        // loop rather than on every frame spent at 0.
        if (currentFrame != 0 && sprite.GetAnimation("Idle").CurrentFrame == 0)
        {
            Services.AudioManager.PlayOneShot(_movementSounds, transform.position);
        }

        currentFrame = sprite.GetAnimation("Idle").CurrentFrame;
    }

	private IEnumerator Move()
	{
		float moveTime = 0.0f;
		var wasBlocked = false;
		moveDirection = FindNewWalkDirection(wasBlocked);
		moveTime = Random.Range(Constants.PetalSlug.MinWalkTime, Constants.PetalSlug.MaxWalkTime);

		sprite.Play("Idle");

		while (true)
		{
			while (moveTime > 0)
			{
				moveTime -= Constants.Elapsed;

                var oldTags = Character.Collider.CollidesWithTags;
                // While the player is invincible, the slug walks through the player's body; the
                // saved tags are restored after the move.
                if (Services.Player.Character.IsInvincible)
                {
                    Character.Collider.CollidesWithTags &= ~CollisionTags.PlayerBody;
                }

				if (!Character.Move(moveDirection))
				{
					// A failed move picks a new direction that excludes the blocked one, while the
					// walk timer keeps running down.
					moveDirection = FindNewWalkDirection(true);
				}
                
                Character.Collider.CollidesWithTags = oldTags;

				yield return null;
			}

			// Turning looping off lets the current Idle cycle finish, so the charge starts on a
			// clip boundary.
			sprite.GetAnimation("Idle").Loop = false;
			while (!sprite.IsDone)
			{
				yield return null;
			}

            Services.AudioManager.PlayOneShot(_chargingSounds, transform.position);
			
			// One more full Idle pass plays with looping still off, serving as the charge-up after
			// the charging sound.
			sprite.Play("Idle");
			while (!sprite.IsDone)
			{
				yield return null;
			}

			sprite.Play("Fire");
			yield return null; // Wait for the animation to actually start
			Fire();
			while (!sprite.IsDone)
			{
				yield return null;
			}

			// Find new walk direction
			moveDirection = FindNewWalkDirection(false);
			moveTime = Random.Range(Constants.PetalSlug.MinWalkTime, Constants.PetalSlug.MaxWalkTime);

			sprite.Play("Idle");
			// Looping is switched back on for the next walk.
			sprite.GetAnimation("Idle").Loop = true;
			yield return null;
		}
	}

	private void Fire()
	{
        Services.AudioManager.PlayOneShot(_shootingSounds, transform.position);

		for (int i = 0; i < 8; ++i)
		{
			// Instantiate thorn
			var thorn = Instantiate(_thornPrefab) as Thorn;
			// The angle steps through eighths of a circle. For example, i = 0 gives angle 0 and
			// direction (1, 0), and i = 2 gives pi/2 and (0, 1), so thorns leave 45 degrees apart
			// from the collider centre.
			var angle = Mathf.PI * 2 * i / 8f;
            var dir = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));

            thorn.Fire(dir, Character.Collider.Center);
		}
	}

	private Direction FindNewWalkDirection(bool wasBlocked)
	{
        // Pick a random direction
        var dirIndex = Random.Range(0, (int)Direction.Count);

        // Iterate through until we find a valid direction
        for (int i = 0; i < (int)Direction.Count; ++i)
        {
            // Starting at a random index and wrapping with the modulo tries each direction once.
            // For example, with Count 4, starting at 2 tries 2, 3, 0, 1.
            var index = (dirIndex + i) % (int)Direction.Count;

            // If we were blocked last time, don't try to walk back in the same direction
            // that we just tried to before. This causes us to get stuck
            if (wasBlocked && index == (int)moveDirection)
            {
                continue;
            }

            // The probe is one frame of movement at JennyRichGreen's MoveSpeed, not a whole tile.
            var offset = ((Direction)index).GetVectorFromDirection() * (((ConstantTypes.Character)Constants.JennyRichGreen).MoveSpeed * Constants.Elapsed);
            var curCenter = Position2D.Position;
            var newCenter = curCenter + offset;
            
            if (CollisionManager.CanColliderBeHere(Character.Collider, newCenter, false))
            {
                return (Direction)index;
            }
        }

        // Move randomly
        return (Direction)Random.Range(0, (int)Direction.Count);
	}

	public void Block()
	{
		// A new spark system is made only when none exists yet or the last one has stopped
		// playing, which also limits how often the deflect sound repeats.
		if (blockTransform == null || (blockParticles != null && !blockParticles.isPlaying))
		{
			blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
			blockParticles = blockTransform.GetComponentInChildren<UnityEngine.ParticleSystem>();

            // The stick sound plays only when the current weapon is the very same object as
            // Player.Stick; any other weapon gets the sword sound.
            Services.AudioManager.PlayOneShot(
                ReferenceEquals(Services.Player.CurrentWeapon, Services.Player.Stick) ? _stickDeflectSounds : _swordDeflectSounds, transform.position);
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();
	}

    public override void Launch()
    {
        base.Launch();
    }

    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        base.OnBodyCollision(self, other);

        if (self.CollisionTags.IsBit(CollisionTags.EnemyTouchDamage) && other.CollisionTags.IsBit(CollisionTags.PlayerBody))
        {
            var knockForce = (other.Center - self.Center).normalized * ((ConstantTypes.Enemy)Constants.PetalSlug).KnockBackForce;
            Services.Player.Character.TakeDamage(((ConstantTypes.Enemy)Constants.PetalSlug).Damage, knockForce, DamageType.Bump);
        }
    }

	protected override IEnumerator FlyDieEffect()
	{
		// Freezes the current frame for the flying death.
		sprite.PackedSprite.PauseAnim();
		yield return base.FlyDieEffect();
        PostDeathEffect();
	}

	protected override IEnumerator NormalDieEffect()
	{
		sprite.Play("Die");
		yield return base.NormalDieEffect();
		
		// Reset depth so bullets pass underneath
		sprite.GameObject.transform.SetDepth(Constants.DepthOrder.DeadEnemies);

        PostDeathEffect();
	}
}
