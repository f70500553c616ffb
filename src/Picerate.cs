/*
 * Runs a hovering melee enemy that wanders, strikes the player on contact and parries attacks
 * while facing the player. Four coroutines cooperate. Bobbing moves the sprite up and down, and
 * Move drives walking and the looping movement sound. Move starts Attack once OnBodyCollision has
 * set IsAttacking, and Block starts Blocking, which pauses Move until the block clip ends. Move
 * reads IsAttacking and Character.IsKnocked through CanMove to cut a walk short. OnDespawn and
 * Stop end whichever coroutines are running.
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

public class Picerate : Enemy, IBlockableEnemy
{
    public override int UpdateOrder { get { return Constants.UpdateOrder.Picerate; } }
    public override int StartOrder { get { return Constants.StartupOrder.Picerate; } }
    public override ObjectType Type { get { return ObjectType.Picerate; } }

    [SerializeField]
    private AudioSource[] _attackSound;

    [SerializeField]
    private AudioSource[] _moveSound;

    [SerializeField]
    private AudioSource[] _blockStickSounds;

    [SerializeField]
    private AudioSource[] _blockSwordSounds;

    /// <summary>
    /// Looping movement sound created by Move and parented to the enemy; its object is destroyed on
    /// despawn.
    /// </summary>
    private AudioSource loopSound;

    private ICoroutineID moveCoroutine;
    /// <summary>
    /// Non-null only while a block clip plays; Block checks this to refuse starting a second block.
    /// </summary>
    private ICoroutineID blockCoroutine;
    private ICoroutineID bobbingCoroutine;
    private ICoroutineID attackCoroutine;

    private Direction moveDirection;

    private SpriteAnimation sprite;

    /// <summary>
    /// Walking halts while knocked back or while an attack is pending or running.
    /// </summary>
    private bool CanMove { get { return !Character.IsKnocked && !IsAttacking; } }

    public bool IsAttacking { get; private set; }

    public bool CanBlock
    {
        get
        {
            // Blocking works only while the enemy's move direction matches the player's general
            // direction from it.
            return CheckIfFacingIttle();
        }
    }

    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);

        sprite = Services.AnimationManager.CreateAnimation("Picerate", transform);
        // Kept hidden until OnSpawn.
        sprite.Visible = false;
        Set(Constants.Picerate, gameObject, false);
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

        sprite.Visible = true;

        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());

        IsAttacking = false;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();

        if (loopSound != null)
        {
            Destroy(loopSound.gameObject);
        }

        // Move and Bobbing are always started in OnSpawn, so they are stopped unguarded; the
        // attack and block handles exist only some of the time.
        moveCoroutine.Stop();
        moveCoroutine = null;

        bobbingCoroutine.Stop();
        bobbingCoroutine = null;

        if (attackCoroutine != null)
        {
            attackCoroutine.Stop();
            attackCoroutine = null;
        }

        if (blockCoroutine != null)
        {
            blockCoroutine.Stop();
            blockCoroutine = null;
        }
    }

    public override void Stop()
    {
        base.Stop();

        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;
        if (blockCoroutine != null)
        {
            blockCoroutine.Stop();
            blockCoroutine = null;
        }

        if (attackCoroutine != null)
        {
            attackCoroutine.Stop();
            attackCoroutine = null;
        }
    }

    public override void Tick()
    {
        base.Tick();
    }

    void LateUpdate()
    {
        if (loopSound != null)
        {
            // Runs after the frame's updates, passing the parented sound's position through
            // AudioManager.ToAudioPosition every frame.
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
        }
    }

    private IEnumerator Bobbing()
    {
        float counter = 0;

        var startY = sprite.Transform.localPosition.y;

        while (true)
        {
            // The phase advances by 3 times Elapsed per frame and wraps at 2 pi to stay small. One
            // full bob therefore takes 2 pi / 3, about 2.09 units of Elapsed time.
            counter += Constants.Elapsed * 3f;

            if (counter > Mathf.PI * 2)
            {
                counter -= Mathf.PI * 2;
            }

            var pos = sprite.Transform.localPosition;

            // Amplitude 0.08 around the local height read at start; for example, a phase of pi/2
            // lifts the sprite to startY + 0.08.
            var sin = Mathf.Sin(counter) * 0.08f;
            pos.y = startY + sin;

            sprite.Transform.localPosition = pos;

            yield return null;
        }
    }

    private IEnumerator Move()
    {
        // Play loop sound
        loopSound = Services.AudioManager.Play(_moveSound, transform.position);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;
        
        Character.IsVisible = true;

        float moveTime = 0.0f;
        var wasBlocked = false;

        sprite.Play("Walk" + moveDirection);

        while (true)
        {
            var newDirection = FindNewWalkDirection(wasBlocked);
            moveDirection = newDirection;

            // The walk clip is restarted only when the new direction's clip differs from the one
            // playing, so picking the same direction again does not restart the animation.
            if (sprite.PackedSprite.GetAnim("Walk" + newDirection).index != sprite.PackedSprite.CurAnimIndex)
            {
                sprite.Play("Walk" + moveDirection);
            }

            moveTime = GetNewMoveTime();
            wasBlocked = false;

            while (moveTime > 0)
            {
                moveTime -= Constants.Elapsed;

                // A contact that sets IsAttacking, or a knockback, ends the walk early.
                if (!CanMove)
                {
                    break;
                }

                // Don't collide with the player while the player is invincible
                var oldTags = Character.Collider.CollidesWithTags;
                if (Services.Player.Character.IsInvincible)
                {
                    Character.Collider.CollidesWithTags &= ~CollisionTags.PlayerBody;
                }

                if (!Character.Move(moveDirection))
                {
                    // wasBlocked makes the next FindNewWalkDirection skip this direction.
                    wasBlocked = true;
                    // Tags are restored here because the restore below is skipped on this path.
                    Character.Collider.CollidesWithTags = oldTags;
                    break;
                }

                Character.Collider.CollidesWithTags = oldTags;

                yield return null;
            }

            // After knockback the enemy waits until it ends, then starts a new walk at once,
            // skipping the sound pause and the attack check.
            if (Character.IsKnocked)
            {
                while (Character.IsKnocked)
                {
                    yield return null;
                }

                continue;
            }

            // Pause loop sound
            loopSound.Pause();

            // The attack runs as its own coroutine and Move waits on it, so walking resumes only
            // after the strike finishes or Block stops it.
            if (IsAttacking)
            {
                attackCoroutine = Services.CoroutineManager.StartCoroutine(Attack());

                while (attackCoroutine.Active)
                {
                    yield return null;
                }
            }

            // Resume loop sound
            loopSound.Play();

            yield return null;
        }
    }

    private IEnumerator Attack()
    {
        // Faces the player's general direction at the moment the attack starts, and fixes the
        // knockback along that direction.
        moveDirection = (Services.Player.Character.Center - Character.Center).GeneralDirectionFromVector();
        var knockBackForce = moveDirection.GetVectorFromDirection() * ((ConstantTypes.Enemy)Constants.JennyRichGreen).KnockBackForce;

        Services.AudioManager.PlayOneShot(_attackSound, transform.position);

        var animationName = "Attack" + moveDirection;
        var attackLength = sprite.GetAnimation(animationName).Length;
        sprite.Play(animationName);

        // The hit lands 40% into the clip and the remaining 60% plays out afterwards. For example,
        // a clip of length 0.5 hits after 0.2 and ends at 0.5.
        yield return Core.Utility.Coroutines.WaitForTime(attackLength * 0.4f);

        Services.Player.Character.TakeDamage(((ConstantTypes.Enemy)Constants.JennyRichGreen).Damage, knockBackForce, DamageType.Sword);

        yield return Core.Utility.Coroutines.WaitForTime(attackLength * 0.6f);

        // Clearing the flag ends Move's wait and lets OnBodyCollision queue another attack.
        IsAttacking = false;
    }

    private float GetNewMoveTime()
    {
        return Random.Range(Constants.JennyRichGreen.MinWalkTime, Constants.JennyRichGreen.MaxWalkTime);
    }

    private Direction FindNewWalkDirection(bool wasBlocked)
    {
        // Pick a random direction
        var dirIndex = Random.Range(0, (int)Direction.Count);

        // Iterate through until we find a valid direction
        for (int i = 0; i < (int)Direction.Count; ++i)
        {
            var index = (dirIndex + i) % (int)Direction.Count;

            // If we were blocked last time, don't try to walk back in the same direction
            // that we just tried to before. This causes us to get stuck
            if (wasBlocked && index == (int)moveDirection)
            {
                continue;
            }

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

    private Direction GetPlayerDirection()
    {
        var diff = Services.Player.Character.Center - Character.Center;

        // Picks the axis with the larger distance, and a tie goes to the vertical axis. For
        // example, a difference of (3, -1) gives Right, and (1, -1) gives Up because y is
        // negative.
        if (System.Math.Abs(diff.x) > System.Math.Abs(diff.y))
        {
            return diff.x > 0 ? Direction.Right : Direction.Left;
        }
        else
        {
            return diff.y > 0 ? Direction.Down : Direction.Up;
        }
    }

    public bool CheckIfFacingIttle()
    {
        return GetPlayerDirection() == moveDirection;
    }

    public void Block()
    {
        // The hit is ignored while a block is already playing or while the enemy is invincible.
        if (blockCoroutine == null && !Character.IsInvincible)
        {
            if (moveCoroutine != null)
            {
                moveCoroutine.Pause();
            }

            // A block cancels a pending or running attack, so the parried hit never reaches the
            // player.
            if (attackCoroutine != null && attackCoroutine.Active)
            {
                attackCoroutine.Stop();
            }

            IsAttacking = false;

            blockCoroutine = Services.CoroutineManager.StartCoroutine(Blocking());
            
            // The stick sound plays when the current weapon is a Stick or derives from it;
            // anything else gets the sword sound.
            if ((Services.Player.CurrentWeapon as Stick) != null) 
            {
                Services.AudioManager.PlayOneShot(_blockStickSounds, transform.position);
            }
            else
            {
                Services.AudioManager.PlayOneShot(_blockSwordSounds, transform.position);
            }
        }
    }

    private IEnumerator Blocking()
    {
        // Make particles
        Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);

        var animationName = "Block" + moveDirection;
        var attackLength = sprite.GetAnimation(animationName).Length;
        sprite.Play(animationName);

        // Waits out the whole block clip before walking again.
        yield return Core.Utility.Coroutines.WaitForTime(attackLength);

        // Reset move animation
        sprite.Play("Walk" + moveDirection);

        if (moveCoroutine != null)
        {
            moveCoroutine.Resume();
        }

        // Clearing the handle lets Block start again.
        blockCoroutine = null;
    }

    protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
    {
        base.OnTakeDamage(damage, knockForce, damageType);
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

        // Contact only flags the attack; Move sees the flag through CanMove and starts Attack. No
        // new strike is queued while the enemy is frozen, attacking or knocked back, or while the
        // player is invincible.
        if (!IsFrozen && other.CollisionTags.IsBit(CollisionTags.PlayerBody) && !IsAttacking && !Character.IsKnocked && !Services.Player.Character.IsInvincible)
        {
            IsAttacking = true;
        }
    }

    protected override IEnumerator FlyDieEffect()
    {
        sprite.PackedSprite.PauseAnim();
        return base.FlyDieEffect();
    }

    protected override IEnumerator NormalDieEffect()
    {
        // The sprite is hidden at once and replaced by a melt particle effect.
        sprite.Visible = false;
        Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", transform);
        yield return base.NormalDieEffect();
        // After the base effect, the body moves to the dead-enemy depth.
        sprite.GameObject.transform.SetDepth(Constants.DepthOrder.DeadEnemies);
    }
}
