/*
 * A crystal switch activates its trigger when struck by a collider or when Activate is called
 * directly, playing a hit sound chosen by what struck it. It then runs a sequence: a spin
 * animation, a timed bobbing phase whose framerate slows down, and a return to sleep that
 * deactivates the trigger. Room transitions wire it in. EnterTransitionBegin decides whether it
 * starts locked, which happens when the group is already activated and has no linked gates.
 * EnterTransitionEnd hooks up collisions, updates and the group Lock handler only when it is not
 * locked, and PreExitBegin undoes them. Collision immunity makes one continuous contact count as a
 * single hit.
 */
using System.Collections;
using System.Collections.Generic;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Interfaces;
using World.Settings;
using World;

public class Crystal : PrefabListItem, IUpdatable, IRoomObjectTransitions, ITriggerObject, ICrystal
{
    public override ObjectType Type { get { return ObjectType.Crystal; } }
    public Vector3 SparklePosition { get { return transform.position + new Vector3(0.5f, -0.5f, 0f); } }
    /// <summary>
    /// Duration handed to DoActionForTime in Active; over this span the animation framerate eases
    /// from the maximum to the minimum active FPS.
    /// </summary>
    public float ActiveTime { get; set; }
    public ITrigger Trigger { get; set; }
    public Transform Transform { get { return transform; } }

    [SerializeField] private RectCollider _triggerCollider;
    [SerializeField] private AudioSource _bobbingSound;
    [SerializeField] private AudioSource _sleepSound;
    [SerializeField] private AudioSource[] _activateStickSound;
    [SerializeField] private AudioSource[] _activateSwordSound;
    [SerializeField] private AudioSource[] _activateSpellSound;

    private SpriteAnimation spriteAnimation;
    private ICoroutineID activeCoroutine;
    private ICoroutineID hitCoroutine;
    /// <summary>
    /// Set by Activate and cleared only in a LateTick where no collision arrived after Tick, so a
    /// collider resting on the crystal cannot retrigger it every frame.
    /// </summary>
    private bool collisionImmune;
    private bool collisionThisTick;
    /// <summary>
    /// Captured on room entry so PreExitBegin removes only the update registration that
    /// EnterTransitionEnd actually made.
    /// </summary>
    private bool startedLocked;
    private bool isLocked;
    /// <summary>
    /// Last frame seen of the "Active" animation, or -1 when not active, used to detect the step
    /// from frame 2 to frame 3.
    /// </summary>
    private int prevFrame;

    public int UpdateOrder { get { return Core.Constants.UpdateOrder.Trigger; } }
    public int StartOrder { get { return Core.Constants.StartupOrder.Trigger; } }

#region Updatable
    public void Initialize()
    {
        collisionImmune = false;
        collisionThisTick = false;
    }

    public void Cleanup() { }

    public void Tick()
    {
        collisionThisTick = false;
    }

    public void LateTick()
    {
        // Based on the assumption that two crystals can't be right next to each other
        // This allows it to lock into this state until it gets off of the last crystal
        if (!collisionThisTick)
        {
            collisionImmune = false;
        }
    }
#endregion

    /// <summary>
    /// Reached at the end of the Active coroutine: plays "Sleep" once and releases the trigger.
    /// </summary>
    public void Deactivate()
    {
        spriteAnimation.Play("Sleep");
        Services.AudioManager.PlayOneShot(_sleepSound, transform.position, AudioManager.AudioLayer.World);
        Trigger.Deactivate();        
    }

    /// <summary>
    /// Subscribed to the group's AllTriggersActivated event; stops both sequences so "Locked" stays
    /// shown, and isLocked makes Activate ignore later hits.
    /// </summary>
    public void Lock(ITriggerGroup triggerGroup)
    {
        Services.ParticleSystemManager.CreateParticleSystem("CrystalLock", transform);

        activeCoroutine.Stop();
        hitCoroutine.Stop();
        spriteAnimation.Play("Locked");

        isLocked = true;
    }

    /// <summary>
    /// Registered as the collider callback only when the crystal did not start locked.
    /// </summary>
    private void Collision(RectCollider self, RectCollider other)
    {
        collisionThisTick = true;

        Activate(other);
    }

    public void Update()
    {
        if (activeCoroutine != null)
        {
            // 3 is where the bell ring is at
            if (prevFrame == 2 && spriteAnimation.GetAnimation("Active").CurrentFrame == 3)
            {
                Services.AudioManager.PlayOneShot(_bobbingSound, transform.position, AudioManager.AudioLayer.World);
            }

            prevFrame = spriteAnimation.GetAnimation("Active").CurrentFrame;
        }
        else
        {
             // Resetting to -1 means that entering the Active animation cannot count as a 2-to-3
             // step.
             prevFrame = -1;
        }
    }

