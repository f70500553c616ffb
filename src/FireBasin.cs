/*
 * A fire basin burns while its trigger is inactive, and a hit from a collider whose collision tags
 * contain a specific bit puts it out. Putting it out activates the trigger, unregisters the
 * collider and fades the light and the fire sound together. CreateVisuals builds the sprite,
 * particle emitter, light and fire sound, all in a stopped state. EnterTransitionBegin either
 * leaves the basin extinguished or starts everything burning, and EnterTransitionEnd registers the
 * collider only when the emitter is playing. Basins spawned by a boss stay out of the trigger
 * group's object list, and leaving the room does not deactivate their trigger.
 */
using System.Collections;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

class FireBasin : PrefabListItem, IRoomObjectTransitions, ITriggerObject, Torch
{
    public override ObjectType Type { get { return ObjectType.FireBasin; } }
    public Vector3 SparklePosition { get { return transform.position + new Vector3(0.5f, -0.5f, 0f); } }
    public Vector2 WorldPosition { get; private set; }
    public ITrigger Trigger { get; set; }
    public Transform Transform { get { return transform; } }
    /// <summary>
    /// Burning is defined as the trigger not yet activated, so extinguishing and activating the
    /// trigger are the same event.
    /// </summary>
    public bool IsBurning { get { return !Trigger.IsActivated; } }
    public bool SpawnedByBoss { get; set; }
    public SpriteAnimation Sprite { get { return spriteAnimation; } }

    /// <summary>
    /// The IsActivated guard makes repeat calls do nothing, and unregistering the collider stops
    /// further hits.
    /// </summary>
    public void Activate()
    {
        if (!Trigger.IsActivated)
        {
            emitter.Stop();
            Services.AudioManager.PlayOneShot(_fireExtinguishSound, transform.position, AudioManager.AudioLayer.World);
            lightsOutCoroutine = Services.CoroutineManager.StartCoroutine(LightsOut(1.25f));

            spriteAnimation.Play("Extinguished");
            _triggerCollider.Unregister();
            Trigger.Activate();
        }
    }

    private void Collided(RectCollider self, RectCollider other)
    {
        // Check to see if its the fire sword collider
        if (Trigger != null && !Trigger.IsActivated &&
            ((int)other.CollisionTags & 0x4000000) != 0)
        {
            Activate();
        }
    }

    [SerializeField] private RectCollider _triggerCollider;
    [SerializeField] private AudioSource[] _fireSounds;
    [SerializeField] private AudioSource[] _fireExtinguishSound;

    private SpriteAnimation spriteAnimation;
    private Transform particleSystemTransform;
    private UnityEngine.ParticleSystem emitter;
    private LightSource lightSource;
    private float lightIntensity;
    private Animation glowAnimation;
    private AudioSource fireSound;
    private float startVolume;
    private ICoroutineID lightsOutCoroutine;

    /// <summary>
    /// Each frame subtracts Elapsed × speed from the intensity, clamped at 0, and scales the volume
    /// by the remaining fraction; for example, half the starting intensity gives half of
    /// startVolume. If intensity is already 0, the loop is skipped, so the ratio never divides by
    /// zero.
    /// </summary>
    private IEnumerator LightsOut(float speed)
    {
        glowAnimation.Stop();

        float startIntensity = lightSource.Intensity;
        while (lightSource.Intensity > 0f)
        {
            lightSource.Intensity -= Core.Constants.Elapsed * speed;
            if (lightSource.Intensity < 0f)
            {
                lightSource.Intensity = 0f;
            }

            fireSound.volume = (lightSource.Intensity / startIntensity) * startVolume;

            yield return null;
        }

        lightSource.IsActive = false;
        // Restores the saved full intensity after switching the light off, so a later relight
        // starts at full brightness.
        lightSource.Intensity = lightIntensity;
        fireSound.Stop();
    }

    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Vector2 position = Position.ToWorldPosition(tilePosition);
        WorldPosition = position;
        Position2D.Set2DPosition(transform, position, Constants.DepthOrder.Trigger);

        spriteAnimation = Services.AnimationManager.CreateAnimation("FireBasin", gameObject.transform);

        // Fire Flame Particle System
        particleSystemTransform = Services.ParticleSystemManager.CreateParticleSystem("FireBasin", transform);

        // Particles take their depth from the tile centre, half a tile in on each axis, rather
        // than from the basin's origin.
        float particleDepth = Position2D.GetDepth(position + new Vector2(Constants.Tile.Width / 2f, Constants.Tile.Height / 2f));
        Position2D.SetDepth(particleSystemTransform, particleDepth);

        emitter = particleSystemTransform.GetComponent<UnityEngine.ParticleSystem>();
        
        emitter.Stop();
        emitter.Clear();

        // Light
        lightSource = gameObject.GetComponent<LightSource>();
        lightSource.Create(tilePosition, owningRoom);
        lightSource.IsActive = false;
        // Original intensity saved before any fading, for LightsOut to restore.
        lightIntensity = lightSource.Intensity;
        
        // Glowing
        glowAnimation = gameObject.GetComponent<Animation>();

        // Fire Sound
        fireSound = Services.AudioManager.Play(_fireSounds, transform.position, AudioManager.AudioLayer.World);
        // The sound is started only to obtain its AudioSource and is stopped at once; its volume
        // becomes the reference for the fade.
        fireSound.Stop();

        startVolume = fireSound.volume;
    }

    public void DestroyVisuals(IRoom owningRoom)
    {
        lightSource.Destroy();
        spriteAnimation.Destroy();
        Destroy(particleSystemTransform.gameObject);
        Destroy(fireSound.gameObject);
    }

    public void EnterTransitionBegin()
    {
        // Stays extinguished only for a non-boss basin whose group is already activated and has no
        // linked gates; boss-spawned basins always start burning.
        if (!SpawnedByBoss && Trigger.IsGroupActivated && !Trigger.HaveLinkedGates)
        {
            spriteAnimation.Play("Extinguished");
        }
        else
        {
            spriteAnimation.Play("Burning");
            emitter.Play();
            glowAnimation.Play();
            lightSource.IsActive = true;
            
            fireSound.Play();
        }
    }

    public void EnterTransitionTick(float f) { }

    public void EnterTransitionEnd()
    {
        // A playing emitter marks a burning basin, so an extinguished one never takes hits.
        if (emitter.isPlaying)
        {
            _triggerCollider.Tag = this;
            _triggerCollider.Register();
            _triggerCollider.CollisionCallback += Collided;
        }

        if (!SpawnedByBoss)
        {
            Trigger.Group.TriggerObjects.Add(this);
        }
    }

    /// <summary>
    /// The trigger is released on exit only for basins that joined the group.
    /// </summary>
    public void PreExitBegin()
    {
        if (!SpawnedByBoss)
        {
            Trigger.Group.TriggerObjects.Remove(this);
            Trigger.Deactivate();
        }

        _triggerCollider.Unregister();
        _triggerCollider.CollisionCallback -= Collided;
    }

    public void PreExitTick(float f) { }
    public void PreExitEnd() { }

    public void ExitTransitionBegin() { }
    public void ExitTransitionTick(float f) { }

    public void ExitTransitionEnd()
    {
        emitter.Stop();
        emitter.transform.parent = null;

        // Stops any fade still running and drops its handle.
        lightsOutCoroutine.Stop();
        lightsOutCoroutine = null;
    }
}
