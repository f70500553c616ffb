/*
 * Drives a tile-stepping enemy that wanders one tile at a time and eats bombs on neighbouring
 * tiles. A single Move coroutine runs this behaviour; it is started on spawn and stopped on
 * despawn, Stop or death. Each pass through it is either a decision frame or a slide frame. A
 * decision frame snaps the body to its target tile, checks the neighbouring tiles for a bomb and
 * picks a direction; slide frames move the body toward that tile. The _reserver collider sits on
 * the destination tile, so the tile is claimed before the body arrives. Freeze, thaw and teleport
 * hooks reach the coroutine by pausing or resuming it and through the hasBeenFrozen and teleported
 * flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Coroutines;
using Core;
using ConstantTypes = Core.ConstantTypes;
using World;
using World.Interfaces;
using Core.Collision;
using Core.Utility;

public class Pancake : Enemy
{
    public override ObjectType Type { get { return ObjectType.Pancake; } }
	public override int UpdateOrder { get { return Constants.UpdateOrder.Turnip; } }
	public override int StartOrder { get { return Constants.StartupOrder.Turnip; } }
    public Vector2 Position { get { return Position2D.Position; } set { Position2D.Position = value; } }

    [SerializeField]
    private RectCollider _reserver;
    private ICoroutineID moveCoroutine;

    [SerializeField]
    private AudioSource[] _eatBombSounds;

    [SerializeField]
    private AudioSource[] _moveSounds;

    /// <summary>
    /// Filled by CanColliderBeHere during the bomb check and cleared after each check. When a check
    /// finds a blocker, this list must hold exactly one entry, or Move throws.
    /// </summary>
    private List<RectCollider> bombs = new List<RectCollider>(1);

    private Direction direction = Direction.Right;

    /// <summary>
    /// Set by OnTeleport and read at the top of the next Move iteration, which adopts the new
    /// position and cancels the step in progress.
    /// </summary>
    private bool teleported;

    private SpriteAnimation sprite;
    public override SpriteAnimation Sprite { get { return sprite; } }

    /// <summary>
    /// Captured in Initialize so that OnFreezeShake offsets from a fixed base instead of piling
    /// shakes on top of each other.
    /// </summary>
    private Vector2 originalSpriteLocalPosition;

    /// <summary>
    /// Set by OnFreeze. The coroutine is paused while frozen, so Move only sees this after thawing,
    /// and uses it to abandon an eat animation.
    /// </summary>
    private bool hasBeenFrozen = false;

    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);

        sprite = Services.AnimationManager.CreateAnimation("Pancake", transform);
        Set(Constants.Pancake, sprite.GameObject, true);
        sprite.Play("Move");
    }

	public override void Initialize()
	{
		base.Initialize();
        originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
	}

    public override void Cleanup()
    {
        base.Cleanup();
        sprite.Destroy();
    }

	protected override void OnSpawn()
	{
		base.OnSpawn();
        _reserver.Register();
        _reserver.Tag = Character;
		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        // Unsubscribed again in OnDespawn, so each spawn adds the handler once.
        Character.BurnedCallback += OnBurned;
        sprite.Play("Move");
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();
        _reserver.Tag = null;
        _reserver.Unregister();
		moveCoroutine.Stop();
		moveCoroutine = null;

        Character.BurnedCallback -= OnBurned;
	}

    public override void Stop()
    {
        base.Stop();

        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;
    }

	private IEnumerator Move()
	{
		direction = Direction.Right;
		var newDirection = (Direction)Random.Range(0, (int)Direction.Count - 1);
		var newPosition = Position;
		var step = Vector2.zero;
		var numSteps = 0;
        teleported = false;

		while (true)
		{
            // A teleport moved the body, so the old target is dropped and numSteps is zeroed,
            // forcing a fresh decision from the new spot.
            if (teleported)
            {
                newPosition = Position;
                numSteps = 0;
                teleported = false;
            }

			if (numSteps == 0)
			{
				// Snapping to the target removes any rounding drift left by adding step numSteps
				// times.
				Position = newPosition;
                _reserver.Position = newPosition;

                // The collider is narrowed to bomb tags so the neighbour test reports bombs and
                // nothing else; the old tags are restored on every path out of the loop.
                var oldTags = Character.Collider.CollidesWithTags;
                Character.Collider.CollidesWithTags = CollisionTags.Bomb;

                // Eaten Bomb logic
				for (int i = 0; i < (int)Direction.Count; ++i)
				{
					// A false result means something with a bomb tag occupies the neighbouring
					// tile in direction i; the blocking colliders come back in bombs.
					if (!CollisionManager.CanColliderBeHere(Character.Collider, Position + ((Direction)i).GetVectorFromDirection(), false, bombs))
					{
                        if (bombs.Count != 1)
                        {
                            throw new System.Exception("Found more than one bomb on a tile?");
                        }

                        Character.Collider.CollidesWithTags = oldTags;

                        var bomb = bombs[0].Tag as Bomb;
                        // Another eater has already claimed this bomb, so the search stops without
                        // playing anything.
                        if (bomb.IsTaggedAsEaten)
                        {
                            break;
                        }

                        bomb.IsTaggedAsEaten = true;

                        // Play eat sound
                        Services.AudioManager.PlayOneShot(_eatBombSounds, transform.position);

						// The direction's name is appended, so a bomb to the Left plays EatLeft.
						var animationName = "Eat" + (Direction)i;
						sprite.Play(animationName);
                        var bombEaten = false;
						while (!sprite.IsDone)
						{
                            // Handle freezes
                            if (hasBeenFrozen)
                            {
                                hasBeenFrozen = false;
                                break;
                            }
                            
							// The bomb is consumed on frame 2 of the eat clip. bombEaten makes
							// Eaten run once, however many frames the clip stays on frame 2.
							if (!bombEaten && sprite.GetAnimation(animationName).CurrentFrame == 2)
							{
								var b = bombs[0].Tag as Bomb;
								if (b != null)
								{
									b.Eaten();
								}

								bombEaten = true;
							}
							
							yield return null;
						}

						// At most one bomb is eaten per decision frame.
						break;
					}
				}

                bombs.Clear();

                Character.Collider.CollidesWithTags = oldTags;

				// Pick new direction
				newDirection = (Direction)Random.Range(0, (int)Direction.Count - 1);
                // The player body is left out of the walkability test so the player does not block
                // direction choice; it is added back after the search.
                Character.Collider.CollidesWithTags &= ~CollisionTags.PlayerBody;
                var loopCounter = 0;
                var isStuck = false;
				while (!CollisionManager.CanColliderBeHere(Character.Collider, Position + newDirection.GetVectorFromDirection()))
				{
					// Rotates to the previous direction, wrapping below 0 to the last value; for
					// example, 0 becomes Count - 1.
					newDirection = (Direction)(--newDirection);
					if (newDirection < 0)
					{
						newDirection = (Direction)((int)Direction.Count - 1);
					}

					// After four failed rotations the pancake is stuck. It stays put, and because
					// numSteps is still 0 it tries again on the next frame.
					if (++loopCounter == 4)
					{
						isStuck = true;
						break;
					}
				}

				Character.Collider.CollidesWithTags |= CollisionTags.PlayerBody;

				if (!isStuck)
				{
					direction = newDirection;
					newPosition = Position + direction.GetVectorFromDirection();
	                _reserver.Position = newPosition;

					// step is one frame of movement along the new direction. For example,
					// MoveSpeed 3 with Elapsed 1/60 gives a step length of 0.05, so numSteps
					// rounds 1 / 0.05 to 20 frames for one unit.
					step = (newPosition - Position).normalized * ((Core.ConstantTypes.Character)Data).MoveSpeed * Constants.Elapsed;
	                
	                // Using numSteps can cause overshooting
					numSteps = Mathf.RoundToInt(1.0f / step.magnitude);
					sprite.Play("Move");

	                // Play move sound
	                Services.AudioManager.PlayOneShot(_moveSounds, transform.position);
				}
			}
			else
			{
				// Each frame advances by one step while the reserver stays on the destination.
				--numSteps;
				Position += step;
                _reserver.Position = newPosition;

                // Handle freezes
                if (hasBeenFrozen)
                {
                    // A freeze during a slide only needs clearing here, so it cannot later cut
                    // short an eat animation.
                    hasBeenFrozen = false;
                }
			}

            // Returns to the Move clip once one-shot clips, such as an eat animation, finish.
            if (sprite.IsDone)
            {
                sprite.Play("Move");
            }
			yield return null;
		}
	}

	public override void LateTick()
	{
		base.LateTick();
	}

	protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
	{
		base.OnTakeDamage(damage, knockForce, damageType);
	}
    
    public override void Launch()
    {
        base.Launch();
        sprite.Play("Launched");
    }

    public override void OnTeleport()
    {
        base.OnTeleport();
        teleported = true;
    }

    protected override void OnFreeze()
    {
        base.OnFreeze();
        moveCoroutine.Pause();
        sprite.Play("Frozen");
        // Removing EnemyTouchDamage stops OnBodyCollision from hurting the player while frozen;
        // OnThaw adds it back.
        Character.Collider.CollisionTags &= ~CollisionTags.EnemyTouchDamage;

        hasBeenFrozen = true;
    }

    protected override void OnThaw()
    {
        base.OnThaw();
        // The handle is null if Stop or OnDespawn already ended the coroutine.
        if (moveCoroutine != null)
        {
            moveCoroutine.Resume();
        }
        sprite.Play("Move");
        Character.Collider.CollisionTags |= CollisionTags.EnemyTouchDamage;
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);
        // The shake vector replaces the previous offset rather than adding to it.
        sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
    }

    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        base.OnBodyCollision(self, other);
        // A collider tagged EnemyDetonator whose parent holds a Bomb hurts the pancake. The
        // knockback runs along the general direction from the bomb's centre to the pancake's.
        if (other.CollisionTags.IsBit(CollisionTags.EnemyDetonator))
        {
            var bomb = other.transform.parent.GetComponent<Bomb>();
            if (bomb != null)
            {
                // Own explosion
                var dir = (self.Center - other.Center).GeneralDirectionFromVector();
                Character.TakeDamage(Constants.Bomb.EnemyDamage, dir.GetVectorFromDirection() * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
            }
        }

        // Touch damage pushes the player along the line from the pancake's centre to the player's.
        if (self.CollisionTags.IsBit(CollisionTags.EnemyTouchDamage) && other.CollisionTags.IsBit(CollisionTags.PlayerBody))
        {
            var knockForce = (other.Center - self.Center).normalized * ((ConstantTypes.Enemy)Constants.Pancake).KnockBackForce;
            Services.Player.Character.TakeDamage(((ConstantTypes.Enemy)Constants.Pancake).Damage, knockForce, DamageType.Bump);
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        moveCoroutine.Stop();
    }

	protected override IEnumerator NormalDieEffect()
	{
        Character.ShadowSprite.Visible = false;

        sprite.Play("Explode");
        sprite.GameObject.transform.localPosition += new Vector3(0, 0, 1);
		yield return base.NormalDieEffect();

        // Waits for the Explode clip to finish after the base effect, then hides the sprite with a
        // clear colour and runs PostDeathEffect.
        while (!Sprite.IsDone)
        {
            yield return null;
        }
        
        sprite.Color = Color.clear;

        PostDeathEffect();
	}

	protected override IEnumerator FlyDieEffect()
	{
        sprite.Paused = true;
        GlobalProfile.Instance.UnlockAchivement(Achivement.StratosphericPicnic);
        yield return base.FlyDieEffect();
        
        PostDeathEffect();
	}

    protected override IEnumerator MeltDieEffect()
    {
        sprite.Visible = false;
        yield return base.MeltDieEffect();

        PostDeathEffect();
    }

    private bool OnBurned()
    {
        // Burning a frozen pancake melts it and reports true; otherwise it reports false and does
        // nothing here.
        if (IsFrozen)
        {
            Melt();
            return true;
        }

        return false;
    }

    public override void EnterTransitionEnd()
    {
        base.EnterTransitionEnd();
        Position2D.AutoDepth = true;
    }
}
