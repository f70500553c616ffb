/*
 * Drives a cactus enemy that sleeps until woken, then walks toward the player in short hops and
 * fires a ring of thorns between walks. The Move coroutine runs the behaviour loop, and Update
 * starts a Jump coroutine on a set frame of the Walk animation. Jump writes jumpVelocity, which
 * three things read: Move moves the body only while it is above zero, and FixedUpdate uses it to
 * lift the sprite and shrink the shadow. Damage, thorn contact with the player and thawing set
 * wakeUp, which ends the sleep loop. Freeze and thaw pause and resume both coroutines and restore
 * the last animation.
 */
#region Using Statements

using System;
using System.Collections;
using UnityEngine;

using Core;
using Coroutines;
using Collision = Core.Collision;
using CactusConstants = Core.ConstantTypes.Enemies.Cactus;
using Core.Utility;

using Point = Core.Point;

#endregion

public class Cactus : Enemy
{
    #region Fields
    #region Serialized Fields

    /// <summary>
    /// Returned by Type, so each placed instance can report its own ObjectType instead of a fixed
    /// one.
    /// </summary>
    [SerializeField]
    private World.ObjectType _realType = World.ObjectType.Cactus;
    [SerializeField]
    private CactusConstants _constants;
    [SerializeField]
    private String _spriteAnim = "Cactus";
    [SerializeField]
    private Thorn _thornPrefab;
    [SerializeField]
    private AudioSource[] _shootingSounds;
    [SerializeField]
    private AudioSource[] _movementSounds;
    [SerializeField]
    private AudioSource _wakeupSound;

    #endregion

    /// <summary>
    /// Handles from the coroutine manager, kept so despawn, stop and freeze can stop, pause or
    /// resume the walk loop and the current hop.
    /// </summary>
    private Coroutines.ICoroutineID moveCoroutine;
    private Coroutines.ICoroutineID jumpCoroutine;
    private SpriteAnimation sprite;
    private Boolean wakeUp;
    /// <summary>
    /// Hop progress shared by Jump (writer), Move and FixedUpdate (readers): 0 on the ground, 1 at
    /// the top of a hop.
    /// </summary>
    private Single jumpVelocity;
    private Single spriteStartY;
    private Single spritePeakY;
    private Vector3 shadowStartScale;
    private Vector3 shadowFloorScale;
    /// <summary>
    /// Gates Update and FixedUpdate. Initialize sets it, and despawn and Stop clear it.
    /// </summary>
    private Boolean isActive;
    /// <summary>
    /// Last animation started through PlayAnimation. OnThaw replays it because "Frozen" is played
    /// directly and does not overwrite it.
    /// </summary>
    private String currentAnimation;
    private Timer jumpTimer;
    private Vector2 originalSpriteLocalPosition;

    // Previous frame of the walk animation.
    private Int32 prevFrame = -1;

    #endregion
    #region IUpdatable

    public override int UpdateOrder { get { return Constants.UpdateOrder.Cactus; } }

    #endregion
    #region IRoomObject

    public override int StartOrder { get { return Constants.StartupOrder.Cactus; } }
    public override World.ObjectType Type { get { return this._realType; } }

    #endregion
    #region IDamageable

    public bool CanBlock { get { return true; } }

    #endregion

    #region VisualRoomObject

    public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        this.sprite = Services.AnimationManager.CreateAnimation(this._spriteAnim, this.transform);
        // Passes the constants and sprite object to the base class. The jump baselines below are
        // read from the sprite and shadow as they are at this point.
        this.Set(this._constants, this.sprite.GameObject);

