/*
 * Drives one character on the 2D field. Set binds it to data, a sprite object and an owner; Tick,
 * LateTick and the Move calls then run it each frame, and Cleanup releases what Set and
 * CreateShadow built. MoveStep tries the full step, slides each axis with SnapToEdges, and may
 * glide around corners through GlideAroundCorner, which calls back into MoveStep. TakeDamage
 * lowers Health, starts a knockback coroutine and an invincibility window that Tick counts down,
 * while a flicker coroutine pulses the stored materials' alpha. Events report death, damage,
 * knockback, invincibility, teleport and burning.
 */
using Core;
using Core.Collision;
using Core.ConstantTypes;
using Core.Utility;
using Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using World;


[RequireComponent(typeof(Position2D))]
public class Character : MonoBehaviour, IUpdatable, ITeleportable
{
    [SerializeField]
    private RectCollider _bodyCollider;

    private Position2D position2D;

    public event DeathCallback DeathCallback;

    public event TakeDamageCallback TakeDamageCallback;

    public event KnockbackStartCallback KnockbackStartCallback;

    public event KnockbackEndCallback KnockbackEndCallback;

    public event InvincibleStartCallback InvincibleStartCallback;

    public event InvincibleEndCallback InvincibleEndCallback;

    public event TeleportCallback TeleportCallback;

    public event BurnedCallback BurnedCallback;

    /// <summary>
    /// Seconds of invincibility left. Tick subtracts Constants.Elapsed each frame, so the value can
    /// end below zero, which IsInvincible treats as expired.
    /// </summary>
    private float invincibleCounter;

    private GameObject drawerGameObject;

    private ICoroutineID flickerCoroutine;

    /// <summary>
    /// Non-null only while a knockback runs. The coroutine's finish callback sets it back to null,
    /// and IsKnocked reads exactly that.
    /// </summary>
    private ICoroutineID knockCoroutine;

    /// <summary>
    /// Decides whether SetFeetPosition or GetFeetPosition applies the small fixed vertical offset.
    /// </summary>
    private bool isTileBased;

    /// <summary>
    /// One entry per PackedSprite that Set found, holding its material and the base alpha that
    /// flickering scales and later restores.
    /// </summary>
    private List<Character.FlickerCollection> sprites;

    [SerializeField]
    private bool _canBeTeleported = true;
	/// <summary>
	/// Assigned in Set; every stat property below reads through it, so Set must run before any of
	/// them is used.
	/// </summary>
	public Core.ConstantTypes.Character Data
    {
        get;
        protected set;
    }

    public int StartingHealth
    {
        get
        {
            return this.Data.StartingHealth;
        }
    }

    public bool IsKnockable
    {
        get
        {
            return this.Data.IsKnockable;
        }
    }

    public bool CanGlide
    {
        get
        {
            return this.Data.CanGlide;
        }
    }

    public float KnockTime
    {
        get
        {
            return this.Data.KnockTime;
        }
    }

    public float MoveSpeed
    {
        get
        {
            return this.Data.MoveSpeed;
        }
    }

    public Vector2 FeetOffset
    {
        get
        {
            return this.Data.FeetOffset;
        }
    }

    public float InvincibleTime
    {
        get
        {
            return this.Data.InvincibleTime;
        }
    }

    public Vector2 ShadowOffset
    {
        get
        {
            return this.Data.ShadowOffset;
        }
    }

    public bool ShouldDieOverSpikes
    {
        get
        {
            return this.Data.ShouldDieOverSpikes;
        }
    }

    public bool CanBeTeleported
    {
        get
        {
            return this._canBeTeleported;
        }
    }

    public Vector2 Position
    {
        get
        {
            return this.position2D.Position;
        }
        set
        {
            this.position2D.Position = value;
        }
    }

    public Vector2 FeetPosition
    {
        get
        {
            // Raw position plus FeetOffset, without the fixed offset that GetFeetPosition and
            // SetFeetPosition add for one mode.
            return new Vector2(this.position2D.Position.x + this.FeetOffset.x, this.position2D.Position.y + this.FeetOffset.y);
        }
    }

