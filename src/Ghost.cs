/*
 * Drives a ghost that drifts each frame toward a point offset from the player. Its sprite rises
 * into an attack pose when close and sinks back when far, and the looping sounds switch to match.
 * Move runs as a single coroutine started in OnSpawn. Once the ghost is within a small multiple of
 * one frame's step, it takes input from the player, deactivates the room's enemies, homes in and
 * finishes rising. It then plays a capture sequence that ends by restarting the room. The death
 * effects hide, pause or re-layer the sprite, and LateUpdate keeps the loop sound's position
 * converted through the audio manager.
 */
using Coroutines;
using Core;
using Core.Utility;
using Input;
using Manager = Input.Manager;
using UnityEngine;
using World;
using System;
using System.Collections;
using Object = UnityEngine.Object;

/// <summary>
/// Enemy: Ghost
/// </summary>
public class Ghost : Enemy
{
    #region Data Members

    // Inspector Set
    [SerializeField] private AudioSource[] _captureIttleSounds;
    /// <summary>
    /// _floatsUpSounds plays as the sprite starts rising and _floatsDownSounds as it starts
    /// sinking; _floatsSounds and _flySounds are the attack and idle loops swapped by
    /// PlayAttackSound and PlayIdleSound.
    /// </summary>
    [SerializeField] private AudioSource[] _floatsDownSounds;
    [SerializeField] private AudioSource[] _floatsSounds;
    [SerializeField] private AudioSource[] _floatsUpSounds;
    [SerializeField] private AudioSource[] _flySounds;
    [SerializeField] private AudioSource[] _laughSound;

    private ICoroutineID moveCoroutine;

    private Vector2 originalSpriteLocalPosition;
    private SpriteAnimation sprite;

    /// <summary>
    /// Name of the animation Move last started; the Float, AttackTransition, AttackLoop chain
    /// advances by comparing against it.
    /// </summary>
    private string currentAnimation;
    /// <summary>
    /// Seconds before another transition may start; counted down every Move frame and starts at
    /// zero.
    /// </summary>
    private float transitionAnimationCooldown;

    /// <summary>
    /// The single live loop sound; replacing it destroys the previous one's GameObject first.
    /// </summary>
    private AudioSource loopSound;

    #endregion

    #region Properites

    public override ObjectType Type
    {
        get { return ObjectType.Ghost; }
    }

    public override int UpdateOrder
    {
        get { return Constants.UpdateOrder.Ghost; }
    }

    public override int StartOrder
    {
        get { return Constants.StartupOrder.Ghost; }
    }

    /// <summary>
    /// Gets or sets the 2D position of the enemy
    /// </summary>
    public Vector2 Position
    {
        get { return Position2D.Position; }
        set { Position2D.Position = value; }
    }

    #endregion

    #region Virtual Functions

