/*
 * Implements a melee weapon that always counts as burning. Damage, cooldown and cancel time come
 * from constants, a swing sound plays when use begins, and the timed hit window is run by the
 * shared MeleeWeapon.Using coroutine. When an active collider touches something tagged Enemy, that
 * enemy either blocks or takes burning damage and is knocked away from the player.
 */
using Coroutines;
using UnityEngine;
using System.Collections;
using Core.ConstantTypes;
using Core.Utility;

public class FireSword : MeleeWeapon {

    [SerializeField] AudioSource[] _fireSwordSwingSound;

    public override int Damage {
        get {
            return Core.Constants.FireSword.Damage;
        }
    }

    /// <summary>
    /// Always true, so every hit from this weapon is dealt as DamageType.Burning.
    /// </summary>
    public override bool IsBurning {
        get {
            return true;
        }
    }

    private Player Player {
        get {
            return Services.Player;
        }
    }

    protected override PlayerAnimation UseAnimation {
        get {
            return PlayerAnimation.FireSwordUse;
        }
    }

    protected override float CooldownTime {
        get {
            return Core.Constants.FireSword.Cooldown;
        }
    }

    protected override string UseSoundName {
        get {
            return IsBurning ? "Sword Woosh" : "Sword Woosh";
        }
    }

    protected override float CancelTime {
        get {
            return Core.Constants.FireSword.CancelTime;
        }
    }

    public override void Initialize() {
        base.Initialize();
    }

    protected override void BeginUsing(Core.Direction toolDirection) {
        base.BeginUsing(toolDirection);
        Services.AudioManager.PlayOneShot(_fireSwordSwingSound, AudioManager.AudioLayer.World);
    }

    /// <summary>
    /// The attack lasts as long as the animation now current on the player's animator, so the use
    /// animation must already be playing; the collider window comes from the fire sword constants.
    /// </summary>
    protected override IEnumerator GetUsingCoroutine(Core.Direction toolDirection) {
        Core.IAnimationSettings settings = Player.Animator.GetCurrentAnimationSettings();
        return Using(toolDirection, settings.Length,
            Core.Constants.FireSword.AttackColliderBegin,
            Core.Constants.FireSword.AttackColliderEnd);
    }

    protected override void CollisionCallback(Core.Collision.RectCollider self, Core.Collision.RectCollider other) {
        if ((other.CollisionTags & Core.Collision.CollisionTags.Enemy) != 0) {
            DamageEnemy(other);
        }
    }

    private void DamageEnemy(Core.Collision.RectCollider other) {
        Character otherChar = other.Tag as Character;
        if (otherChar != null) {
            IBlockableEnemy blockable = otherChar.Owner as IBlockableEnemy;
            // An enemy whose owner can block right now blocks instead, taking no damage and no
            // knockback.
            if (blockable != null && blockable.CanBlock) {
                blockable.Block();
            }
            else {
                // Knockback points from the player's center toward the enemy's center, snapped to
                // one general direction and scaled by the player's attack knockback strength.
                Core.Direction knockBackDirection = Core.Utility.Position.GeneralDirectionFromVector(otherChar.Center - Player.Character.Center);
                Vector2 knockBackVelocity = Core.Utility.Position.GetVectorFromDirection(knockBackDirection) * Core.Constants.Player.AttackKnockBackStrength;
                otherChar.TakeDamage(Damage, knockBackVelocity, IsBurning ? DamageType.Burning : DamageType.Sword);
            }
        }
    }
}