    /// <summary>
    /// A null collider means a direct call, which uses the stick sound; otherwise the collider's
    /// Tag type picks the sound, and any tag that is neither Stick nor FireSword gets the spell
    /// sound.
    /// </summary>
    public void Activate(RectCollider other = null)
    {
        if (!collisionImmune && !isLocked)
        {
            if (other == null)
            {
                Services.AudioManager.PlayOneShot(_activateStickSound, transform.position, AudioManager.AudioLayer.World);
            }
            else if (other.Tag as Stick != null)
            {
                Services.AudioManager.PlayOneShot(_activateStickSound, transform.position, AudioManager.AudioLayer.World);
            }
            else if (other.Tag as FireSword != null)
            {
                Services.AudioManager.PlayOneShot(_activateSwordSound, transform.position, AudioManager.AudioLayer.World);
            }
            else
            {
                Services.AudioManager.PlayOneShot(_activateSpellSound, transform.position, AudioManager.AudioLayer.World);
            }

            Services.ParticleSystemManager.CreateParticleSystem("CrystalHit", transform);

            // Stopping both handles before starting Smack means a new hit restarts the sequence
            // from Spin instead of running two sequences at once.
            activeCoroutine.Stop();
            hitCoroutine.Stop();

            hitCoroutine = Services.CoroutineManager.StartCoroutine(Smack());
            Trigger.Activate();

            collisionImmune = true;
        }
    }

    /// <summary>
    /// Waits for the one-shot Spin to finish, clears its own handle, then hands off to Active, so
    /// at most one of the two handles is live at a time.
    /// </summary>
    private IEnumerator Smack()
    {
        spriteAnimation.Play("Spin");
        
        while (!spriteAnimation.IsDone)
        {
            yield return null;
        }

        hitCoroutine = null;
        activeCoroutine = Services.CoroutineManager.StartCoroutine(Active());
    }

    private IEnumerator Active()
    {
        spriteAnimation.Play("Active");

        yield return Core.Utility.Coroutines.DoActionForTime(ActiveTime, (t) =>
        {
            // SmoothStep eases from MaxActiveFPS toward MinActiveFPS as t goes from 0 to 1; for
            // example, t = 0.5 gives the exact midpoint of the two rates.
            spriteAnimation.PackedSprite.SetFramerate(Mathf.SmoothStep(Constants.Crystal.MaxActiveFPS, Constants.Crystal.MinActiveFPS, t));
        });

        spriteAnimation.Play("GoSleep");

        while (!spriteAnimation.IsDone)
        {
            yield return null;
        }

        Deactivate();

        activeCoroutine = null;
    }

#region Visuals and Transitions
    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Vector2 position = Position.ToWorldPosition(tilePosition);
        // Depth is taken at the crystal's feet offset rather than its origin, so it sorts against
        // other objects by its base.
        float depth = Position2D.GetDepth(position + Constants.Crystal.FeetOffset);
        Position2D.Set2DPosition(transform, position, depth);

        spriteAnimation = Services.AnimationManager.CreateAnimation("Crystal", transform);
        spriteAnimation.PlayLoop("Sleep");
    }

    public void DestroyVisuals(IRoom owningRoom)
    {
        spriteAnimation.Destroy();
    }

    public void EnterTransitionBegin()
    {
        startedLocked = Trigger.IsGroupActivated && !Trigger.HaveLinkedGates;

        if (startedLocked)
        {
            spriteAnimation.Play("Locked");
            isLocked = true;
        }
        else
        {
            spriteAnimation.PlayLoop("Sleep");
            isLocked = false;
        }
    }

    public void EnterTransitionTick(float f) { }

    /// <summary>
    /// The collider is always registered and the crystal always joins the group's object list; only
    /// the hit handling is skipped for a locked crystal.
    /// </summary>
    public void EnterTransitionEnd()
    {
        _triggerCollider.Register();
        if (!startedLocked)
        {
            UpdateManager.Add(this);
            _triggerCollider.CollisionCallback += Collision;
            _triggerCollider.Tag = this;
            Trigger.Group.AllTriggersActivated += Lock;
        }
        Trigger.Group.TriggerObjects.Add(this);
    }

    public void PreExitBegin()
    {
        if (!startedLocked)
        {
            UpdateManager.Remove(this);
        }
        _triggerCollider.Unregister();
        _triggerCollider.CollisionCallback -= Collision;
        Trigger.Group.AllTriggersActivated -= Lock;
        Trigger.Group.TriggerObjects.Remove(this);
        // Leaving the room always releases the trigger, whatever state the crystal was in.
        Trigger.Deactivate();
    }

    public void PreExitTick(float f) { }
    public void PreExitEnd() { }

    public void ExitTransitionBegin() { }
    public void ExitTransitionTick(float f) { }

    /// <summary>
    /// Halts any spin or active sequence still running when the room is fully left.
    /// </summary>
    public void ExitTransitionEnd()
    {
        activeCoroutine.Stop();
        hitCoroutine.Stop();
    }
#endregion
}