    public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        sprite = Services.AnimationManager.CreateAnimation("Ghost", transform);
        Set(Constants.Ghost, sprite.GameObject);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Baseline sprite height that sinking returns to.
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
        // Move also runs the whole capture sequence, so Stop, OnDespawn or OnDeath stopping it
        // also cancels a capture in progress.
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
    }

    public override void Stop()
    {
        base.Stop();
        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;
    }
    
    protected override void OnDespawn()
    {
        base.OnDespawn();
        moveCoroutine.Stop();
        moveCoroutine = null;
    }

    public override void Tick()
    {
        base.Tick();
        Services.CutsceneManager.Trigger(9, Character.Collider.Center);
    }

    /// <summary>
    /// Each frame moves the ghost one step of Data.MoveSpeed toward the player's position plus
    /// PlayerOffset and adjusts the sprite height. The loop exits only after the player is caught
    /// and the sprite has reached AttackHeight; the code after it is the capture sequence.
    /// </summary>
    IEnumerator Move()
    {
        sprite.Play(currentAnimation = "Float");
        // 1 means rise and -1 means sink; the starting 0 leaves the sprite alone until a distance
        // threshold is first crossed.
        int risingValue = 0;
        bool caughtPlayer = false;
        PlayIdleSound();

        while (true)
        {
            transitionAnimationCooldown -= Core.Constants.Elapsed;
            Vector2 position = transform.position;
            Vector2 toPlayer = (Vector2)Services.Player.transform.position + Constants.Ghost.PlayerOffset - position;
            Vector2 directionToPlayer = toPlayer.normalized;
            Vector2 step = directionToPlayer*Core.Constants.Elapsed*Data.MoveSpeed;

            // Between the two squared thresholds risingValue keeps its last value, so the ghost
            // does not flip between rising and sinking at a single boundary.
            if (toPlayer.sqrMagnitude < Constants.Ghost.LengthBeforeRisingSqr)
                risingValue = 1;
            else if (toPlayer.sqrMagnitude > Constants.Ghost.LengthBeforeFallingSqr)
                risingValue = -1;

            if (risingValue > 0)
            {
                Vector3 localPosition = sprite.Transform.localPosition;
                float localStep = Constants.Ghost.AttackRiseSpeed * Core.Constants.Elapsed;

                // Clamps to AttackHeight when one more step would reach or pass it; for example,
                // AttackHeight 1, y 0.95 and step 0.1 give y 1. Only at that height can a caught
                // player end the loop.
                if (Constants.Ghost.AttackHeight - localPosition.y <= localStep)
                {
                    localPosition.y = Constants.Ghost.AttackHeight;

                    if (caughtPlayer)
                        break;
                }
                else
                {
                    localPosition.y += localStep;

                    // Float changes to AttackTransition once the cooldown has run out. When that
                    // transition finishes, AttackLoop follows and the loop sound changes to the
                    // attack sound.
                    if (transitionAnimationCooldown <= 0.0f && currentAnimation == "Float")
                    {
                        transitionAnimationCooldown = Constants.Ghost.TransitionAnimationCooldown;
                        sprite.Play(currentAnimation = "AttackTransition");
                        Services.AudioManager.PlayOneShot(_floatsUpSounds, transform.position, AudioManager.AudioLayer.World);
                    }
                    else if (currentAnimation == "AttackTransition" && sprite.IsDone)
                    {
                        sprite.Play(currentAnimation = "AttackLoop");
                        
                        PlayAttackSound();
                    }
                }

                sprite.Transform.localPosition = localPosition;
            }
            else if (risingValue < 0)
            {
                Vector3 localPosition = sprite.Transform.localPosition;
                // Sinks toward the original height at the rise speed, clamping at it instead of
                // overshooting.
                if (localPosition.y > originalSpriteLocalPosition.y)
                {
                    float localStep = Constants.Ghost.AttackRiseSpeed * Core.Constants.Elapsed;
                    if (localPosition.y - originalSpriteLocalPosition.y <= localStep)
                        localPosition.y = originalSpriteLocalPosition.y;
                    else
                        localPosition.y -= localStep;
                }

                sprite.Transform.localPosition = localPosition;

                // Mirrors rising: AttackLoop changes to AttackTransition, and once that finishes,
                // Float and the idle loop sound follow.
                if (transitionAnimationCooldown <= 0.0f && currentAnimation == "AttackLoop")
                {
                    transitionAnimationCooldown = Constants.Ghost.TransitionAnimationCooldown;
                    sprite.Play(currentAnimation = "AttackTransition");
                    Services.AudioManager.PlayOneShot(_floatsDownSounds, transform.position, AudioManager.AudioLayer.World);
                }
                else if (currentAnimation == "AttackTransition" && sprite.IsDone)
                {
                    sprite.Play(currentAnimation = "Float");
                    PlayIdleSound();
                }
            }

            // Both sides are squared, so capture fires when the target is within
            // sqrt(KillAreaMultiplier) steps; for example, a 0.1 step with multiplier 4 triggers
            // at distance 0.2 or less.
            if (step.sqrMagnitude*Constants.Ghost.KillAreaMultiplier >= toPlayer.sqrMagnitude)
            {
                // Takes input from the player, stops its movement and flicker, and calls
                // DeactivateAllEnemies on the active room, passing this ghost.
                Manager.CurrentLayer = Layer.None;
                Services.Player.StopFingMoving();
                Services.Player.Character.CancelFlickering(true);

                caughtPlayer = true;
                Services.World.ActiveRoom.DeactivateAllEnemies(this);

                // Squared length of one frame's movement, compared with the squared remaining
                // distance.
                float moveDist2 = Core.Constants.Elapsed*Data.MoveSpeed*
                                  Core.Constants.Elapsed*Data.MoveSpeed;
                // Homes in one step per frame, then snaps exactly onto the target once within one
                // frame's move. The outer loop then keeps rising until AttackHeight ends it.
                while (true)
                {
                    if (step.sqrMagnitude >= toPlayer.sqrMagnitude ||
                        toPlayer.sqrMagnitude <= moveDist2)
                    {
                        transform.position = Services.Player.transform.position +
                                             (Vector3) Constants.Ghost.PlayerOffset;
                        break;
                    }

                    transform.position = position + step;
                    position = transform.position;
                    toPlayer = (Vector2)Services.Player.transform.position + Constants.Ghost.PlayerOffset - position;
                    directionToPlayer = toPlayer.normalized;
                    step = directionToPlayer*Core.Constants.Elapsed*Data.MoveSpeed;
                    Position2D.Set2DPositionAutoDepth(transform, Position);
                    yield return null;
                }
            }
            else
            {
                transform.position = position + step;
            }

            Position2D.Set2DPositionAutoDepth(transform, Position);
            yield return null;
        }

        // Kill the player
        Services.Player.Alpha = 0f;

        sprite.Play(currentAnimation = "AttackFinish");
        Object.Destroy(loopSound.gameObject);

        Services.AudioManager.PlayOneShot(_captureIttleSounds, AudioManager.AudioLayer.World);
        Services.AudioManager.PlayOneShot(_laughSound, AudioManager.AudioLayer.World, 1.9f);

        yield return Core.Utility.Coroutines.WaitForTime(0.8f, Core.UpdateLayer.Unscaled);

        sprite.GameObject.layer = (int) Core.UpdateLayer.Unscaled;
        Services.PlayerCamera.camera.targetTexture = Services.WorldCamera.camera.targetTexture;
        Services.PlayerCamera.camera.enabled = true;

        Services.HUD.FadeOut(0.5f);
        Services.WorldCamera.Curtains.ForceOpen();

        // Advances the curtain stage from one frame's Elapsed to just below 1, one step per frame.
        for (float counter = Core.Constants.Elapsed; counter < 1.0f; counter += Core.Constants.Elapsed)
        {
            Services.WorldCamera.Curtains.SetCurtainStage(counter);
            yield return null;
        }
        yield return Core.Utility.Coroutines.WaitForTime(1f, Core.UpdateLayer.Unscaled);
        yield return Services.PostProcessCamera.Fade(0.5f, false);
        Services.PostProcessCamera.Overlay.Multiplier = 0f;

        // Closes the curtains, restarts the room and starts the player's fade-back coroutine;
        // moveCoroutine is cleared because this coroutine ends here.
        Services.WorldCamera.Curtains.ForceClose();
        Services.World.RestartRoom(true);
        Services.CoroutineManager.StartCoroutine(Services.Player.AfterRestartRoomFadeBack());
        moveCoroutine = null;
    }

    /// <summary>
    /// Destroying the old loop sound's GameObject first keeps only one loop playing; the new one is
    /// parented at the ghost's origin so it follows the ghost.
    /// </summary>
    void PlayAttackSound()
    {
        if (loopSound != null)
            Object.Destroy(loopSound.gameObject);
        loopSound = Services.AudioManager.Play(_floatsSounds, transform.position, AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Works like PlayAttackSound but with the idle fly sounds; Move calls it at start and on
    /// returning to Float.
    /// </summary>
    void PlayIdleSound()
    {
        if (loopSound != null)
            Object.Destroy(loopSound.gameObject);
        loopSound = Services.AudioManager.Play(_flySounds, transform.position, AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        moveCoroutine.Stop();
    }

    protected override void OnDied()
    {
        base.OnDied();
        // After death the sprite is pushed one unit along z and given the BelowShadow depth.
        sprite.GameObject.transform.localPosition = sprite.GameObject.transform.localPosition + new Vector3(0, 0, 1);
		Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.BelowShadow);
    }

    protected override IEnumerator NormalDieEffect()
    {
        // Hide the shadow
        Character.ShadowSprite.Visible = false;
        sprite.Play("Explode");
        return base.NormalDieEffect();
    }

    protected override IEnumerator FlyDieEffect()
    {
        // Holds the current frame before the base fly effect runs.
        sprite.Paused = true;
        return base.FlyDieEffect();
    }

    protected override IEnumerator MeltDieEffect()
    {
        sprite.Visible = false;
        return base.MeltDieEffect();
    }

    /// <summary>
    /// Unity calls this each frame after Update; the loop sound's position is passed through
    /// AudioManager.ToAudioPosition.
    /// </summary>
    void LateUpdate()
    {
        if (loopSound != null)
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
    }

    #endregion
}