    public Vector2 Center
    {
        get
        {
            // Treats Position as the collider's corner and adds half the collider's width and
            // height to reach its middle.
            return this.Position + new Vector2(this.Collider.Width / 2f, this.Collider.Height / 2f);
        }
    }

    public SpriteAnimation ShadowSprite
    {
        get;
        private set;
    }

    public int UpdateOrder
    {
        get
        {
            return Constants.UpdateOrder.Character;
        }
    }

    public int StartOrder
    {
        get
        {
            return Constants.StartupOrder.Character;
        }
    }

    public int Health
    {
        get;
        set;
    }

    public bool IsAlive
    {
        get
        {
            return this.Health > 0;
        }
    }

    public bool IsVisible
    {
        get
        {
            // Hiding or showing the character changes the drawer object and the shadow together,
            // so ShadowSprite must exist before the setter is used.
            return this.drawerGameObject.active;
        }
        set
        {
            this.drawerGameObject.active = value;
            this.ShadowSprite.Visible = value;
        }
    }

    public RectCollider Collider
    {
        get
        {
            return this._bodyCollider;
        }
    }

    public bool IsInvincible
    {
        get
        {
            // A counter that has run down to exactly zero or below both count as not invincible.
            return this.invincibleCounter > 0f;
        }
    }

    public bool IsKnocked
    {
        get
        {
            return this.knockCoroutine != null;
        }
    }

    public object Owner
    {
        get;
        private set;
    }

    public float ShadowDefaultAlpha
    {
        get;
        private set;
    }

    private void Awake()
    {
        this.position2D = this.GetComponent<Position2D>();
    }

    public void CreateShadow()
    {
        // The shadow's alpha is recorded right after its animation starts, in ShadowDefaultAlpha.
        // The shadow then stays hidden until IsVisible shows it.
        this.ShadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", this.transform);
        this.ShadowSprite.Play("Character");
        this.ShadowDefaultAlpha = this.ShadowSprite.Alpha;
        this.ShadowSprite.Visible = false;
    }

    public void Initialize()
    {
    }

    public void Cleanup()
    {
        // Cleanup undoes Set. ShadowSprite becomes null so a later Set builds a new shadow, and
        // flicker and knockback are stopped before the per-sprite materials are destroyed.
        this.ShadowSprite.Destroy();
        this.ShadowSprite = null;
        this.CancelFlickering(true);
        Coroutines.Extensions.Stop(this.knockCoroutine);
        this.flickerCoroutine = null;
        this.knockCoroutine = null;
        foreach (Character.FlickerCollection flicker in this.sprites)
        {
            // Each material came from Renderer.material, which gives that renderer its own
            // instance, so each one is destroyed here.
            UnityEngine.Object.Destroy(flicker.FlickerMaterial);
        }
        this.sprites.Clear();
    }

    public void Tick()
    {
        // Once the counter reaches zero, the next Tick stops any flicker that is still running and
        // raises InvincibleEndCallback.
        if (this.IsInvincible)
        {
            this.invincibleCounter -= Constants.Elapsed;
        }
        else if (this.flickerCoroutine != null)
        {
            this.CancelFlickering(true);
        }
    }

