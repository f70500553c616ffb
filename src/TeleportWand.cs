/*
 * Implements a tool that fires a teleport bullet. Beginning a use stores the direction, starts a
 * coroutine that spawns the bullet from the player's collider after a fixed delay, and plays a
 * positioned shoot sound. The use itself only waits out the current animation's length.
 */
using Coroutines;
using UnityEngine;
using System.Collections;
using Core.Utility;

public class TeleportWand : Tool {
    [SerializeField] TeleportBullet _teleportBulletPrefab;
    [SerializeField] AudioSource[] _teleportShoot;
    Core.Direction toolDirection;

    protected override PlayerAnimation UseAnimation {
        get {
            return PlayerAnimation.TeleportTrapperUse;
        }
    }

    protected override float CooldownTime {
        get {
            return Core.Constants.TeleportWand.Cooldown;
        }
    }

    protected override float CancelTime {
        get {
            return Core.Constants.TeleportWand.CancelTime;
        }
    }

    protected override string UseSoundName {
        get {
            return "Teleport Trapper Use";
        }
    }

    protected override void BeginUsing(Core.Direction toolDirection) {
        base.BeginUsing(toolDirection);
        this.toolDirection = toolDirection;
        Services.CoroutineManager.StartCoroutine(ShootBullet());
        // The sound is positioned at the bottom center of the player's collider, passed with its y
        // coordinate negated.
        Services.AudioManager.PlayOneShot(_teleportShoot, new Vector2(Services.Player.Character.Collider.CenterBottom.x, -Services.Player.Character.Collider.CenterBottom.y), AudioManager.AudioLayer.World);
    }

    protected override IEnumerator GetUsingCoroutine(Core.Direction toolDirection) {
        Core.IAnimationSettings settings = Animator.GetCurrentAnimationSettings();
        return Core.Utility.Coroutines.WaitForTime(settings.Length);
    }

    IEnumerator ShootBullet() {
        // toolDirection is read only after this delay, so the value stored by the latest
        // BeginUsing is the one used.
        yield return Core.Utility.Coroutines.WaitForTime(Core.Constants.TeleportWand.BulletCreationDelay);
        TeleportBullet newBullet = (TeleportBullet)Instantiate(_teleportBulletPrefab);
        newBullet.Fire(toolDirection, Services.Player.Character.Collider.CenterBottom);
    }
}
