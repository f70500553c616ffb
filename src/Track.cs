/*
 * Draws one piece of mine-cart track. CreateVisuals stores the tile, places the object at Track
 * depth and picks a track animation from Version. Every transition hook is empty, so the track
 * does nothing when rooms change.
 */
using Core;
using static Core.Constants;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

/// <summary>
/// Tracks for the Mine cart puzzle.
/// </summary>
public class Track : PrefabListItem, IRoomObjectTransitions, ITrack {
  private Point tilePosition;
  private SpriteAnimation sprite;

  #region IRoomObject Members

  public override World.ObjectType Type { get { return ObjectType.Track; } }
  public Transform Transform { get { return this.transform; } }
  /// <summary>
  /// 0=Horizontal
  /// 1=Vertical
  /// 2=RightTurn
  /// 3=LeftTurn
  /// 4=DownTurn
  /// 5=UpTurn
  /// 6=Horizontal
  /// </summary>
  public int Version { get; set; }

  /// <summary>
  /// Create all graphics and visual effects for this object.
  /// </summary>
  public void CreateVisuals(Point tilePosition, IRoom owningRoom) {
    this.tilePosition = tilePosition;
    Position2D.Set2DPosition(transform, tilePosition, DepthOrder.Track);
    sprite = Services.AnimationManager.CreateAnimation("Track", transform);
    EType type;
    // Versions 0 and 6 both give Horizontal. Any value outside 0 to 6 logs a warning and also
    // falls back to Horizontal.
    switch (Version) {
      case 0: type = EType.Horizontal; break;
      case 1: type = EType.Vertical; break;
      case 2: type = EType.RightTurn; break;
      case 3: type = EType.LeftTurn; break;
      case 4: type = EType.DownTurn; break;
      case 5: type = EType.UpTurn; break;
      case 6: type = EType.Horizontal; break;
      default:
        type = EType.Horizontal;
        Debug.LogWarning("Invalid Track positioning:" + Version);
        break;
    }
    // The animation is picked by the enum member's name, so EType's numeric values play no part
    // here. For example, Version 2 plays RightTurn even though RightTurn equals 5.
    sprite.Play(type.ToString());
  }

  public void DestroyVisuals(IRoom owningRoom) {
    sprite.Destroy();
  }

  #endregion

  /// <summary>
  /// Looks up the world tile type one step from this track's tile in the given direction. The four
  /// properties below compare that type with TrackStarter.
  /// </summary>
  private TileType DirectionAt(Direction dir) {
    return Services.World.GetTileTypeAt(Position.GetPointFromDirection(dir, this.tilePosition));
  }

  private bool Left { get { return DirectionAt(Direction.West) == TileType.TrackStarter; } }
  private bool Right { get { return DirectionAt(Direction.East) == TileType.TrackStarter; } }
  private bool Up { get { return DirectionAt(Direction.North) == TileType.TrackStarter; } }
  private bool Down { get { return DirectionAt(Direction.South) == TileType.TrackStarter; } }

  #region IRoomObject Members

  public void EnterTransitionBegin() { }

  public void EnterTransitionTick(float f) { }

  public void EnterTransitionEnd() { }

  public void PreExitBegin() { }

  public void PreExitTick(float f) { }

  public void PreExitEnd() { }

  public void ExitTransitionBegin() { }

  public void ExitTransitionTick(float f) { }

  public void ExitTransitionEnd() { }

  #endregion

  private enum EType {
    Horizontal = 0,
    Vertical = 1,
    DownTurn = 2,
    LeftTurn = 3,
    UpTurn = 4,
    RightTurn = 5,
  }
}