    public void Set(Core.ConstantTypes.Character characterData, GameObject drawerObject, object owner, bool isTileBased = false)
    {
        this.isTileBased = isTileBased;
        // The shadow is built once and reused by later Set calls; Cleanup clears it so the next
        // Set builds it again.
        if (this.ShadowSprite == null)
        {
            this.CreateShadow();
        }
        this.Owner = owner;
        this.Data = characterData;
        this.drawerGameObject = drawerObject;
        this.sprites = new List<Character.FlickerCollection>();
        // Sprites are gathered from the drawer object and its direct children only; deeper
        // descendants are not flickered.
        PackedSprite[] components = drawerObject.GetComponents<PackedSprite>();
        for (int i = 0; i < components.Length; i++)
        {
            PackedSprite sprite = components[i];
            Character.FlickerCollection item = default(Character.FlickerCollection);
            item.PackedSprite = sprite;
            item.FlickerMaterial = sprite.gameObject.renderer.material;
            item.Alpha = item.FlickerMaterial.color.a;
            this.sprites.Add(item);
        }
        int childCount = drawerObject.transform.GetChildCount();
        for (int j = 0; j < childCount; j++)
        {
            PackedSprite[] childComponents = drawerObject.transform.GetChild(j).GetComponents<PackedSprite>();
            for (int k = 0; k < childComponents.Length; k++)
            {
                PackedSprite sprite = childComponents[k];
                Character.FlickerCollection item = default(Character.FlickerCollection);
                item.PackedSprite = sprite;
                item.FlickerMaterial = sprite.gameObject.renderer.material;
                item.Alpha = item.FlickerMaterial.color.a;
                this.sprites.Add(item);
            }
        }
        this.ShadowSprite.GameObject.transform.localPosition = this.ShadowOffset;
        this.ShadowSprite.GameObject.transform.localScale = characterData.ShadowScale;
        Position2D.SetDepth(this.ShadowSprite.GameObject.transform, Constants.DepthOrder.Shadow);
        // The character is placed so its feet sit half a tile right and down from its current
        // Position. For example, with 1×1 tiles and Position (3,4), the feet go to (3.5,4.5), and
        // SetFeetPosition then subtracts FeetOffset.
        Vector2 position = this.Position + new Vector2(Constants.Tile.Width / 2f, Constants.Tile.Height / 2f);
        this.SetFeetPosition(position);
        // Health is reset to the data's starting value on every Set, so reusing a character
        // revives it.
        this.Health = this.StartingHealth;
        // Tags the body collider with this character, so code holding the collider can reach it.
        this._bodyCollider.Tag = this;
    }

    public void Kill()
    {
        // Only a living character is killed, so a second Kill raises no second DeathCallback.
        if (this.IsAlive)
        {
            this.Health = 0;
            this.Die();
            this.CancelFlickering(true);
            Coroutines.Extensions.Stop(this.knockCoroutine);
        }
    }

    public void TakeDamage(int amount, Vector2 force, DamageType damageType)
    {
        // Fire damage is dropped when BurnedCallback returns true. For a multicast delegate, that
        // is the last handler's return value.
        if (damageType == DamageType.Fire && this.BurnedCallback != null && this.BurnedCallback())
        {
            return;
        }
        // Damage is ignored during the invincibility window, for data marked always invincible,
        // and once dead.
        if (!this.IsInvincible && !this.Data.IsInvincible && this.IsAlive)
        {
            this.Health -= amount;
            if (this.TakeDamageCallback != null)
            {
                this.TakeDamageCallback.Invoke(amount, force, damageType);
            }
            // Each hit restarts the knockback from the current position, even a hit that kills.
            if (this.IsKnockable)
            {
                Coroutines.Extensions.Stop(this.knockCoroutine);
                this.knockCoroutine = Services.CoroutineManager.StartCoroutine(this.Knock(force), delegate(ICoroutineID x)
                {
                    this.knockCoroutine = null;
                }, CoroutineLayer.Field);
            }
            if (this.Health <= 0)
            {
                this.Die();
            }
            else
            {
                // A surviving hit restarts the full invincibility window. InvincibleStartCallback
                // fires only when a new flicker starts, not when an existing one is extended.
                this.invincibleCounter = this.InvincibleTime;
                if (this.flickerCoroutine == null)
                {
                    this.flickerCoroutine = Services.CoroutineManager.StartCoroutine(this.InvincibleFlicker(), new Finalizer(this.EndInvincibleFlicker));
                    if (this.InvincibleStartCallback != null)
                    {
                        this.InvincibleStartCallback();
                    }
                }
            }
        }
    }

