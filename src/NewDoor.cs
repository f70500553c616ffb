using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Collision;
using static Core.Constants;
using Core.Utility;
using Coroutines;
using UI.HUD;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

/// <summary>
/// Prefab Doors.
/// These provide All doors. Locked, Keyholes, Bombable, Wide, Solid, etc.
/// </summary>
public class NewDoor : PrefabListItem, IRoomObjectTransitions, IDoor {
  #region Editor Exposed Variables
  [SerializeField]
  private RectCollider _enterCollider;
  [SerializeField]
  private RectCollider _bodyCollider;
  [SerializeField]
  private AudioSource _openDoorSound;
  [SerializeField]
  private AudioSource _heavyDoorSound;
  [SerializeField]
  private AudioSource _itanDoorSound;
  [SerializeField]
  protected AudioSource[] _stairsSound;
  [SerializeField]
  private AudioSource _smallWoodGateSound;
  [SerializeField]
  private AudioSource _smallStoneGateSound;
  [SerializeField]
  private AudioSource _stoneBreakSound;
  [SerializeField]
  private AudioSource[] _hitByStickSounds;
  [SerializeField]
  private AudioSource[] _hitBySwordSounds;
  #endregion

  private SpriteAnimation spriteAnimation;
  private string animationBaseName;
  private Point tilePosition;
  private Coroutines.ICoroutineID sparklesCooldown;

  #region IRoomObject Members

  public override World.ObjectType Type { get { return ObjectType.Door; } }
  public int WarpID { get; set; }
  /// <summary>
  /// Memory only Solid property. (A door's solid state is not saved.)
  /// </summary>
  public bool IsSolid { get; set; }

  /// <summary>
  /// Auto set solid.
  /// </summary>
  public bool IsAutoSolid { get; set; }
  /// <summary>
  /// When entering this door go to the teleport destination. 
  /// </summary>
  public ITransportationObject Me { get; set; }
  public ITransportationObject LinkedDoor { get; set; }
  public ITriggerGroup TriggerGroup { get; set; }
  public Direction Direction { get; set; }
  public DoorType DoorType { get; set; }
  public string TargetZone { get; set; }
  public Transform Transform { get { return this.transform; } }

  public Vector2 PlayerTransitionPosition { get; private set; }
  public Vector2 PlayerPosition { get; private set; }
  public Vector2 WorldPosition { get; private set; }
  /// <summary>
  /// Entering this door requires all triggers turned on.
  /// </summary>
  public bool IsOpen { get { return TriggerGroup.IsAllTriggersOn; } }
  
