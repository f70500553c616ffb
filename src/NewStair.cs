using System;
using Core;
using Core.Collision;
using static Core.Constants;
using UpdateLayer = Core.UpdateLayer;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

/// <summary>
/// New prefab Stairs.
/// These provide All stair types: Up, Down, Hidden, Special.
/// </summary>
public class NewStair : PrefabListItem, IUpdatable, IRoomObjectTransitions, IStair {
  [SerializeField]
  private RectCollider _collider;
  [SerializeField]
  private AudioSource[] _stairSounds;

  private SpriteAnimation spriteAnimation;
  //Ignore Player Collosion avoids immediate transition when spawning on top of the stairs.
  private bool ignorePlayerCollision;
  private bool collisionThisTick;
  private LightSource lightSource;

  /// <summary>
  /// Counts down the LateTicks skipped after activation before contact is judged.
  /// </summary>
  private int tickWait;

  private bool isActivatedByBoss;

  #region IRoomObject Members

  public override World.ObjectType Type { get { return ObjectType.Stair; } } 
  public ITransportationObject Me { get; set; }
  public ITransportationObject LinkedStair { get; set; }
  public bool GoingUp { get; set; }
  public Vector2 PlayerTransitionPosition { get { return PlayerPosition; } }
  public Vector2 PlayerPosition { get; private set; }
  public Transform Transform { get { return this.transform; } }

  #endregion

  #region IUpdatable Members
  public int UpdateOrder { get { return Core.Constants.UpdateOrder.Stair; } }
  public int StartOrder { get { return StartupOrder.Stair; } }

  public SpriteAnimation Sprite { get { return spriteAnimation; } }

  /// <summary>
  /// Create all graphics and visual effects for this object.
  /// </summary>
  public void CreateVisuals(Point tilePosition, IRoom owningRoom) {
    Vector2 stairPos = Position.ToWorldPosition(tilePosition);
    Position2D.Set2DPositionAutoDepth(transform, stairPos);
    
    //Set player alignment position.
    if (GoingUp) {
      spriteAnimation = Services.AnimationManager.CreateAnimation("StairUp", Transform);
      spriteAnimation.Play("Up");
      //The target position for the player should be offset to the stairs 2nd step when entering.
      PlayerPosition = (stairPos + Stair.StairUpExitOffset);
    }
    else {
      spriteAnimation = Services.AnimationManager.CreateAnimation("StairDown", Transform);
      spriteAnimation.Play("Down");
      //The target position for the player should be offset to the stairs 2nd step when entering.
      PlayerPosition = (stairPos + Stair.StairDownExitOffset);
    }
    _collider.CollisionCallback += PlayerEntered;
    //Create Light if its a dark dungeon like capybara 2
    lightSource = this.gameObject.GetComponent<LightSource>();
    // Only floor index 0 turns its light on. DestroyVisuals still calls Destroy on the light on
    // every floor.
    if(owningRoom.RoomID.Data.Floor.Index == 0) { //Only b1f has lightsouces.
      lightSource.Create(tilePosition, owningRoom);
      lightSource.IsActive = true;
    }
    // Until the castle boss is beaten, the stairs in castle room (3,2) on floor index 1 are
    // registered with MechaItan and hidden.
    if (!Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value) {
      if (owningRoom.RoomID.Data.Floor.Zone.Name == "CASTLE" && owningRoom.RoomID.Data.Floor.Index == 1) { //castle 2f
        if (owningRoom.RoomID.Data.Index.X == 3) {
          if (owningRoom.RoomID.Data.Index.Y == 2) {
            MechaItan.Stairs = this;
            //Disable AL on Create. Later in the boss battle cutscene, it will be enabled when needed.
            spriteAnimation.GameObject.SetActiveRecursively(false);
          }
        }
      }
    }
  }

  public void DestroyVisuals(IRoom owningRoom) {
    spriteAnimation.PackedSprite.Delete();
    _collider.CollisionCallback -= PlayerEntered;
    lightSource.Destroy();
  }

  #endregion

  #region IRoomObjectTransitions Members

  public void EnterTransitionBegin() {
  }

  public void EnterTransitionTick(float f) {
  }

  /// <summary>
  /// Use stairs before enabling during the Itan battle.
  /// </summary>
  public void EnterTransitionEnd() {
    // Those boss stairs stay inactive on entry and wait for an outside call to Activate.
    if(MechaItan.Stairs != this)
      Activate();
  }

  /// <summary>
  /// Enables collider. Can be used by other objects needing to enable the stairs.
  /// </summary>
  public void Activate() {
    ignorePlayerCollision = true;
    collisionThisTick = false;
    _collider.Register();
    UpdateManager.Add(this, UpdateLayer.World);
    // Two LateTicks are skipped before the ignore flag can clear.
    tickWait = 2;
    if(MechaItan.Stairs == this) {
      // Marks these stairs as live, so PreExitBegin knows there is a collider to unregister.
      isActivatedByBoss = true;
    }
  }

  public void PreExitBegin() {
    // Boss stairs that were never activated have nothing registered, so unregistering is skipped.
    if(MechaItan.Stairs != this || isActivatedByBoss) {
      _collider.Unregister();
      UpdateManager.Remove(this, UpdateLayer.World);
    }
  }

  public void PreExitTick(float f) {
  }

  public void PreExitEnd() {
  }

  public void ExitTransitionBegin() {
  }

  public void ExitTransitionTick(float f) {
  }

  public void ExitTransitionEnd() {
  }

  #endregion

  #region IUpdatable Members

  public void Initialize() { }
  public void Cleanup() { }

  /// <summary>
  /// Collision detected? Assumed to be the player when detected.
  /// </summary>
  public void Tick() {
    // Reset each tick. PlayerEntered sets it again if contact continues, and LateTick reads the
    // result.
    collisionThisTick = false;
  }

  public void LateTick() {
    if(tickWait != 0) {
      tickWait--;
      return; //Some problem that won't let you transition on load and must take you back down to the room you came from. Because of the ignorePlayerCollision. It needs to take an extra tick.
    }
    // Ignoring ends on the first LateTick without contact, after the wait has run out.
    if (!collisionThisTick && ignorePlayerCollision) {
      ignorePlayerCollision = false;
    }
  }

  #endregion

  /// <summary>
  /// Any collider touching the stairs is treated as the player.
  /// </summary>
  private void PlayerEntered(RectCollider self, RectCollider other) {
    collisionThisTick = true;
    //Not Ignoreing Player Collision? Transition to target room.
    if (!ignorePlayerCollision) {
      Services.AudioManager.PlayOneShot(_stairSounds, transform.position, AudioManager.AudioLayer.World);
      Services.World.ChangeRoom(Me);
      // Unregistered right after ChangeRoom, so only one room change is started per contact.
      _collider.Unregister();
    }
  }
}