    public void LateTick()
    {
        // Depth follows the feet, so a character lower on screen is drawn at the depth its feet
        // position gives. A failure is logged with the object's name instead of stopping the
        // frame.
        if (this.position2D.AutoDepth)
        {
            try
            {
                this.position2D.Depth = Position2D.GetDepth(this.FeetPosition);
            }
            catch
            {
                Debug.Log(base.gameObject.name);
            }
        }
        // The shadow's depth is forced back to the shadow layer every frame after the body's depth
        // is set.
        Position2D.SetDepth(this.ShadowSprite.GameObject.transform, Constants.DepthOrder.Shadow);
    }

    public Vector2 CalculatePosition(Vector2 feetPosition)
    {
        // This is the inverse of FeetPosition: it gives the Position that puts the feet at the
        // given point.
        return feetPosition - this.FeetOffset;
    }

    public void SetFeetPosition(Vector2 position)
    {
        if (this.isTileBased)
        {
            this.Position = position - this.FeetOffset;
        }
        else
        {
            this.Position = position - this.FeetOffset - new Vector2(0f, 0.0104166675f);
        }
    }

    public Vector2 GetFeetPosition()
    {
        if (this.isTileBased)
        {
            return this.Position + this.FeetOffset + new Vector2(0f, 0.0104166675f);
        }
        return this.Position + this.FeetOffset;
    }

    public bool Move(Core.Direction direction, float moveSpeed = 0f)
    {
        // A speed of zero means "use the data's MoveSpeed", so a real zero speed cannot be asked
        // for.
        if (moveSpeed == 0f)
        {
            moveSpeed = this.MoveSpeed;
        }
        return this.Move(Core.Utility.Position.GetVectorFromDirection(direction), moveSpeed);
    }

    public bool Move(Vector2 direction, float moveSpeed = 0f)
    {
        if (moveSpeed == 0f)
        {
            moveSpeed = this.MoveSpeed;
        }
        // The step is one frame's travel: for example, a unit direction (1,0) at speed 2 with
        // Elapsed 1/60 gives a step of about (0.033,0).
        return this.MoveStep(direction * moveSpeed * Constants.Elapsed, 8);
    }

    private bool MoveStep(Vector2 step, int maxRecursion = 8)
    {
        // A zero step counts as success without any collision test.
        if (step == Vector2.zero)
        {
            return true;
        }
        Vector2 target = this.Position + step;
        bool result;
        List<RectCollider> blockers = new List<RectCollider>();
        // The blockers list filled during this test is what GlideAroundCorner later examines.
        if (CollisionManager.CanColliderBeHere(this._bodyCollider, target, true, blockers))
        {
            this.Position = target;
            result = true;
        }
        else
        {
            // A blocked step is split so each axis slides separately, x before y; either axis
            // getting any distance makes the move count as successful.
            bool snapped = this.SnapToEdges(new Vector2(step.x, 0f));
            snapped |= this.SnapToEdges(new Vector2(0f, step.y));
            result = snapped;
            // The recursion count drops by one for each glide, and a call with a negative count no
            // longer glides, so nesting stays bounded.
            if (this.CanGlide && maxRecursion >= 0)
            {
                result = (this.GlideAroundCorner(step, blockers, maxRecursion) || snapped);
            }
        }
        return result;
    }

    private IEnumerator InvincibleFlicker()
    {
        float alpha = 1f;
        // FlickerCollection is a struct, so each edited copy must be written back into the list.
        // The base alpha is re-read here from the current material.
        for (int i = 0; i < this.sprites.Count; i++)
        {
            Character.FlickerCollection flickerCollection = this.sprites[i];
            flickerCollection.Alpha = flickerCollection.FlickerMaterial.color.a;
            this.sprites[i] = flickerCollection;
        }
        while (true)
        {
            // Fades out over four frames with multipliers 1, 2/3, 1/3 and 0, then back in over six
            // frames with 0, 0.2, 0.4, 0.6, 0.8 and 1. That is a ten-frame cycle repeated until
            // the coroutine is stopped.
            for (int i = 3; i >= 0; i--)
            {
                alpha = (float)i / 3f;
                foreach (Character.FlickerCollection flicker in this.sprites)
                {
                    Color color = flicker.FlickerMaterial.color;
                    color.a = flicker.Alpha * alpha;
                    flicker.FlickerMaterial.color = color;
                }
                yield return null;
            }
            for (int i = 0; i < 6; i++)
            {
                alpha = (float)i / 5f;
                foreach (Character.FlickerCollection flicker in this.sprites)
                {
                    Color color = flicker.FlickerMaterial.color;
                    color.a = flicker.Alpha * alpha;
                    flicker.FlickerMaterial.color = color;
                }
                yield return null;
            }
        }
    }

