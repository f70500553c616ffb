/*
 * Implements a stick melee weapon that can be set on fire. Touching a candle, or a torch that is
 * burning, calls Kindle, which starts the Burning coroutine. While that coroutine's handle is
 * held, IsBurning is true: the swing sound changes, an attack flame spawns and hits deal burning
 * damage. Burning runs two attached particle emitters for the burn time, then clears the handle
 * and records when the fire went out. Initialize must run before Kindle, because Burning plays the
 * emitters it creates.
 */
using Core;
using Core.Collision;
using Coroutines;
using UnityEngine;
using Core.ConstantTypes;
using System.Collections;
using Core.Utility;

public class Stick : MeleeWeapon {

    [SerializeField] AudioSource[] _stickKindleSound;
    [SerializeField] AudioSource[] _stickSwingSound;
    [SerializeField] AudioSource[] _stickOnFireSwingSound;

    Transform backParticleSystem;
    Transform frontParticleSystem;

    UnityEngine.ParticleSystem backFireEmitter;
    UnityEngine.ParticleSystem frontFireEmitter;

    /// <summary>
    /// Set by Kindle and cleared by Burning when its timer ends; IsBurning is true while it is
    /// non-null.
    /// </summary>
    Coroutines.ICoroutineID kindledCoroutine;
    /// <summary>
    /// Real time since startup at which the last burn ended; stays zero until a burn has finished.
    /// </summary>
    public float ExtinguishTime { get; private set; }

    public override int Damage {
        get {
            return Core.Constants.Stick.Damage;
        }
    }

    public override bool IsBurning {
        get {
            return kindledCoroutine != null;
        }
    }

    private Player Player {
        get {
            return Services.Player;
        }
    }

    protected override PlayerAnimation UseAnimation {
        get {
            return PlayerAnimation.StickUse;
        }
    }

    protected override float CooldownTime {
        get {
            return Core.Constants.Stick.Cooldown;
        }
    }

    protected override string UseSoundName {
        get {
            return IsBurning ? "Stick Woosh Fire" : "Stick Woosh";
        }
    }

    protected override float CancelTime {
        get {
            return Core.Constants.Stick.CancelTime;
        }
    }

    /// <summary>
    /// Creates the back and front flame systems as children of this weapon and stops them at once,
    /// so the stick starts unlit.
    /// </summary>
    public override void Initialize() {
        base.Initialize();

        backParticleSystem = Services.ParticleSystemManager.CreateParticleSystem("StickFireBack", transform);
        backFireEmitter = backParticleSystem.GetComponent<UnityEngine.ParticleSystem>();
        backFireEmitter.Stop();

        frontParticleSystem = Services.ParticleSystemManager.CreateParticleSystem("StickFireFront", transform);
        frontFireEmitter = frontParticleSystem.GetComponent<UnityEngine.ParticleSystem>();
        frontFireEmitter.Stop();
    }

    public void Kindle() {
        //  Only play the kindle sound if the stick isn't already on fire
        if (!IsBurning) {
            Services.AudioManager.PlayOneShot(_stickKindleSound, AudioManager.AudioLayer.World);

            // A one-off flame is placed at the player's position plus an offset for the facing
            // direction, and it is destroyed after five seconds.
            Transform fireTransform = Services.ParticleSystemManager.CreateParticleSystem("StickFireAttack");
            fireTransform.localPosition =
                Player.transform.position
                + Core.Constants.Stick.AttackParticleOffset.FromDirection(Player.Animator.LookDirection).ToVector3();
            Destroy(fireTransform.gameObject, 5.0f);
        }

        // Stopping the running burn and starting a new one restarts the burn time, so kindling a
        // stick that is already burning extends the fire without replaying the kindle sound.
        kindledCoroutine.Stop();
        kindledCoroutine = Services.CoroutineManager.StartCoroutine(Burning());
    }