        this.spriteStartY = this.sprite.Transform.localPosition.y;
        // The sprite rises 0.4 units at the top of a hop, and the shadow shrinks to half size
        // there.
        this.spritePeakY = this.spriteStartY + 0.4f;
        this.shadowStartScale = this.Character.ShadowSprite.Transform.localScale;
        this.shadowFloorScale = this.shadowStartScale * 0.5f;
    }
    private void OnDestroy()
    {
        if (this.jumpTimer != null)
            this.jumpTimer.Destroy();
    }

    #endregion
    #region IStartableRoomObject

    public override void Initialize()
    {
        base.Initialize();
        this.wakeUp = false;
        this.isActive = true;
    }
    public override void Cleanup()
    {
        base.Cleanup();
        this.sprite.Destroy();
    }

    #endregion
    #region Spawnable

    protected override void OnSpawn()
    {
        base.OnSpawn();
        // The whole sleep, walk and fire cycle runs in this one coroutine from spawn until despawn
        // or Stop.
        this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move());
    }
    protected override void OnDespawn()
    {
        base.OnDespawn();
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;
        this.isActive = false;
        this.jumpCoroutine.Stop();
        this.jumpCoroutine = null;
    }
    public override void Stop()
    {
        base.Stop();
        // Hides the sprite as well as stopping both coroutines, so the cactus vanishes in place.
        this.sprite.Visible = false;
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;
        this.jumpCoroutine.Stop();
        this.jumpCoroutine = null;
        this.isActive = false;
    }

    #endregion

    public override void Tick()
    {
        base.Tick();
    }

    #region Tools

    private void PlayAnimation(String anim)
    {
        this.currentAnimation = anim;
        this.sprite.Play(anim);
    }

    #endregion
    #region Corountines

    private IEnumerator Move()
    {
        Single moveTime = 0;
        // Compared against sqrMagnitude so the per-frame check needs no square root. For example,
        // a WakeUpDistance of 3 gives 9.
        Single wakeUpDist2 = this._constants.WakeUpDistance * this._constants.WakeUpDistance;

        // Sleep till player is close enough.
        this.PlayAnimation("Sleep");
        // wakeUp can also be set from outside this loop by damage, a thorn hit on the player, or
        // thawing, so any of these ends the sleep early.
        while (!this.wakeUp)
        {
            Vector2 D = Services.Player.Character.FeetPosition - this.Character.FeetPosition;
            if (D.sqrMagnitude < wakeUpDist2)
            {
                this.wakeUp = true;
            }
            yield return null;
        }

        // Actual wakeup.
        this.PlayAnimation("Wakeup");
        Services.AudioManager.PlayOneShot(this._wakeupSound,(Vector2)this.transform.position,AudioManager.AudioLayer.World);
        // Waits for the one-shot Wakeup animation to finish before the first walk.
        while (!this.sprite.IsDone)
        {
            yield return null;
        }

        Vector2 moveDir = Vector2.zero;

        while (true)
        {
            // Each walk lasts a random time between MinWalkTime and MaxWalkTime. The direction is
            // re-aimed at the player at its start.
            moveTime = UnityEngine.Random.Range(this._constants.MinWalkTime, this._constants.MaxWalkTime);
            Single moveTimeMax = moveTime;
            moveDir = (Services.Player.Character.FeetPosition - this.Character.FeetPosition).normalized;

            this.PlayAnimation("Walk");
            this.sprite.GetAnimation("Walk").Loop = true;
            while (moveTime > 0)
            {
                // While knocked back, the walk timer does not run down, so knockback does not
                // shorten the walk.
                while (this.Character.IsKnocked)
                {
                    yield return null;
                }
                moveTime -= Constants.Elapsed;

                // Falls from near 1 at the start of the walk to 0 at its end.
                Single moveFraction = moveTime / moveTimeMax;

                Vector2 wantDir = (Services.Player.Character.FeetPosition - this.Character.FeetPosition).normalized;
                Single curAngle = Mathf.Atan2(moveDir.y, moveDir.x);
                // Signed angle from moveDir to wantDir, found with atan2(cross, dot). Only its
                // sign is used, to pick the turning direction.
                Single difAngle = Mathf.Atan2(moveDir.x * wantDir.y - moveDir.y * wantDir.x, moveDir.x * wantDir.x + moveDir.y * wantDir.y);
                // Turns at TurnSpeed scaled by (1 - moveFraction). The cactus barely turns early
                // in a walk and turns fastest near its end, so a player who sidesteps early is
                // followed late.
                curAngle += (difAngle > 0 ? this._constants.TurnSpeed : -this._constants.TurnSpeed) * Constants.Elapsed * (1 - moveFraction);
                moveDir = new Vector2(Mathf.Cos(curAngle), Mathf.Sin(curAngle));

                // No gliding allowed!
                if (this.jumpVelocity > 0)
                {
                    // Tags are saved and restored around the move. The cactus passes through an
                    // invincible player for this one step instead of being stopped by them.
                    Collision.CollisionTags oldTags = this.Character.Collider.CollidesWithTags;
                    if (Services.Player.Character.IsInvincible)
                        this.Character.Collider.CollidesWithTags &= ~Collision.CollisionTags.Player;
                    // Speed is blended by moveFraction between MoveSpeed and (MoveSpeed + 2.25) *
                    // 2.2. For example, a MoveSpeed of 1 gives a far end of 7.15.
                    this.Character.Move(moveDir, Misc.SmoothStep(this._constants.MoveSpeed, (this._constants.MoveSpeed + 2.25f) * 2.2f, moveFraction));
                    this.Character.Collider.CollidesWithTags = oldTags;
                }
                yield return null;
            }
            // Turning off looping lets the current Walk cycle play out, so the IsDone wait ends on
            // a whole cycle.
            this.sprite.GetAnimation("Walk").Loop = false;
            while (!this.sprite.IsDone)
            {
                yield return null;
            }
            this.PlayAnimation("Fire");
            // One frame passes between starting Fire and spawning thorns.
            yield return null;
            this.Fire();
            while (!this.sprite.IsDone)
            {
                yield return null;
            }
            yield return null;
        }
    }
    
    #endregion

    private void Update()
    {
        if (!this.isActive)
            return;
        // Reads the Walk animation's frame even when another animation is playing. The hop fires
        // on the frame change into frame 2, not on every frame that stays at 2.
        Int32 curFrame = this.sprite.GetAnimation("Walk").CurrentFrame;
        if (curFrame == 2 && this.prevFrame != curFrame)
        {
            // Set above zero at once so Move can move before the Jump coroutine writes its first
            // value.
            this.jumpVelocity = 0.01f;
            this.jumpCoroutine = Services.CoroutineManager.StartCoroutine(this.Jump());

            Services.AudioManager.PlayOneShot(this._movementSounds,(Vector2)this.transform.position,AudioManager.AudioLayer.World);
        }
        this.prevFrame = curFrame;
    }

    private IEnumerator Jump()
    {
        Single jumpTime = 0.15f;

        if (this.jumpTimer == null)
            this.jumpTimer = new Timer(jumpTime);
        else
            this.jumpTimer.Restart(jumpTime);
        while (!this.jumpTimer.Done)
        {
            Single mu = this.jumpTimer.Percent;
            // p * (1 - p) peaks at 0.25 when p = 0.5, so multiplying by 4 gives an arch from 0
            // through 1 and back. For example, p = 0.25 gives 0.75.
            mu = mu * (1 - mu);
            this.jumpVelocity = mu * 4;
            yield return null;
        }
        // Zero ends movement in Move and snaps the sprite and shadow back in FixedUpdate.
        this.jumpVelocity = 0;
    }
    private void FixedUpdate()
    {
        if (!this.isActive)
            return;
        if (!this.IsFrozen)
        {
            // While frozen, the position saved by OnFreeze is kept, so shake offsets are measured
            // from where the cactus froze.
            this.originalSpriteLocalPosition = this.sprite.GameObject.transform.localPosition;
        }
        Vector3 sprPos = this.sprite.Transform.localPosition;
        Vector3 shadowScale = this.Character.ShadowSprite.Transform.localScale;
        if (this.jumpVelocity == 0)
        {
            sprPos.y = this.spriteStartY;
            shadowScale = this.shadowStartScale;
        }
        else
        {
            // jumpVelocity is the blend amount, so the sprite sits at spriteStartY on the ground
            // and at spritePeakY at the top of the arch. The shadow uses 1 - jumpVelocity and
            // reaches half size at the peak.
            sprPos.y = Misc.LinearStep(this.spriteStartY, this.spritePeakY, this.jumpVelocity);
            shadowScale = Misc.LinearStep(this.shadowFloorScale, this.shadowStartScale, 1 - this.jumpVelocity);
        }
        this.sprite.Transform.localPosition = sprPos;
        this.Character.ShadowSprite.Transform.localScale = shadowScale;
    }

    private void Fire()
    {
        Services.AudioManager.PlayOneShot(this._shootingSounds,(Vector2)this.transform.position,AudioManager.AudioLayer.World);
        // Eight thorns at 45-degree steps (angle i * 2π / 8). All start from the collider centre.
        for (int i = 0; i < 8; i++)
        {
            Thorn thorn = Instantiate(this._thornPrefab) as Thorn;
            Single angle = 2f * Mathf.PI * i / 8f;
            Vector2 direction = new Vector2((Single)Math.Cos(angle), (Single)Math.Sin(angle));
            thorn.Fire(direction, this.Character.Collider.Center);
        }
    }

    #region Overrides

    #region Enemy

    protected override void OnDeath()
    {
        base.OnDeath();
    }
    public override void Launch()
    {
        base.Launch();
    }

    #endregion
    #region Living

    protected override void OnBodyCollision(Collision.RectCollider self, Collision.RectCollider other)
    {
        base.OnBodyCollision(self, other);
        // Only contact between this cactus's thorn-tagged collider and a player collider hurts the
        // player.
        if ((self.CollisionTags & Collision.CollisionTags.Thorns) != 0
            && (other.CollisionTags & Collision.CollisionTags.Player) != 0)
        {
            // The knockback points from the cactus toward the player, scaled by KnockBackForce.
            Vector2 knockForce = (other.Center - self.Center).normalized;
            knockForce *= this._constants.KnockBackForce;
            Services.Player.Character.TakeDamage(this._constants.Damage, knockForce, DamageType.Bump);

            this.wakeUp = true;
        }
    }
    protected override void OnTakeDamage(Int32 damage, Vector2 knockForce, DamageType damageType)
    {
        base.OnTakeDamage(damage, knockForce, damageType);
        this.wakeUp = true;
    }

    #endregion
    #region Damageable

    protected override void OnFreeze()
    {
        base.OnFreeze();
        // Saved so OnFreezeShake can offset the sprite from this resting point.
        this.originalSpriteLocalPosition = (Vector2)this.sprite.GameObject.transform.localPosition;
        if (this.moveCoroutine != null)
            this.moveCoroutine.Pause();
        if (this.jumpCoroutine != null)
            this.jumpCoroutine.Pause();
        // Played directly instead of through PlayAnimation, so currentAnimation keeps the
        // animation to resume on thaw.
        this.sprite.Play("Frozen");

        // Drops the Enemy tag while frozen. OnThaw adds it back.
        this.Character.Collider.CollisionTags &= ~Collision.CollisionTags.Enemy;
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);
        this.sprite.GameObject.transform.localPosition = this.originalSpriteLocalPosition + vector;
    }
    protected override void OnThaw()
    {
        base.OnThaw();
        if (this.moveCoroutine != null)
            this.moveCoroutine.Resume();
        if (this.jumpCoroutine != null)
            this.jumpCoroutine.Resume();

        // currentAnimation is null only if nothing has played through PlayAnimation yet.
        if (this.currentAnimation != null)
            this.sprite.Play(this.currentAnimation);
        else
            this.sprite.Play("Sleep");

        this.Character.Collider.CollisionTags |= Collision.CollisionTags.Enemy;

        // A thawed cactus never goes back to sleep.
        this.wakeUp = true;
    }

    #endregion
    #region DyingEnemy

    protected override System.Collections.IEnumerator FlyDieEffect()
    {
        // Freezes the sprite's current frame before the base fly-away death runs.
        this.sprite.PackedSprite.PauseAnim();
        return base.FlyDieEffect();
    }
    protected override IEnumerator NormalDieEffect()
    {
        this.sprite.Play("Explode");
        yield return base.NormalDieEffect();
    }
    protected override IEnumerator MeltDieEffect()
    {
        this.sprite.Visible = false;
        // The sprite is hidden for the whole melt. PostDeathEffect runs only after the base melt
        // effect finishes.
        yield return base.MeltDieEffect();
        this.PostDeathEffect();
    }

    #endregion
    #region IIceShootable

    private Boolean OnBurned()
    {
        // Fire affects the cactus only while it is frozen, where it melts it. The return value
        // reports whether the burn was handled.
        if (this.IsFrozen)
        {
            this.Melt();
            return true;
        }
        return false;
    }

    #endregion

    #endregion
}