    private void EndInvincibleFlicker(ICoroutineID id)
    {
        // Restores each material to its recorded base alpha, so the character does not stay partly
        // faded.
        foreach (Character.FlickerCollection flicker in this.sprites)
        {
            Color color = flicker.FlickerMaterial.color;
            color.a = flicker.Alpha;
            flicker.FlickerMaterial.color = color;
        }
        this.flickerCoroutine = null;
    }

    private IEnumerator Knock(Vector2 force)
    {
        if (this.KnockbackStartCallback != null)
        {
            this.KnockbackStartCallback();
        }
        Vector2 startPosition = this.Position;
        // The knockback travels the full force vector over KnockTime, with SmoothStep easing in
        // and out.
        Vector2 endPosition = startPosition + force;
        float knockCounter = 0f;
        while (knockCounter < this.KnockTime)
        {
            knockCounter += Constants.Elapsed;
            // On the last frame the fraction can exceed 1. Mathf.SmoothStep clamps it, so the
            // target stays at endPosition.
            float fraction = knockCounter / this.KnockTime;
            Vector2 nextPosition;
            nextPosition.x = Mathf.SmoothStep(startPosition.x, endPosition.x, fraction);
            nextPosition.y = Mathf.SmoothStep(startPosition.y, endPosition.y, fraction);
            // Moving by the difference from the current position sends each frame through
            // MoveStep, so walls still stop the knockback. The collider's local offset is added,
            // with y negated.
            this.MoveStep(nextPosition - this.Position + new Vector2(this.Collider.transform.localPosition.x, -this.Collider.transform.localPosition.y), 8);
            yield return null;
        }
        if (this.KnockbackEndCallback != null)
        {
            this.KnockbackEndCallback();
        }
    }

    private void Die()
    {
        // When no DeathCallback is attached, the character is simply hidden.
        if (this.DeathCallback != null)
        {
            this.DeathCallback();
        }
        else
        {
            this.IsVisible = false;
        }
    }

    private bool SnapToEdges(Vector2 distanceToMove)
    {
        // This is a binary search, in steps of slop, for how far along distanceToMove the collider
        // fits. For a move of (0.1,0): low is 0.008 and high is 0.108, and the first probe is at
        // 0.058, or 58% of the move. A zero move skips the loop and returns false, so nothing is
        // divided by zero.
        float maxDistance = distanceToMove.magnitude;
        float slop = 0.008f;
        float low = slop;
        float high = maxDistance + slop;
        float farthestFree = 0f;
        while (low < high)
        {
            float mid = low + (high - low) / 2f;
            // mid is a distance; dividing by maxDistance turns it into a fraction of the move.
            float midFraction = mid / maxDistance;
            Vector2 p = this.Position + distanceToMove * midFraction;
            if (CollisionManager.CanColliderBeHere(this._bodyCollider, p))
            {
                farthestFree = Math.Max(farthestFree, mid);
                low = mid + slop;
            }
            else
            {
                high = mid - slop;
            }
        }
        bool result = false;
        // The position at the final high bound is preferred when it is short of the full distance
        // and free. Otherwise the farthest free probe found during the search is used.
        if (high < maxDistance)
        {
            float highFraction = high / maxDistance;
            Vector2 highPosition = this.Position + distanceToMove * highFraction;
            if (CollisionManager.CanColliderBeHere(this._bodyCollider, highPosition))
            {
                this.Position = highPosition;
                result = true;
            }
        }
        if (!result && farthestFree > 0f)
        {
            float farthestFraction = farthestFree / maxDistance;
            this.Position += distanceToMove * farthestFraction;
            result = true;
        }
        return result;
    }