  /// <summary>
  /// Create all graphics and visual effects for this object.
  /// </summary>
  public void CreateVisuals(Point tilePosition, IRoom owningRoom) {
    // Entry is listened for from creation. The collider itself only reports hits after
    // EnterTransitionEnd registers it.
    _enterCollider.CollisionCallback += PlayerEntered;
    //Set position
    WorldPosition = Position.ToWorldPosition(tilePosition);
    Position2D.Set2DPosition(transform, WorldPosition, DepthOrder.Door);
    this.tilePosition = tilePosition;
    string dirString = DirectionToString(Direction);
    //If active tileset is XT6 dungeon then doors are special cased as they are archways.
    spriteAnimation = Services.AnimationManager.CreateAnimation("Doors", Transform);
    // Tileset 6 draws doors as archways. They are re-depthed half a tile lower and the sprite is
    // raised half a unit.
    if (Services.World.ActiveTilesetIndex == 6) {
      spriteAnimation.Play("Down");
      Position2D.Set2DPosition(transform, WorldPosition, Position2D.GetDepth(new Vector2(tilePosition.X, tilePosition.Y + 0.5f)));
      spriteAnimation.Transform.localPosition = spriteAnimation.Transform.localPosition + new Vector3(0, 0.50f);
    }
    animationBaseName = string.Empty;
    //Select graphics based on door type.
    switch (DoorType) {
      case DoorType.Monster:
        animationBaseName = "Monster";
        break;
      case DoorType.Bombable:
        animationBaseName = "Bombable";
        break;
      case DoorType.Boss:
      case DoorType.Mundane:
      default:
        // Boss, Mundane and unknown types show a distinct sprite only when solid. Otherwise the
        // base name is just the direction.
        if (IsSolid || IsAutoSolid)
          animationBaseName = "Solid";
        break;
    }
    animationBaseName += dirString;

    // A door whose triggers are already all on starts open, on the last frame of its open clip and
    // without solid collision.
    if (IsOpen) {
      //change map tile from locked to open.
      Point mapSpot = tilePosition;
      // The map's Y runs the other way, so it is mirrored: mapSpot.Y = 116 - tileY. For example,
      // tile Y 10 maps to 106.
      mapSpot.Y = 117 - (tilePosition.Y) - 1;
      ChangeMapTile(mapSpot);

      //PlaySingleFrame open animation.
      string openAnimation = DoorType == DoorType.Bombable ? "Bombable" : string.Empty;
      openAnimation += dirString + "Open";
      int finalFrame = spriteAnimation.GetAnimation(openAnimation).FrameCount;
      // FrameCount - 1 is the index of the final frame.
      spriteAnimation.PlaySingleFrame(openAnimation, finalFrame - 1);
      //Disable collisions
      _bodyCollider.CollisionTags &= ~CollisionTags.Solid;
    }
    else {
      //PlaySingleFrame highest frame of closed animation.
      spriteAnimation.Play(animationBaseName);
      //Enable collisions
      _bodyCollider.CollisionTags |= CollisionTags.Solid;
      // Only a closed door subscribes to Unlock. DestroyVisuals unsubscribes in both cases, which
      // does no harm when nothing was added.
      TriggerGroup.AllTriggersActivated += Unlock;
    }
    //Set player alignment position.
    Direction FlippedDirection = Position.FlipDirection(Direction);
    Vector2 posOffset = Position.GetVectorFromDirection(FlippedDirection);
    Vector2 playerAlignOffset = new Vector2(posOffset.x * Tile.Width, posOffset.y * Tile.Height);
    // A negative y means the player stands below the door. The alignment point is pulled up by
    // 0.35 tiles there.
    if(posOffset.y < 0) {
      //We aren't using the real adjusted size of the sword. So when the player spawns it plays the sword animation when he's still alignign position, causing the sword to come up slightly on the spawn room.
      playerAlignOffset.y += (Tile.Height * 0.35f);
    }
    //PlayerAlign should be the game object room's world position + tilelength * (absolute direction unit vector)
    PlayerTransitionPosition = WorldPosition + new Vector2(Tile.Width / 2, Tile.Height / 2);
    //Set the player position to the empty spot in the door.
    PlayerPosition = PlayerTransitionPosition + playerAlignOffset;

    // Weapon hits on the door body drive the sparkle hints and hit sounds.
    _bodyCollider.CollisionCallback += OnCollision;
  }

  public void DestroyVisuals(IRoom owningRoom) {
    // Every handler added in CreateVisuals is removed here, so a recreated door does not fire
    // twice.
    spriteAnimation.PackedSprite.Delete();
    TriggerGroup.AllTriggersActivated -= Unlock;
    _bodyCollider.CollisionCallback -= OnCollision;
    _enterCollider.CollisionCallback -= PlayerEntered;
  }

  #endregion

  #region IRoomObjectTransitions Members

  public void EnterTransitionBegin() {
  }

  public void EnterTransitionTick(float f) { }

  public void EnterTransitionEnd() {
    _bodyCollider.Register();
    _enterCollider.Register();
    // The door is listed as a portal object of its trigger group only while its room is active.
    TriggerGroup.PortalObjects.Add(gameObject);
    // An auto-solid door closes and pauses again every time the room is entered, even if it was
    // opened before.
    if (IsAutoSolid) Relock();
  }

  public void PreExitBegin() {
    _bodyCollider.Unregister();
    _enterCollider.Unregister();
    TriggerGroup.PortalObjects.Remove(gameObject);
  }

  public void PreExitTick(float f) { }

  public void PreExitEnd() { }

  public void ExitTransitionBegin() { }

  public void ExitTransitionTick(float f) { }

  public void ExitTransitionEnd() {
    // The flag is cleared right after triggering, so the cutscene plays once per chest opening.
    if (Services.Player.HasOpenedMoneyChestRecently) {
      Services.CutsceneManager.Trigger(CutsceneType.MoneyBag);
      Services.Player.HasOpenedMoneyChestRecently = false;
    }
  }

  #endregion

  #region CollisionEvents
  private void PlayerEntered(RectCollider self, RectCollider other) {
    // Unsubscribed first so that overlapping frames cannot call ChangeRoom more than once. Every
    // path must either re-subscribe or leave the room.
    _enterCollider.CollisionCallback -= PlayerEntered;
    // Room (3,5) of the FIRE zone holds the player back until "unlock_game" is purchased. A
    // purchase is started instead of the room change.
    if (Services.World.ActiveRoomID.Data.Index.X == 3
      && Services.World.ActiveRoomID.Data.Index.Y == 5
      && Services.World.ActiveZone.Name == "FIRE"
      && !ZallavoInAppAndroid.ZallavoIsItemPurchased("unlock_game")) {
      ZallavoInAppAndroid.ZallavoInAppBuyItem("unlock_game");
      StartCoroutine(BindEnterCollider());
      return;
    }

    // Sounds are picked after ChangeRoom has been requested. Minecart transports skip them.
    Services.World.ChangeRoom(Me);
    if (Me.TransportationType == TransportationObjectType.Door) {//This silences noisy transition from the Minecart.
      if (Me.Target == null) {
        Services.AudioManager.PlayOneShot(_itanDoorSound, AudioManager.AudioLayer.World);
      }
      else if (TargetZone.ToUpper().Contains("HIDDEN")) {
        Services.AudioManager.PlayOneShot(_stairsSound, AudioManager.AudioLayer.World);
      }
    }
  }

