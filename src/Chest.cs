/*
 * Shows a chest whose Contents value is cast to its ChestPrize, and opens it when anything touches
 * its registered collider. CreateVisuals picks the closed or already-opened look from the active
 * profile. The Artifact chest is hidden and left unregistered on room entry until Activate is
 * called. Opening plays sounds, pauses play for item prizes and waits for the open animation. It
 * then activates the room's warps, records the chest as opened and passes it to the player, and
 * for gold it shows drain frames from Drained, which only outside code advances.
 */
using Coroutines;
using Core;
using Core.Collision;
using UnityEngine;
using Input;
using Manager = Input.Manager;
using World;
using World.Interfaces;
using World.Settings;
using WorldAudio = AudioManager;

public class Chest : PrefabListItem, IRoomObjectTransitions, IRoomObject, IChest
{    
    [SerializeField] RectCollider _bodyCollider;
    [SerializeField] AudioSource _chestOpenSound;
    [SerializeField] AudioSource[] _hitByStickSound;
    [SerializeField] AudioSource[] _hitBySwordSound;

    SpriteAnimation spriteAnimation;
    bool isActivatedByBoss;
    bool stopAnimating;

    public ChestPrize Prize { get; private set; }
    /// <summary>
    /// Relies on card prizes lying together in the enum from BlueCard to GreenCard; CardIndex
    /// counts from BlueCard, so BlueCard gives 0.
    /// </summary>
    public bool IsPrizeCard { get { return Prize >= ChestPrize.BlueCard && Prize <= ChestPrize.GreenCard;} }
    public int CardIndex { get { return (int)Prize - (int)ChestPrize.BlueCard; } }

    public bool IsOpened { get; private set; }
    /// <summary>
    /// Opening reads this but never changes it, and waits for it to reach 1.
    /// </summary>
    public float Drained { get; set; } // 0.0 - 1.0
    public override World.ObjectType Type { get { return ObjectType.Chest; } }
    public int Contents { get; set; }
    public Transform Transform { get { return transform; } }
    public IRoom Room { get; private set; }
    /// <summary>
    /// Chooses the Item or Gold set of animation clips, e.g. ItemClosed or GoldOpen.
    /// </summary>
    public string Prefix { get { return IsItem ? "Item" : "Gold"; } }
    /// <summary>
    /// Every prize after Gold25 in the enum counts as an item.
    /// </summary>
    public bool IsItem { get { return Prize > ChestPrize.Gold25; } }
    public SpriteAnimation Sprite { get { return spriteAnimation; } }
    public RectCollider Collider { get { return _bodyCollider; } }

    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Room = owningRoom;

        Position2D.Set2DPositionAutoDepth(transform, tilePosition);

        spriteAnimation = Services.AnimationManager.CreateAnimation("Chest", transform);

        stopAnimating = false;

        // A chest that the profile marks open for this room starts opened and fully drained.
        if (Services.ProfileManager.ActiveProfile.IsChestOpen(owningRoom))
        {
            Prize = (ChestPrize)Contents;
            IsOpened = true;
            spriteAnimation.Play(Prefix + "Closed"); // necessary to stop from crashing on first update, animation has to be on one frame
            spriteAnimation.Play(Prefix + "Opened");
            Drained = 1.0f;
        }
        else
        {
            Prize = (ChestPrize)Contents;
            if (Prize == ChestPrize.Nothing) 
                Debug.LogError("The chest contains nothing!", this);
            else if (Prize == ChestPrize.Artifact)
            {
                // The Artifact chest is hidden and handed to MechaItan; EnterTransitionEnd then
                // skips Activate for it.
                MechaItan.Chest = this;
                spriteAnimation.GameObject.SetActiveRecursively(false);
            }
            spriteAnimation.Play(Prefix + "Closed");
            Drained = 0;
        }
    }

    public void DestroyVisuals(IRoom owningRoom)
    {
        spriteAnimation.Destroy();
    }

    public void EnterTransitionBegin()
    {
    }
    public void EnterTransitionTick(float f)
    {
    }
    public void EnterTransitionEnd()
    {
        if (MechaItan.Chest != this)
        {
            Activate();
        }
    }

    public void Activate()
    {
        Collider.Register();
        Collider.CollisionCallback += OnCollision;
        // A chest that is MechaItan.Chest when activated is flagged, so ExitTransitionBegin still
        // unregisters it.
        if (MechaItan.Chest == this)
            isActivatedByBoss = true;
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
        // Unregisters only chests that were activated: every other chest, and the Artifact chest
        // only after Activate.
        if (MechaItan.Chest != this || isActivatedByBoss)
        {
            Collider.Unregister();
            Collider.CollisionCallback -= OnCollision;
            // Makes a running Opening skip its wait and drain frames once the room is being left.
            stopAnimating = true;
        }
    }
    public void ExitTransitionTick(float f)
    {
    }
    public void ExitTransitionEnd()
    {
    }

    void OnCollision
    (
        RectCollider self,
        RectCollider other
    )
    {
        if (!IsOpened)
            Open();
    }

    public void Open()
    {
        // IsOpened is set before the coroutine starts, so further collisions do not start another
        // Opening.
        IsOpened = true;
        Services.CoroutineManager.StartCoroutine(Opening(), Coroutines.CoroutineLayer.Gameplay);
    }

    System.Collections.IEnumerator Opening()
    {
        // Item prizes use the Chest audio layer, stop the player, switch input to the Chest layer
        // and call Pauser.Chest; gold stays on the World layer.
        if (IsItem)
        {
            Services.AudioManager.PlayOneShot(
                Services.Player.CurrentWeapon == Services.Player.Stick ? _hitByStickSound : _hitBySwordSound, 
                WorldAudio.AudioLayer.Chest
            );
            Services.AudioManager.PlayOneShot(_chestOpenSound, transform.position, WorldAudio.AudioLayer.Chest);
            Services.Player.StopFingMoving();
            Manager.CurrentLayer = Layer.Chest;
            Pauser.Chest();
        }
        else
        {
            Services.AudioManager.PlayOneShot(
                Services.Player.CurrentWeapon == Services.Player.Stick ? _hitByStickSound : _hitBySwordSound,
                WorldAudio.AudioLayer.World
            );
            Services.AudioManager.PlayOneShot(_chestOpenSound, transform.position, WorldAudio.AudioLayer.World);
        }

        spriteAnimation.Play(Prefix + "Open");

        while (!spriteAnimation.IsDone) 
            yield return null;

        if (!stopAnimating)
        {
            // Short pause on the Camera update layer before the prize is handed over; skipped
            // while the room is being left.
            yield return Core.Utility.Coroutines.WaitForTime(0.25f, UpdateLayer.Camera);
        }

        (Services.World.ActiveRoom as Room).ActivateWarps();
        Services.ProfileManager.ActiveProfile.OpenChestInCurrentRoom();
        Services.Player.OpenChest(this);
        if (!IsItem)
        {
            if (!stopAnimating)
            {
                spriteAnimation.PlaySingleFrame(Prefix + "Drain", 0);
            }
            // The drain frame is Drained times the frame count, truncated: with 8 frames and
            // Drained 0.5 it shows frame 4.
            float numFrames = spriteAnimation.GetAnimation(Prefix + "Drain").FrameCount;
            while (Drained < 1.0f)
            {
                if (!stopAnimating)
                {
                    spriteAnimation.PlaySingleFrame(Prefix + "Drain", (int)(Drained * numFrames));
                }
                yield return null;
            }
        }

        spriteAnimation.Play(Prefix + "Opened");
    }
}