    private bool GlideAroundCorner(Vector2 moveDirection, List<RectCollider> collidedAgainstColliders, int maxRecursion = 5)
    {
        // Only straight moves along one axis can glide; a diagonal step returns false at once.
        if (moveDirection.x != 0f && moveDirection.y != 0f)
        {
            return false;
        }
        // True means horizontal movement, so the nudge is vertical; false means the nudge is
        // horizontal.
        bool horizontal = moveDirection.y == 0f;
        Rectangle hitBox = this._bodyCollider.GetHitBox();
        foreach (RectCollider blocker in collidedAgainstColliders)
        {
            if (blocker.CanGlideAround)
            {
                Rectangle blockerBox = blocker.GetHitBox();
                Core.Direction direction;
                if (horizontal)
                {
                    // Corner sides are chosen in a coordinate space where y grows downward, as
                    // Down gets sign +1 below. For example, moving right with the character
                    // centred below a blocker whose Bottom is 10 while the character's Top is 9.8,
                    // the overlap of 0.2 allows a glide Down if GlideOffsetBottom is at least 0.2.
                    if (hitBox.Center.y > blockerBox.Center.y)
                    {
                        if (blockerBox.Bottom - hitBox.Top > this.Data.GlideOffsetBottom)
                        {
                            continue;
                        }
                        direction = Core.Direction.Down;
                    }
                    else
                    {
                        if (hitBox.Center.y >= blockerBox.Center.y)
                        {
                            continue;
                        }
                        if (hitBox.Bottom - blockerBox.Top > this.Data.GlideOffsetTop)
                        {
                            continue;
                        }
                        direction = Core.Direction.Up;
                    }
                }
                else if (hitBox.Center.x > blockerBox.Center.x)
                {
                    if (blockerBox.Right - hitBox.Left > this.Data.GlideOffsetRight)
                    {
                        continue;
                    }
                    direction = Core.Direction.Right;
                }
                else
                {
                    if (hitBox.Center.x >= blockerBox.Center.x)
                    {
                        continue;
                    }
                    if (hitBox.Right - blockerBox.Left > this.Data.GlideOffsetLeft)
                    {
                        continue;
                    }
                    direction = Core.Direction.Left;
                }
                // Right and Down nudge toward increasing coordinates, and Up and Left toward
                // decreasing ones.
                float sign = (direction == Core.Direction.Right || direction == Core.Direction.Down) ? 1f : -1f;
                Vector2 beside;
                Vector2 past;
                // Two probe positions are built on the nudge side of the blocker. One is lined up
                // inside the blocker's column or row, and the other sits just outside it on the
                // side the character came from, each spaced by the small fixed offset.
                if (horizontal)
                {
                    if (moveDirection.x > 0f)
                    {
                        if (direction == Core.Direction.Up)
                        {
                            beside.x = blockerBox.Left;
                            beside.y = blockerBox.Top - (hitBox.Height + 0.0104166675f);
                        }
                        else
                        {
                            if (direction != Core.Direction.Down)
                            {
                                continue;
                            }
                            beside.x = blockerBox.Left;
                            beside.y = blockerBox.Bottom + 0.0104166675f;
                        }
                        past.x = beside.x - (hitBox.Width + 0.0104166675f);
                        past.y = beside.y;
                    }
                    else
                    {
                        if (direction == Core.Direction.Up)
                        {
                            beside.x = blockerBox.Right - (hitBox.Width + 0.0104166675f);
                            beside.y = blockerBox.Top - (hitBox.Height + 0.0104166675f);
                        }
                        else
                        {
                            if (direction != Core.Direction.Down)
                            {
                                continue;
                            }
                            beside.x = blockerBox.Right - (hitBox.Width + 0.0104166675f);
                            beside.y = blockerBox.Bottom + 0.0104166675f;
                        }
                        past.x = beside.x + (hitBox.Width + 0.0104166675f);
                        past.y = beside.y;
                    }
                }
                else if (moveDirection.y > 0f)
                {
                    if (direction == Core.Direction.Left)
                    {
                        beside.x = blockerBox.Left - (hitBox.Width + 0.0104166675f);
                        beside.y = blockerBox.Top;
                    }
                    else
                    {
                        if (direction != Core.Direction.Right)
                        {
                            continue;
                        }
                        beside.x = blockerBox.Right + 0.0104166675f;
                        beside.y = blockerBox.Top;
                    }
                    past.x = beside.x;
                    past.y = beside.y - (hitBox.Height + 0.0104166675f);
                }
                else
                {
                    if (direction == Core.Direction.Left)
                    {
                        beside.x = blockerBox.Left - (hitBox.Width + 0.0104166675f);
                        beside.y = blockerBox.Bottom - (hitBox.Height + 0.0104166675f);
                    }
                    else
                    {
                        if (direction != Core.Direction.Right)
                        {
                            continue;
                        }
                        beside.x = blockerBox.Right + 0.0104166675f;
                        beside.y = blockerBox.Bottom - (hitBox.Height + 0.0104166675f);
                    }
                    past.x = beside.x;
                    past.y = beside.y + (hitBox.Height + 0.0104166675f);
                }
                // The nudge happens only when both probes are free. It is one frame's MoveSpeed
                // along the perpendicular axis, and the first blocker that qualifies decides the
                // result.
                if (CollisionManager.CanColliderBeHere(this._bodyCollider, beside) && CollisionManager.CanColliderBeHere(this._bodyCollider, past))
                {
                    float nudge = this.MoveSpeed * Constants.Elapsed * sign;
                    return this.MoveStep(new Vector2(horizontal ? 0f : nudge, horizontal ? nudge : 0f), maxRecursion - 1);
                }
            }
        }
        return false;
    }

