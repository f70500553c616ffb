/*
 * Shows a sprite animation on one tile of a room. CreateVisuals positions the object and starts
 * the animation named by Animation. When that name contains "Block", it also builds a 1x1 collider
 * tagged ANIMATEDTILE. The collider is registered when the enter transition begins and
 * unregistered when pre-exit begins. DestroyVisuals removes both the sprite and the collider.
 */
using UnityEngine;
using World.Interfaces;
using Core.Collision;

namespace World.Settings
{
	public class AnimatedTile : PrefabListItem, IRoomObjectTransitions, IAnimatedTile
	{
		public override ObjectType Type
		{
			get
			{
				return ObjectType.SHORTCUT;
			}
		}

		public Transform Transform { get { return this.transform; } }

		// The position of the visuals for this animated tile object.
		public Vector2 WorldPosition { get; private set; }

		private RectCollider bodyCollider;

		public string Animation { get; set; }

		// The sprite animation for this object.
		private SpriteAnimation sprite;

		#region IRoomObjectTransitions Implementation
		public void CreateVisuals(Core.Point tilePosition, IRoom owningRoom)
		{
			this.WorldPosition = tilePosition.ToWorldPosition();
			this.transform.Set2DPositionAutoDepth(this.WorldPosition);
			// This runs after Set2DPositionAutoDepth, so the depth it sets replaces the automatic
			// one.
			this.transform.SetDepth(-1);

			// Animation must be set before this call; Contains below throws if it is null.
			sprite = Services.AnimationManager.CreateAnimation(Animation, transform);
			sprite.PackedSprite.PlayAnim(0);
			sprite.Transform.localPosition = new Vector3(0.5f, -0.5f, 0);	//	tile origin is at center

			// The check is an ordinal, case-sensitive substring test: "StoneBlock" gets a
			// collider, "stoneblock" does not.
			if (Animation.Contains("Block"))
			{
				var itemGameObject = new GameObject("Body Collider");
				itemGameObject.transform.parent = transform;
				bodyCollider = itemGameObject.AddComponent<RectCollider>();

				bodyCollider.gameObject.transform.localPosition = Vector3.zero;
				bodyCollider.Width = 1;
				bodyCollider.Height = 1;
				bodyCollider.CollisionTags = CollisionTags.ANIMATEDTILE;
			}
		}

		public void DestroyVisuals(IRoom owningRoom)
		{
			if (sprite != null)
			{
				sprite.Destroy();
				sprite = null;
			}

			if (bodyCollider != null)
			{
				// Destroying the child GameObject removes the collider with it; unregistering is
				// left to PreExitBegin.
				UnityEngine.Object.Destroy(bodyCollider.gameObject);
				bodyCollider = null;
			}
		}

		public void EnterTransitionBegin()
		{
			if (bodyCollider != null)
			{
				bodyCollider.Register();
			}
		}

		public void EnterTransitionTick(float f) { }

		public void EnterTransitionEnd() { }

		public void PreExitBegin()
		{
			if (bodyCollider != null)
			{
				bodyCollider.Unregister();
			}
		}

		public void PreExitTick(float f) { }

		public void PreExitEnd() { }

		public void ExitTransitionBegin() { }

		public void ExitTransitionTick(float f) { }

		public void ExitTransitionEnd() { }
		#endregion
	}
}