    protected override void BeginUsing(Core.Direction toolDirection) {
        base.BeginUsing(toolDirection);

        if (IsBurning) {
            Services.AudioManager.PlayOneShot(_stickOnFireSwingSound, AudioManager.AudioLayer.World);

            Transform fireTransform = Services.ParticleSystemManager.CreateParticleSystem("StickFireAttack");
            fireTransform.localPosition =
                Player.transform.position
                + Core.Constants.Stick.AttackParticleOffset.FromDirection(Player.Animator.LookDirection).ToVector3();
            Destroy(fireTransform.gameObject, 5.0f);
            // The flame is rotated to face the look direction in 90-degree steps counterclockwise
            // from Right; any other direction throws.
            switch (Player.Animator.LookDirection) {
            case Core.Direction.Right:
                fireTransform.rotation = Quaternion.Euler(0, 0, 0);
                break;
            case Core.Direction.Up:
                fireTransform.rotation = Quaternion.Euler(0, 0, 90);
                break;
            case Core.Direction.Left:
                fireTransform.rotation = Quaternion.Euler(0, 0, 180);
                break;
            case Core.Direction.Down:
                fireTransform.rotation = Quaternion.Euler(0, 0, 270);
                break;
            default:
                throw new EnumException(Player.Animator.LookDirection);
            }
        }
        else {
            Services.AudioManager.PlayOneShot(_stickSwingSound, AudioManager.AudioLayer.World);
        }
    }

    protected override IEnumerator GetUsingCoroutine(Core.Direction toolDirection) {
        Core.IAnimationSettings settings = Player.Animator.GetCurrentAnimationSettings();
        return Using(toolDirection, settings.Length,
            Core.Constants.Stick.AttackColliderBegin,
            Core.Constants.Stick.AttackColliderEnd);
    }

    protected override void CollisionCallback(Core.Collision.RectCollider self, Core.Collision.RectCollider other) {
        // Tags are tested in the order candle, torch, enemy, so a collider carrying several of
        // them is handled only by the first match.
        if ((other.CollisionTags & CollisionTags.Candle) == CollisionTags.Candle) {
            Kindle();
        }
        else if ((other.CollisionTags & CollisionTags.Torch) == CollisionTags.Torch) {
            // A collider tagged Torch must carry a Torch as its Tag, or this cast throws.
            Torch burnableTorch = (Torch)other.Tag;
            if (burnableTorch.IsBurning) {
                Kindle();
            }
        }
        else if ((other.CollisionTags & CollisionTags.Enemy) == CollisionTags.Enemy) {
            DamageEnemy(other);
        }
    }

    private void DamageEnemy(Core.Collision.RectCollider other) {
        Character otherChar = other.Tag as Character;
        if (otherChar != null) {
            IBlockableEnemy blockable = otherChar.Owner as IBlockableEnemy;
            if (blockable != null && blockable.CanBlock) {
                blockable.Block();
            }
            else {
                Core.Direction knockBackDirection = Core.Utility.Position.GeneralDirectionFromVector(otherChar.Center - Player.Character.Center);
                Vector2 knockBackVelocity = Core.Utility.Position.GetVectorFromDirection(knockBackDirection) * Core.Constants.Player.AttackKnockBackStrength;
                otherChar.TakeDamage(Damage, knockBackVelocity, IsBurning ? DamageType.Burning : DamageType.Stick);
            }
        }
    }

    private IEnumerator Burning() {
        backFireEmitter.Play();
        frontFireEmitter.Play();

        Timer timer = new Timer(Core.Constants.Stick.BurnTime);
        while (!timer.Done) {
            // While a world transition is active the loop only yields, so the flame depths are not
            // updated during it.
            while (Services.World.TransitionActive) {
                yield return null;
            }

            // The player's depth is its negated z position. The back flame sits a fixed offset
            // from that depth, while the front flame uses a fixed depth from the depth order
            // constants.
            float playerDepth = -Services.Player.transform.position.z;
            backParticleSystem.SetDepth(playerDepth - Core.Constants.Stick.FireParticleDepthOffset);
            frontParticleSystem.SetDepth(Core.Constants.DepthOrder.StickFireParticle);

            yield return null;
        }

        timer.Destroy();

        // Clearing the handle first makes IsBurning false before the emitters stop and the time is
        // recorded.
        kindledCoroutine = null;
        frontFireEmitter.Stop();
        backFireEmitter.Stop();

        ExtinguishTime = Time.realtimeSinceStartup;
    }
}
