using System;
using Core;
using static Core.Constants;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

/// <summary>
/// This is where a player ends up when using a teleport statue. Its basically a door that the player starts at.
/// DEPRECATED: By Non-Spawn Teleporters.
/// </summary>
public class TeleportDestination : PrefabListItem, IRoomObjectTransitions, IDoor {
  #region IRoomObject Members

  public override World.ObjectType Type { get { return ObjectType.TeleportDestination; } }
  /// <summary>
  /// When entering this door go to the teleport destination. 
  /// </summary>
  public ITransportationObject Me { get; set; }
  public ITransportationObject LinkedDoor { get; set; }
  public ITriggerGroup TriggerGroup { get; set; }
  public Direction Direction { get; set; }
  /// <summary>
  /// Memory only Solid property. (A teleport is never solid.)
  /// </summary>
  public bool IsSolid { get; set; }

  /// <summary>
  /// Auto set solid.
  /// </summary>
  public bool IsAutoSolid { get; set; }
  public DoorType DoorType { get; set; }
  public string TargetZone { get; set; }
  public Transform Transform { get { return this.transform; } }
  /// <summary>
  /// Players' transition position.
  /// Triggers when player center passes this position through a collider.
  /// </summary>
  public Vector2 PlayerTransitionPosition { get; private set; }
  /// <summary>
  /// Players' new position.
  /// </summary>
  public Vector2 PlayerPosition { get; private set; }

  /// <summary>
  /// Create all graphics and visual effects for this object.
  /// </summary>
  public void CreateVisuals(Point tilePosition, IRoom owningRoom) {
    // Arrival point is the centre of the tile: half a tile across and half a tile up from its
    // corner.
    PlayerTransitionPosition = Position.ToWorldPosition(tilePosition) + new Vector2(Tile.Width / 2, Tile.Height / 2);
    // Transition and arrival positions are the same point, so the player appears directly on the
    // tile.
    PlayerPosition = PlayerTransitionPosition;
    // The facing is forced to South whatever value was assigned, because CreateVisuals runs after
    // setup.
    Direction = Direction.South;
  }

  public void DestroyVisuals(IRoom owningRoom) {
  }

  #endregion

  #region IRoomObjectTransitions Members

  /// <summary>
  /// This object has no sprite or collider, so none of the transition steps need to do anything.
  /// </summary>
  public void EnterTransitionBegin() {
  }

  public void EnterTransitionTick(float f) { }

  public void EnterTransitionEnd() { }

  public void PreExitBegin() { }

  public void PreExitTick(float f) { }

  public void PreExitEnd() { }

  public void ExitTransitionBegin() { }

  public void ExitTransitionTick(float f) { }

  public void ExitTransitionEnd() { }

  #endregion

  #region of IRoomObject
  public int WarpID { get; set; }
  #endregion
}
