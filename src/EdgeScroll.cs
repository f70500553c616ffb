/*
 * Turns one side of the room into an exit. CreateVisuals stretches a collider along that side.
 * While the room is active, each Tick asks the collision manager whether the collider may sit
 * where it is. When it may not, and the facing check allows it, Tick computes where the player
 * lands, hands that to LinkedObject and calls ChangeRoom(Me). Ticking and collider registration
 * only last from EnterTransitionEnd to PreExitBegin.
 */
using Core;
using Core.Collision;
using static Core.Constants;
using UpdateLayer = Core.UpdateLayer;
using Core.Utility;
using UnityEngine;
using World.Interfaces;
using World.Settings;

/// <summary>
/// Some LW rooms cause the camera to scroll if walked off an edge.
/// Uses the RectCollider to detect leaving the room.
/// </summary>
public class EdgeScroll : World.Settings.PrefabListItem, IUpdatable, IRoomObjectTransitions, IEdgeScroll {
  [SerializeField]
  private RectCollider _collider;
  [SerializeField]
  private Position2D _position2D;

  private bool isOverworld;
  /// <summary>
  /// Starts true, so after entering the room or during any transition the player must face
  /// Direction before the edge fires. Tick clears it on the first tick the collider is
  /// unobstructed.
  /// </summary>
  private bool waitUntilOutside = true;

  public override World.ObjectType Type { get { return World.ObjectType.EdgeScroll; } }
  public int UpdateOrder { get { return Core.Constants.UpdateOrder.EdgeScroll; } }
  public int StartOrder { get { return StartupOrder.EdgeScroll; } }

  public ITransportationObject Me { get; set; }
  public ITransportationObject LinkedObject { get; set; }
  public Direction Direction { get; set; }

  public int RoomWidth { get; set; }
  public int RoomHeight { get; set; }

  #region IRoomObject Members

  public Transform Transform { get { return this.transform; } }
  #endregion

  #region IUpdatable Members

  public void Initialize() { }

  public void Cleanup() { }

  public void CreateVisuals(Point tilePosition, IRoom owningRoom) {
    _position2D.TilePosition = tilePosition;
    //Assign collider size to be at the edge of the room.
    switch (Direction) {
      case Direction.East:
        _collider.Height = RoomHeight;
        // East and South shift the collider so its far side meets the room's far edge. For
        // example, RoomWidth 16 and collider Width 1 give an x offset of 15. North and West keep
        // the tile position.
        _position2D.Position += new Vector2((RoomWidth - _collider.Width), 0);
        break;
      case Direction.North:
        _collider.Width = RoomWidth;
        _position2D.Position += new Vector2(0, 0);
        break;
      case Direction.West:
        _collider.Height = RoomHeight;
        _position2D.Position += new Vector2(0, 0);
        break;
      case Direction.South:
        _collider.Width = RoomWidth;
        _position2D.Position += new Vector2(0, (RoomHeight - _collider.Height));
        break;
      default: throw new EnumException(Direction);
    }

    // The target room's zone name, upper-cased, decides isOverworld, which ExitTransitionEnd
    // reads.
    string zone = Me.Target.RoomID.Data.Floor.Zone.Name.ToUpper();
    isOverworld = zone == "EASTERN" || zone == "WESTERN" || zone == "SWAMP";
  }

  public void DestroyVisuals(IRoom owningRoom) {
  }

  #endregion

  #region IRoomObjectTransitions Members

  public void EnterTransitionBegin() {
    waitUntilOutside = true;
  }

  public void EnterTransitionTick(float f) {
  }

  public void EnterTransitionEnd() {
    // From here Tick runs and the collider takes part in collisions; PreExitBegin undoes both.
    UpdateManager.Add(this, UpdateLayer.World);
    _collider.Register();
  }

  public void PreExitBegin() {
    _collider.Unregister();
    UpdateManager.Remove(this, UpdateLayer.World);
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
    // On overworld edges, finishing the exit with Health at 2 or less triggers cutscene 17.
    if (isOverworld
      && Services.Player.Health <= 2) {
      Services.CutsceneManager.Trigger(17);
    }
  }

  #endregion

  public void Tick() {
    // Any transition re-arms the facing check and skips the edge test.
    if (Services.World.TransitionActive) {
      waitUntilOutside = true;
      return;
    }
    
    if (!CollisionManager.CanColliderBeHere(_collider, _collider.Position)) {
      Player player = (Player)Services.Player;
      // While re-armed, only a player facing Direction can cross.
      if (waitUntilOutside 
        && player.Facing != Direction) {
        return;
      }
      //Set the player position to opposite the collider
      Vector2 vectorDir = Position.GetVectorFromDirection(Direction);
      Vector2 roomPosition = _position2D.Position + vectorDir;
      Vector2 plyCurrPos = Services.Player.Character.FeetPosition;
      Vector2 plyNewPos;
      switch (Direction) {
        case Direction.East:
          // The landing coordinate along Direction starts from the collider position plus the
          // direction vector. It then steps 0.75 of a tile further for East and South, or 0.25 for
          // West and North. The other coordinate keeps the player's current feet position.
          plyNewPos.x = roomPosition.x + (vectorDir.x * Tile.Width * 1.5f * 0.5f);
          plyNewPos.y = plyCurrPos.y;
          break;
        case Direction.West:
          plyNewPos.x = roomPosition.x + (vectorDir.x * Tile.Width * 0.5f * 0.5f);
          plyNewPos.y = plyCurrPos.y;
          break;
        case Direction.North:
          plyNewPos.x = plyCurrPos.x;
          plyNewPos.y = roomPosition.y + (vectorDir.y * Tile.Height * 0.5f * 0.5f);
          break;
        case Direction.South:
          plyNewPos.x = plyCurrPos.x;
          plyNewPos.y = roomPosition.y + (vectorDir.y * Tile.Height * 1.5f * 0.5f);
          break;
        default: throw new EnumException(Direction);
      }
      // The linked object gets both positions before the room change starts.
      LinkedObject.SetEdgeScrollPosition(plyCurrPos, plyNewPos);
      //Change rooms
      Services.World.ChangeRoom(Me);
    }
    else {
      waitUntilOutside = false;
    }
  }

  public void LateTick() { }
}
