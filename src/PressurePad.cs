/*
 * A pressure pad activates its trigger while something stands on it and deactivates it after any
 * tick with no contact, showing an orange glow only while pressed. EnterTransitionBegin decides
 * whether the pad is live. If the group is already activated with no linked gates, it shows the
 * locked sprite and creates no glow. A null glow (StartedDeactivated) then makes
 * EnterTransitionEnd and PreExitBegin skip the collider, update and Lock wiring. When the whole
 * group activates, Lock switches the pad to locked and unregisters its collider.
 */
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

public class PressurePad : PrefabListItem, IUpdatable, IRoomObjectTransitions, ITriggerObject
{
    public override ObjectType Type { get { return ObjectType.PressurePad; } }
    public Vector3 SparklePosition { get { return transform.position + new Vector3(0.5f, -0.5f, 0f); } }
    public ITrigger Trigger { get; set; }
    public Transform Transform { get { return transform; } }

    [SerializeField] private RectCollider _triggerCollider;
    [SerializeField] private Transform _glowParent;
    /// <summary>
    /// Alpha that Tick applies to the glow tint every tick.
    /// </summary>
    [SerializeField] private float _blendAlpha = 0.1f;
    [SerializeField] private AudioSource[] _stepOnSounds;
    [SerializeField] private AudioSource[] _stepOffSounds;

    /// <summary>
    /// Cleared in Tick, set by Collided, read in LateTick.
    /// </summary>
    private bool collisionThisFrame;
    private SpriteAnimation spriteAnimation;
    private SpriteAnimation glowAnimation;

    public int UpdateOrder { get { return Core.Constants.UpdateOrder.Trigger; } }
    public int StartOrder { get { return Core.Constants.StartupOrder.Trigger; } }

    /// <summary>
    /// The glow exists only when the pad started live, so its absence doubles as the started-locked
    /// flag.
    /// </summary>
    private bool StartedDeactivated { get { return glowAnimation == null; } }

    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Position2D.Set2DPosition(transform, tilePosition, Constants.DepthOrder.Trigger);
        spriteAnimation = Services.AnimationManager.CreateAnimation("PressurePad", transform);

        Position2D.SetDepth(_glowParent, Constants.DepthOrder.PressurePadGlow);
    }

    public void DestroyVisuals(IRoom owningRoom)
    {
        spriteAnimation.Destroy();
        spriteAnimation = null;

        // The glow is null for a pad that started locked.
        if (glowAnimation != null)
        {
            glowAnimation.Destroy();
            glowAnimation = null;
        }
    }

    public void EnterTransitionBegin()
    {
        if (Trigger.IsGroupActivated && !Trigger.HaveLinkedGates)
        {
            spriteAnimation.Play("PadLocked");
            glowAnimation = null;
        }
        else
        {
            spriteAnimation.PlayLoop("PadIdle");

            glowAnimation = Services.AnimationManager.CreateAnimation("Glow", _glowParent.transform);
            glowAnimation.Play("Orange Glow");
            // Glow created hidden; Activate shows it while the pad is pressed.
            glowAnimation.GameObject.active = false;
        }
    }

    public void EnterTransitionTick(float f) { }

    public void EnterTransitionEnd()
    {
        if (!StartedDeactivated)
        {
            Trigger.Group.AllTriggersActivated += Lock;
            _triggerCollider.CollisionCallback += Collided;
            _triggerCollider.Register();
            UpdateManager.Add(this);
        }
        // Every pad joins the group's object list, even one that started locked.
        Trigger.Group.TriggerObjects.Add(this);
    }

    public void PreExitBegin()
    {
        Trigger.Group.TriggerObjects.Remove(this);
        if (!StartedDeactivated)
        {
            _triggerCollider.CollisionCallback -= Collided;
            _triggerCollider.Unregister();
            Trigger.Deactivate();
            Trigger.Group.AllTriggersActivated -= Lock;
            UpdateManager.Remove(this);
        }
    }

    public void PreExitTick(float f) { }
    public void PreExitEnd() { }

    public void ExitTransitionBegin() { }
    public void ExitTransitionTick(float f) { }
    public void ExitTransitionEnd() { }

    #region Updatable
    public void Initialize() { }
    public void Cleanup() { }
    
    public void Tick()
    {
        collisionThisFrame = false;

        // Keeps the existing RGB of the tint and overwrites only its alpha; with the default 0.1,
        // any color becomes 10% opaque.
        Color c = glowAnimation.Material.GetColor("_TintColor");
        glowAnimation.Material.SetColor("_TintColor", new Color(c.r, c.g, c.b, _blendAlpha));
    }

    public void LateTick()
    {
        // Once the group is activated, the pad is no longer released, so a completed group stays
        // locked in.
        if (!Trigger.IsGroupActivated && Trigger.IsActivated && !collisionThisFrame) // Deactivate if not standing on it
        {
            Deactivate();
        }
    }
    #endregion

    private void Lock(ITriggerGroup triggerGroup)
    {
        spriteAnimation.Play("PadLocked");
        glowAnimation.GameObject.active = false;

        animation.Stop();
        _triggerCollider.CollisionCallback -= Collided;
        _triggerCollider.Unregister();
    }

    private void Activate()
    {
        spriteAnimation.Play("PadActive");
        glowAnimation.GameObject.active = true;

        animation.Play();
        Trigger.Activate();
        Services.AudioManager.PlayOneShot(_stepOnSounds, transform.position, AudioManager.AudioLayer.World);
    }

    private void Deactivate()
    {
        spriteAnimation.PlayLoop("PadIdle");

        animation.Stop();
        glowAnimation.GameObject.active = false;
        Trigger.Deactivate();
        Services.AudioManager.PlayOneShot(_stepOffSounds, transform.position, AudioManager.AudioLayer.World);
    }

    private void Collided(RectCollider self, RectCollider other)
    {
        collisionThisFrame = true;

        // Only the first contact of a press activates; later contacts just keep collisionThisFrame
        // set.
        if (!Trigger.IsActivated) // Just activated
        {
            Activate();
        }
    }
}
