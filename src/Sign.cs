/*
 * Shows a speech bubble with the sign's MessageID while the player stands close to the sign and
 * faces up. CreateVisuals sets up the sprite, the shadow and a bubble instance. The sign registers
 * its collider and joins the update manager when a room entry transition ends, and leaves both
 * when the exit transition begins. While it is registered, Tick opens the bubble when the
 * proximity test turns true and closes it when the test turns false. DestroyVisuals releases the
 * bubble and both sprites.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Core;
using static Core.Constants;

using World.Interfaces;
using World.Settings;

internal class Sign : PrefabListItem,
   IUpdatable,
   IRoomObjectTransitions, World.Interfaces.IRoomObject,
   ISign
{
   #region SERIALIZED FIELDS

   [SerializeField]
   private Core.Collision.RectCollider _bodyCollider;

   [SerializeField]
   private SpeechBubble _speechBubblePrefab;

   #endregion // SERIALIZED FIELDS

   #region PRIVATE FIELDS

   private SpeechBubble speechBubble;
   private SpriteAnimation spriteAnimation;
   private SpriteAnimation shadowSprite;

   private bool isClose;

   #endregion // PRIVATE FIELDS

   #region IPrefabListItem Members

   public override World.ObjectType Type {
      get { return World.ObjectType.Sign; }
   }

   #endregion // IPrefabListItem Members

   #region ISign Members

   public string MessageID { get; set; }

   #endregion // ISign Members

   #region IPositionable Members

   public Transform Transform {
      get { return transform; }
   }

   #endregion // IPositionable Members

   #region IUpdatable Members

   public int UpdateOrder {
      get {
         return Core.Constants.UpdateOrder.Sign;
      }
   }

   #endregion // IUpdatable Members

   #region IStartable Members

   public int StartOrder {
      get {
         return StartupOrder.Sign;
      }
   }

   public void Initialize() {
   }

   public void Cleanup() {
   }

   #endregion // IStartable Members
   #region PRIVATE METHODS

   /// <summary>
   /// The collider center's y is negated to give a 3D position at the sign's depth, then the fixed
   /// offset from the constants is added.
   /// </summary>
   private void ActivateBubble() {
      var v = new Vector3(
         _bodyCollider.Center.x,
         -_bodyCollider.Center.y,
         transform.position.z
      ) + Core.Constants.Sign.SpeechBubbleOffset;

      speechBubble.Activate(MessageID, v, transform, false);
   }

   private void DeactivateBubble() {
      speechBubble.Deactivate(false, false);
   }

   /// <summary>
   /// isClose keeps the last result, so the bubble is activated or deactivated once per change
   /// rather than every frame.
   /// </summary>
   public void Tick() {
      if (isClose) {
         if (!CheckIfClose()) {
            DeactivateBubble();
            isClose = false;
         }
      } else {
         if (CheckIfClose()) {
            ActivateBubble();
            isClose = true;
         }
      }
   }

   public void LateTick() {
   }

   /// <summary>
   /// Returns true only when three things hold. The player's center is within range of a point
   /// offset by (0.5, 0.275) from the sign's position, it lies on that point's positive-y side
   /// within the spread, and the player faces up. The range is compared with the squared distance,
   /// so ActivationRange is in squared units.
   /// </summary>
   bool CheckIfClose() {
      Vector2 v = Services.Player.Character.Center - (Position2D.FromVector3(transform.position) + new Vector2(0.5f, 0.275f));
      if (v.sqrMagnitude < Core.Constants.Sign.ActivationRange) {
         Vector2 u = v.normalized;
         if (u.y > 0 && Mathf.Abs(u.x) < Core.Constants.Sign.ActivationSpread) {
            if (Services.Player.Facing == Direction.Up) {
               return true;
            }
         }
      }

      return false;
   }

   #endregion // PRIVATE METHODS

   #region IRoomObject Members

   public void CreateVisuals(Point tilePosition, IRoom owningRoom) {
      var p = Core.Utility.Position.ToWorldPosition(tilePosition);
      Position2D.Set2DPositionAutoDepth(transform, p);
      spriteAnimation = Services.AnimationManager.CreateAnimation("Sign", transform);
      spriteAnimation.Play("Sign");

      shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
      shadowSprite.Play("Character");
      Position2D.SetDepth(shadowSprite.Transform, DepthOrder.Shadow);
      shadowSprite.Transform.localPosition += new Vector3(0.035f, 0f, 0);
      shadowSprite.Transform.localScale = new Vector3(0.7274859f, 0.3702674f, 1);
      shadowSprite.Alpha = 0.3f;

      speechBubble = (SpeechBubble)Instantiate(_speechBubblePrefab);
      speechBubble.transform.parent = transform;

      isClose = false;
   }

   public void DestroyVisuals(IRoom owningRoom) {
      speechBubble.Deactivate(true, false);
      Destroy(speechBubble);
      speechBubble = null;

      spriteAnimation.Destroy();
      spriteAnimation = null;

      shadowSprite.Destroy();
      shadowSprite = null;
   }

   #endregion // IRoomObject Members

   #region IRoomObjectTransitions Members

   public void EnterTransitionBegin() {
   }

   public void EnterTransitionTick(float f) {
   }

   /// <summary>
   /// The collider and updates start only once the entry transition is done, so the bubble cannot
   /// open during the transition.
   /// </summary>
   public void EnterTransitionEnd() {
      _bodyCollider.Register();
      spriteAnimation.Visible = true;

      UpdateManager.Add(this);
   }

   public void PreExitBegin() {
   }

   public void PreExitTick(float f) {
   }

   public void PreExitEnd() {
   }

   /// <summary>
   /// Leaving the update manager at the start of the exit stops Tick from running during the exit
   /// transition.
   /// </summary>
   public void ExitTransitionBegin() {
      _bodyCollider.Unregister();

      UpdateManager.Remove(this);
   }

   public void ExitTransitionTick(float f) {
   }

   public void ExitTransitionEnd() {
   }

   #endregion // IRoomObjectTransitions Members
}
