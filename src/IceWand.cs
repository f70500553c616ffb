/*
 * Implements a tool that fires an ice bullet. Beginning a use stores the direction, plays a sound
 * and starts a coroutine that spawns the bullet after a fixed delay, while the use itself only
 * waits out the current animation's length.
 */
using Coroutines;
using UnityEngine;
using System.Collections;
using Core.Utility;

public class IceWand : Tool {
    [SerializeField] IceBullet _iceBulletPrefab;
    [SerializeField] AudioSource[] _useSounds;
    Core.Direction toolDirection;

    protected override PlayerAnimation UseAnimation {
        get {
            return PlayerAnimation.IceWandUse;
        }
    }

    protected override float CooldownTime {
        get {
            return Core.Constants.IceWand.Cooldown;
        }
    }

    protected override float CancelTime {
        get {
            return Core.Constants.IceWand.CancelTime;
        }
    }

    protected override string UseSoundName {
        get {
            return "Ice Wand Use";
        }
    }

    protected override void BeginUsing(Core.Direction toolDirection) {
        base.BeginUsing(toolDirection);
        this.toolDirection = toolDirection;
        // ShootBullet reads the toolDirection field only after its delay, so the field, not this
        // parameter, decides where the bullet flies.
        Services.CoroutineManager.StartCoroutine(ShootBullet());
        Services.AudioManager.PlayOneShot(_useSounds, AudioManager.AudioLayer.World);
    }

    protected override IEnumerator GetUsingCoroutine(Core.Direction toolDirection) {
        Core.IAnimationSettings settings = Animator.GetCurrentAnimationSettings();
        return Core.Utility.Coroutines.WaitForTime(settings.Length);
    }

    IEnumerator ShootBullet() {
        yield return Core.Utility.Coroutines.WaitForTime(Core.Constants.IceWand.BulletCreationDelay);
        IceBullet newBullet = (IceBullet)Instantiate(_iceBulletPrefab);
        // The bullet starts at the bottom center of the player's collider at firing time, not
        // where the player stood when use began.
        newBullet.Fire(toolDirection, Services.Player.Character.Collider.CenterBottom);
    }
}