    public void CancelFlickering(bool sendInvincibleCallback = false)
    {
        if (this.flickerCoroutine != null)
        {
            // Clearing the handle lets a later StartFlickering or TakeDamage start a fresh
            // flicker.
            Coroutines.Extensions.Stop(this.flickerCoroutine);
            this.flickerCoroutine = null;
            if (this.InvincibleEndCallback != null && sendInvincibleCallback)
            {
                this.InvincibleEndCallback();
            }
        }
    }

    public void StartFlickering(bool sendInvincibleCallback = false, float time = 0f)
    {
        // A time of zero selects the data's InvincibleTime. The counter is reset even if a flicker
        // is already running, but the start callback fires only for a new one.
        this.invincibleCounter = ((time != 0f) ? time : this.InvincibleTime);
        if (this.flickerCoroutine == null)
        {
            this.flickerCoroutine = Services.CoroutineManager.StartCoroutine(this.InvincibleFlicker(), new Finalizer(this.EndInvincibleFlicker));
            if (this.InvincibleStartCallback != null && sendInvincibleCallback)
            {
                this.InvincibleStartCallback();
            }
        }
    }

    public virtual void Teleport(Point tile)
    {
        // Characters marked not teleportable ignore the call, and no TeleportCallback fires.
        if (!this.CanBeTeleported)
        {
            return;
        }
        TileType tileTypeAt = Services.World.GetTileTypeAt(tile);
        if (tileTypeAt != TileType.Spike)
        {
            this.SetFeetPosition(tile.ToWorldFeetPosition());
            if (this.TeleportCallback != null)
            {
                this.TeleportCallback();
            }
        }
        else
        {
            // On a spike tile the character is still moved and TeleportCallback still fires before
            // Kill is considered, so listeners see the teleport first.
            this.SetFeetPosition(tile.ToWorldFeetPosition());
            if (this.TeleportCallback != null)
            {
                this.TeleportCallback();
            }
            if (this.ShouldDieOverSpikes)
            {
                this.Kill();
            }
        }
    }

    /// <summary>
    /// Pairs a sprite with its material and the alpha that flickering scales from.
    /// </summary>
    private struct FlickerCollection
    {
        public PackedSprite PackedSprite;

        public Material FlickerMaterial;

        public float Alpha;
    }
}
