/*
 * A lobbed magma ball that travels from its spawn point to where the player stood, over a fixed
 * time, then explodes. Start registers it for updates. Initialize must follow to fix the start and
 * target, launch the Move coroutine, create the shadow and particles, and add the ball to the
 * room. Move writes currentPosition, height and shadow scale. LateTick applies the position to the
 * transform and the height to the _plane child. When Move ends, Exploding enables the explosion
 * collider for one step and leaves the update list. Cleanup and ExitTransitionBegin detach the
 * ball from the room.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Collision;
using Coroutines;
using World.Interfaces;
using Core.Utility;
using UnityEngine;

internal class MagmaBall : MonoBehaviour, IUpdatable, IRoomObjectTransitions
{
    public int UpdateOrder
    {
        get { return Constants.UpdateOrder.Projectile; }
    }
    
    public int StartOrder
    {
        get { return Constants.StartupOrder.Projectile; }
    }

    /// <summary>
    /// When true, the height curve's first two arguments are raised by 3 units, while the last
    /// argument stays at MinHeight.
    /// </summary>
    public bool SpawnedByBoss { get; set; }

    [SerializeField] private GameObject _plane;
    [SerializeField] private RectCollider _explosionCollider;
    [SerializeField] private AudioSource[] _explosionSounds;
    [SerializeField] private AudioSource[] _flyingSounds;

    private float height;
    private Vector2 currentPosition;
    private Vector2 startPosition;
    private Vector2 endPosition;
    private ICoroutineID moveCoroutine;
    private ICoroutineID explodeCoroutine;
    private SpriteAnimation shadowSprite;
    private ParticleSystem particles;
    /// <summary>
    /// Cleared by Cleanup so that a later exit transition does not remove the ball from the update
    /// list and room a second time.
    /// </summary>
    private bool isAlive;

    public void Start()
    {
        UpdateManager.Add(this);
        isAlive = true;
    }

    public void Initialize()
    {
        currentPosition = startPosition = transform.position;
        // The target is captured once, so the ball lands where the player stood at launch, not
        // where they are on impact.
        endPosition = Services.Player.transform.position;
        endPosition = endPosition + new Vector2(Services.Player.Character.FeetOffset.x, -Services.Player.Character.FeetOffset.y) + new Vector2(Constants.MagmaBall.ShadowOffset.x, -Constants.MagmaBall.ShadowOffset.y);
        height = 0f;

        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

        _explosionCollider.Tag = this;

        shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
        shadowSprite.Play("Character");
        shadowSprite.Visible = true;
        shadowSprite.GameObject.transform.localPosition = Constants.MagmaBall.ShadowOffset;
        shadowSprite.GameObject.transform.localScale = Constants.MagmaBall.ShadowScale;
        shadowSprite.Alpha = Constants.MagmaBall.ShadowAlpha;
        Position2D.SetDepth(shadowSprite.GameObject.transform, Constants.DepthOrder.MagmaShadow);

        particles = new ParticleSystem("MagmaBall", _plane.transform);
        particles.Transform.localPosition = Vector3.zero;

        Services.World.ActiveRoom.AddObject(this);
    }

    public void Cleanup()
    {
        isAlive = false;
        Services.World.ActiveRoom.RemoveObject(this);

        moveCoroutine.Stop();
        explodeCoroutine.Stop();

        explodeCoroutine = null;
        moveCoroutine = null;

        particles.Emit = false;

        _plane.SetActive(false);

        shadowSprite.Visible = false;
        shadowSprite.PackedSprite.Delete();

        // The delay lets already emitted particles live out their max energy before the object is
        // destroyed.
        Destroy(gameObject, particles.MaxEnergy);
    }
    
    /// <summary>
    /// Left empty because motion comes from the Move coroutine and drawing from LateTick.
    /// </summary>
    public void Tick()
    {
    }

    private IEnumerator Move()
    {
        float counter = 0f;

        AudioSource loopSound = Services.AudioManager.Play(_flyingSounds, transform.position, AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;

        while (counter < Constants.MagmaBall.Time)
        {
            counter += Constants.Elapsed;
            // t is the fraction of flight time elapsed. Because counter is increased before t is
            // computed, the last step can exceed 1, so currentPosition is set to endPosition after
            // the loop.
            float t = counter / Constants.MagmaBall.Time;
            currentPosition = Misc.LinearStep(startPosition, endPosition, t);
            // Calculate height
            if (SpawnedByBoss)
            {
                // Height comes from Misc.QuadraticBezierCurve, with MinHeight as the last argument
                // and Height as the middle one. A boss-spawned ball adds 3 to the first two.
                height = Misc.QuadraticBezierCurve(Constants.MagmaBall.MinHeight + 3.0f, Constants.MagmaBall.Height + 3.0f, Constants.MagmaBall.MinHeight, t);
            }
            else
            {
                height = Misc.QuadraticBezierCurve(Constants.MagmaBall.MinHeight, Constants.MagmaBall.Height, Constants.MagmaBall.MinHeight, t);
            }
            // The shadow scale uses the same curve form and the same t, so it changes in step with
            // the height.
            shadowSprite.GameObject.transform.localScale = Misc.QuadraticBezierCurve(Constants.MagmaBall.ShadowScale, Constants.MagmaBall.SmallShadowScale, Constants.MagmaBall.ShadowScale, t);

            // Update audio position
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);

            // Yielding null resumes the loop on the next coroutine step, advancing counter by
            // Constants.Elapsed each time.
            yield return null;
        }

        currentPosition = endPosition;
        // The sound is paused rather than stopped, and it stays parented to the ball.
        loopSound.Pause();
        Explode();
    }

    public void LateTick()
    {
        // The y coordinate is negated when it is written to the transform, and the depth is chosen
        // automatically from the position.
        Position2D.Set2DPositionAutoDepth(transform, new Vector2(currentPosition.x, -currentPosition.y));

        Position2D.SetDepth(shadowSprite.Transform, Constants.DepthOrder.MagmaShadow);

        Vector3 pos = _plane.transform.localPosition;
        pos.y = height;
        // Only the _plane child is lifted by height, so the shadow, parented to the ball's own
        // transform, stays on the ground.
        _plane.transform.localPosition = pos;
    }

    public void Explode()
    {
        explodeCoroutine = Services.CoroutineManager.StartCoroutine(Exploding());
    }

    private IEnumerator Exploding()
    {
        Transform explosionTransform = Services.ParticleSystemManager.CreateParticleSystem("Explosion", gameObject.transform);
        Position2D.Set2DPositionAutoDepth(explosionTransform, new Vector2(endPosition.x, -endPosition.y));
        Services.AudioManager.PlayOneShot(_explosionSounds, transform.position, AudioManager.AudioLayer.World);

        // The collider is registered for a single yield, so the blast can register hits only
        // during one coroutine step.
        _explosionCollider.Register();
        yield return null;
        _explosionCollider.Unregister();

        // Leaving the update list stops LateTick, but the object itself is not destroyed here.
        UpdateManager.Remove(this);
    }

    public void EnterTransitionBegin()
    {
    }

    public void EnterTransitionTick(float f)
    {
    }

    public void EnterTransitionEnd()
    {
    }

    public void PreExitBegin()
    {
    }

    public void PreExitTick(float f)
    {
    }

    public void PreExitEnd()
    {
    }

    public void ExitTransitionBegin()
    {
        // Only a ball that has not yet been cleaned up is removed from the update list and room,
        // so Cleanup and a transition do not both remove it.
        if (isAlive)
        {
            UpdateManager.Remove(this);
            Services.World.ActiveRoom.RemoveObject(this);
        }
    }

    public void ExitTransitionTick(float f)
    {
    }

    public void ExitTransitionEnd()
    {
    }
}
