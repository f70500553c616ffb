/*
 * Places a statue sprite at its tile. Its body collider is registered only while the room is
 * active, from EnterTransitionEnd until ExitTransitionBegin.
 */
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Interfaces;
using World.Settings;

public class Statue : PrefabListItem, IRoomObjectTransitions, IStatue {
  [SerializeField]
  private RectCollider _bodyCollider;

  private SpriteAnimation sprite;

  #region IRoomObject Members

  public override World.ObjectType Type { get { return World.ObjectType.Statue; } }
  public Transform Transform { get { return this.transform; } }
  public Vector2 WorldPosition { get; private set; }

  public int Image { get; set; }

  /// <summary>
  /// Create all graphics and visual effects for this object.
  /// </summary>
  public void CreateVisuals(Point tilePosition, IRoom owningRoom) {
    WorldPosition = Position.ToWorldPosition(tilePosition);
    Position2D.Set2DPositionAutoDepth(transform, WorldPosition);

    sprite = Services.AnimationManager.CreateAnimation("Statue", transform);
    // Image 1 shows the left-facing animation; any other value shows the right one.
    sprite.Play(Image == 1 ? "Left" : "Right");
  }

  public void DestroyVisuals(IRoom owningRoom) {
    // Only CreateVisuals sets sprite, so this check covers destroying a statue whose visuals were
    // never made.
    if (sprite != null) {
      sprite.Destroy();
    }
  }

  #endregion

  public void EnterTransitionBegin() {
    if (sprite != null) {
      sprite.Visible = true;
    }
  }

  public void EnterTransitionTick(float f) { }

  public void EnterTransitionEnd() {
    _bodyCollider.Register();
  }

  public void PreExitBegin() { }

  public void PreExitTick(float f) { }

  public void PreExitEnd() { }

  public void ExitTransitionBegin() {
    _bodyCollider.Unregister();
  }

  public void ExitTransitionTick(float f) { }

  public void ExitTransitionEnd() { }
}
