/*
 * A warp pad that, once open, moves the player through its linked transport when the player's feet
 * come within _enterDist of the tile centre. It opens on room entry if the active profile marks
 * its WarpID active, or whenever Open is called. Opening registers it for updates, which
 * PreExitBegin removes again. An arrival latch keeps a player who arrives or stays on the pad from
 * warping again until they step off.
 */
using Core;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

public class Warp : PrefabListItem, IUpdatable, IRoomObjectTransitions, IDoor
{
    public override ObjectType Type { get { return ObjectType.Warp; } }

    public ITransportationObject Me { get; set; }
    public ITransportationObject LinkedDoor { get; set; }
    public ITriggerGroup TriggerGroup { get; set; }

    public Direction Direction { get; set; }
    public bool IsSolid { get; set; }
    public bool IsAutoSolid { get; set; }
    public DoorType DoorType { get; set; }
    public string TargetZone { get; set; }

    public Transform Transform { get { return transform; } }
    public Vector2 PlayerTransitionPosition { get; private set; }
    public Vector2 PlayerPosition { get; private set; }
    public int WarpID { get; set; }
    
    [SerializeField] private AudioSource[] _warpSounds;
    /// <summary>
    /// Compared squared against the squared distance, so no square root is needed.
    /// </summary>
    [SerializeField] private float _enterDist = 0.4f;

    private SpriteAnimation sprite;
    private bool ignorePlayerCollision;

    public int UpdateOrder { get { return Core.Constants.UpdateOrder.Stair; } }
    public int StartOrder { get { return Core.Constants.StartupOrder.Stair; } }

    public bool IsOpen { get; private set; }

    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Position2D.Set2DPosition(transform, Position.ToWorldPosition(tilePosition), Constants.DepthOrder.BelowShadow);
        // Tile centre: the tile's world position plus half a tile on each axis.
        PlayerTransitionPosition = Position.ToWorldPosition(tilePosition) + new Vector2(Constants.Tile.Width / 2f, Constants.Tile.Height / 2f);
        PlayerPosition = PlayerTransitionPosition;
        sprite = Services.AnimationManager.CreateAnimation("Warp", transform);
        sprite.Play(IsOpen ? "Active" : "Inactive");
    }

    public void DestroyVisuals(IRoom owningRoom)
    {
        sprite.PackedSprite.Delete();
    }

    /// <summary>
    /// Adds the warp to the update list; PreExitBegin relies on IsOpen to know whether to remove
    /// it.
    /// </summary>
    public void Open()
    {
        IsOpen = true;
        sprite.Play(IsOpen ? "Active" : "Inactive");
        UpdateManager.Add(this);
    }

    private bool IsPlayerClose
    {
        get
        {
            Vector2 playerPos = Services.Player.Character.FeetPosition;
            Vector2 warpPos = PlayerPosition;
            float playerDistSqr = (warpPos - playerPos).sqrMagnitude;
            // With the default 0.4, the threshold is 0.16; feet at distance 0.3 give 0.09 < 0.16,
            // which counts as close.
            return playerDistSqr < _enterDist * _enterDist;
        }
    }

    private void PlayerEntered()
    {
        // Records in the active profile that a warp has been used.
        Services.ProfileManager.ActiveProfile.UsedWarp = new Profile.Progress(true);
        Services.AudioManager.PlayOneShot(_warpSounds, AudioManager.AudioLayer.World);
        Services.World.ChangeRoom(Me);

        Services.Player.Animator.LookDirection = Direction.Down;
        Services.Player.Animator.State = PlayerAnimation.Standing;

        Transform particle = Services.ParticleSystemManager.CreateParticleSystem("WarpOutParticle");
        particle.position = transform.position + new Vector3(0.5f, -0.5f, 0f);
        // The particle object is destroyed 2.5 seconds later.
        Destroy(particle.gameObject, 2.5f);
    }

    #region Transitions
    public void EnterTransitionBegin()
    {
        if (Services.ProfileManager.ActiveProfile.IsWarpActive(WarpID))
        {
            Open();
            // A player spawning on an already open warp is inside range, so the latch starts set
            // to stop an immediate warp back.
            ignorePlayerCollision = true;
        }
    }

    public void EnterTransitionTick(float f) { }
    public void EnterTransitionEnd() { }
    
    public void PreExitBegin()
    {
        if (IsOpen)
        {
            UpdateManager.Remove(this);
        }
    }
    
    public void PreExitTick(float f) { }
    public void PreExitEnd() { }

    public void ExitTransitionBegin() { }
    public void ExitTransitionTick(float f) { }

    public void ExitTransitionEnd()
    {
        // Plays the money bag cutscene once after the room is left and clears the flag, so it does
        // not repeat.
        if (Services.Player.HasOpenedMoneyChestRecently)
        {
            Services.CutsceneManager.Trigger(CutsceneType.MoneyBag);
            Services.Player.HasOpenedMoneyChestRecently = false;
        }
    }
    #endregion

    #region Updatable functions
    public void Initialize() { } 
    public void Cleanup() { }

    public void Tick()
    {
        // Clears the latch when the player leaves range and warps only on entering range while
        // unlatched, so one approach gives one warp.
        bool isClose = IsPlayerClose;
        if (ignorePlayerCollision && !isClose)
        {
            ignorePlayerCollision = false;
        }
        else if (!ignorePlayerCollision && isClose)
        {
            PlayerEntered();
            ignorePlayerCollision = true;
        }
    }

    public void LateTick() { }
    #endregion
}