  public IEnumerator BindEnterCollider() {
    // Waits 3 seconds, then keeps polling until no purchase is in progress before listening for
    // entry again.
    yield return new WaitForSeconds(3f);
    if (!ZallavoInAppAndroid.isInPurchasing()) {
      _enterCollider.CollisionCallback += PlayerEntered;
    } else {
      this.StartCoroutine(BindEnterCollider());
    }
  }

  private void OnCollision(RectCollider self, RectCollider other) {
    // The cooldown limits hint sparkles and hit sounds to one burst every 0.35 seconds. Open doors
    // ignore hits.
    if(sparklesCooldown == null && !IsOpen) {
      MeleeWeapon weapon = other.Tag as MeleeWeapon;
      if(weapon != null) {
        if (DoorType == DoorType.Boss) { //For Boss-doors create sparkles on triggers that are not on.
          // Sparkles travel from the door centre to each trigger in the group, pointing the player
          // at what opens it.
          foreach (ITriggerObject trigger in TriggerGroup.TriggerObjects) {
            Services.SparkleManager.CreateSingle((transform.position + new Vector3(0.5f, -0.5f)), trigger.SparklePosition, false);
          }
        }
        else if(DoorType == DoorType.Monster) {
          // For monster doors, sparkles point at every enemy in the room that is still alive.
          foreach (Enemy enemy in (Services.World.ActiveRoom as Room).Enemies) {
            if (enemy.IsAlive)
              Services.SparkleManager.CreateSingle((transform.position + new Vector3(0.5f, -0.5f)), enemy, true);
          }
        }
        if(ShouldPlaySound()) {
          if (weapon is Stick) {
            Services.AudioManager.PlayOneShot(_hitByStickSounds, transform.position, AudioManager.AudioLayer.World);
          }
          else if (weapon is FireSword) {
            Services.AudioManager.PlayOneShot(_hitBySwordSounds, transform.position, AudioManager.AudioLayer.World);
          }
        }
      }
      // The cooldown starts on any body collision, not only weapon hits.
      sparklesCooldown = Services.CoroutineManager.StartCoroutine(Cooldown());
    }
  }

  private IEnumerator Cooldown() {
    yield return Core.Utility.Coroutines.WaitForTime(0.35f);
    sparklesCooldown = null;
  }

  #endregion

  private static string DirectionToString(Direction dir) {
    // Indexed by the Direction enum's integer value. Its order has to stay in step with that enum.
    string[] dirStrings = { "Right", "Up", "Left", "Down" };
    return dirStrings[(int)dir];
  }

  private void Unlock(ITriggerGroup triggerGroup) {
    if(DoorType == DoorType.Bombable) { //Bomb it open
      Transform smokeEmitter = new ParticleSystem("StoneBrake", null, true).Transform;
      smokeEmitter.position = transform.position;
      Position2D.SetDepth(smokeEmitter, DepthOrder.EnemyFlySmokeParticle);
    }
    else if(DoorType == DoorType.Monster) {
      Services.AudioManager.PlayOneShot(_heavyDoorSound, transform.position, AudioManager.AudioLayer.World);
    }
    else if(ProgressionTracker.CurrentZone == "PORTAL") {
      Services.AudioManager.PlayOneShot(DoorType == DoorType.Monster ? _smallWoodGateSound : _smallStoneGateSound, transform.position, AudioManager.AudioLayer.World);
    }
    else if(DoorType == DoorType.Monster) {
      Services.AudioManager.PlayOneShot(_stoneBreakSound, transform.position, AudioManager.AudioLayer.World, 0f, "doorbreak", 0.25f);
    }
    else {
      Services.AudioManager.PlayOneShot(_openDoorSound, transform.position, AudioManager.AudioLayer.World, 0f, "dooropen", 0.25f);
    }
    //change map tile from locked to open.
    Point mapSpot = tilePosition;
    mapSpot.Y = 117 - (tilePosition.Y) - 1;
    ChangeMapTile(mapSpot);
    Services.HUD.Map.OpenDoor(mapSpot, true);

    // Saves the group as unlocked in the active profile, so the door stays open on the next visit.
    Services.ProfileManager.ActiveProfile.UnlockTriggerInCurrentRoom(triggerGroup.GroupID);

    if (DoorType == DoorType.Boss) {
      Services.SparkleManager.TriggerUnlocked(triggerGroup);
    }
    // The open animation and the loss of collision are delayed by WaitThenOpen, so the door stays
    // solid briefly after unlocking.
    Services.CoroutineManager.StartCoroutine(WaitThenOpen());
  }

  private void Relock() {
    _bodyCollider.CollisionTags |= CollisionTags.Solid;
    spriteAnimation.Play(animationBaseName);
    // Paused on the closed pose, so a relocked door does not animate.
    spriteAnimation.Paused = true;
  }

  private IEnumerator WaitThenOpen() {
    if (DoorType == DoorType.Bombable) {
      yield return null;
      spriteAnimation.Play("Bombable" + DirectionToString(Direction) + "Open");
    }
    else {
      yield return Core.Utility.Coroutines.WaitForTime(0.25f); //Durations of Opening spell casting animation.
      spriteAnimation.Play(DirectionToString(Direction) + "Open");
    }
    yield return Core.Utility.Coroutines.WaitForTime(0.1f);
    // Solidity is dropped 0.1 seconds after the open clip starts, while the depth waits for the
    // clip to finish.
    _bodyCollider.CollisionTags &= ~CollisionTags.Solid;
    //Wait until animation is done to reset the front-door so player isn't behind door.
    while (!spriteAnimation.IsDone) {
      yield return null;
    }
    // Depth is only reset after the animation, so the player is not drawn behind the door while it
    // opens.
    Position2D.SetDepth(transform, DepthOrder.Door);
  }

  private void ChangeMapTile(Point tilePosition) {
    //Map array has a buffer of 1 extra tile all around it. So we need to add one to the tile location to get on the right value.
    tilePosition.X += 1;
    tilePosition.Y += 1;
    // Already-open horizontal tiles are left alone. Locked horizontal tiles become their open
    // variant. Every other tile not listed becomes VERTICAL_OPEN_DOOR_UP.
    switch (Me.RoomID.Data.Floor.MapTiles[tilePosition.X, tilePosition.Y]) {
      case MapTile.HORIZONTAL_OPEN_DOOR:
      case MapTile.HORIZONTAL_OPEN_DOOR_RIGHT:
        /*if tile is already an open door don't change anything.*/
        return;
      case MapTile.DCV_Horizontal_Locked:
      case MapTile.DCV_Horizontal_Locked_Left:
        Me.RoomID.Data.Floor.MapTiles[tilePosition.X, tilePosition.Y] = MapTile.HORIZONTAL_OPEN_DOOR;
        break;
      case MapTile.DCV_Horizontal_Locked_Right:
      case MapTile.DCV_Horizontal_Locked_DownByLeft:
        Me.RoomID.Data.Floor.MapTiles[tilePosition.X, tilePosition.Y] = MapTile.HORIZONTAL_OPEN_DOOR_RIGHT;
        break;
      case MapTile.VERTICAL_LOCK_DOOR_RIGHT:
      case MapTile.VERTICAL_OPEN_DOOR_RIGHT:
      case MapTile.VERTICAL_OPEN_DOOR_DOWN:
      case MapTile.VERTICAL_LOCK_DOOR_DOWN:
      case MapTile.VERTICAL_LOCK_DOOR_LEFT:
      case MapTile.VERTICAL_LOCK_DOOR_UP:
      case MapTile.VERTICAL_OPEN_DOOR_LEFT:
      case MapTile.Switch_Vertical_Open_UpByRight:
      case MapTile.Switch_Vertical_Open_RightByDown:
      case MapTile.Switch_Vertical_Open_DownByLeft:
      case MapTile.Switch_Vertical_Open_LeftByUp:
      case MapTile.Switch_Vertical_Locked_UpByRight:
      case MapTile.Switch_Vertical_Locked_RightByDown:
      case MapTile.Switch_Vertical_Locked_DownByLeft:
      case MapTile.Switch_Vertical_Locked_LeftByUp:
        //There is no open state for these. So don't change it when opening a door.
        return;
      default:
        //If there is no door locked tile at the spot, make it vertical open door.
        Me.RoomID.Data.Floor.MapTiles[tilePosition.X, tilePosition.Y] = MapTile.VERTICAL_OPEN_DOOR_UP;
        break;
    }
  }

  private bool ShouldPlaySound() {
    if(DoorType == DoorType.Boss) {
      // A boss door with no triggers stays silent when struck.
      return TriggerGroup.TriggerObjects.Count > 0; //Don't play sound while it lacks triggers to unlock, for crystal triggers
    }
    return true;
  }
}
