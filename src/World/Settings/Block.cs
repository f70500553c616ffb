using UnityEngine;
using World.Interfaces;
using Core.Collision;

namespace World.Settings
{
	/// <summary>
	/// A solid room block with a serialized collider. The collider is registered only when the
	/// enter transition ends and unregistered as soon as pre-exit begins. In the listed zones no
	/// sprite is created, so the block stays collidable but invisible. IsBombable is false here, so
	/// BlowUp does nothing unless a subclass overrides it.
	/// </summary>
	public class Block : PrefabListItem, IRoomObjectTransitions, IRoomObject
	{
		[SerializeField]
		private RectCollider _bodyCollider;

		// Whether the block is bombable. For now, this doesn't do anything; all blocks
		// are 'dummy' blocks that cannot be destroyed.
		public virtual bool IsBombable { get { return false; } }

		public override ObjectType Type
		{
			get
			{
				return ObjectType.BLOCK;
			}
		}

		public Transform Transform { get { return this.transform; } }

		// The position of the visuals for this block.
		public Vector2 WorldPosition { get; private set; }

		// The sprite animation for this block.
		private SpriteAnimation sprite;

		#region IRoomObjectTransitions Implementation
		public void CreateVisuals(Core.Point tilePosition, IRoom owningRoom)
		{
			this.WorldPosition = tilePosition.ToWorldPosition();
			this.transform.Set2DPositionAutoDepth(this.WorldPosition);

			// For these zones sprite stays null, so the sprite checks in the other methods skip it
			// while the collider still works.
			switch (owningRoom.RoomID.Data.Floor.Zone.Name)
			{
				case "MAINPATH":
				case "EASTERN":
				case "WESTERN":
				case "SWAMP":
				case "DEMOB":
					{
						return;
					}
			}

			this.sprite = Services.AnimationManager.CreateAnimation("Blocks", this.transform);
			this.sprite.Play(this.IsBombable ? "Bombable" : "Block");
		}

		public void DestroyVisuals(IRoom owningRoom)
		{
			if (this.sprite != null)
			{
				this.sprite.Destroy();
			}
		}

		public void EnterTransitionBegin()
		{
			if (this.sprite != null)
			{
				this.sprite.Visible = true;
			}
		}

		public void EnterTransitionTick(float f) { }

		/// <summary>
		/// Unlike AnimatedTile, the collider becomes active only once entering has finished.
		/// </summary>
		public void EnterTransitionEnd() { _bodyCollider.Register(); }

		public void PreExitBegin() { _bodyCollider.Unregister(); }

		public void PreExitTick(float f) { }

		public void PreExitEnd() { }

		public void ExitTransitionBegin() { }

		public void ExitTransitionTick(float f) { }

		public void ExitTransitionEnd() { }
		#endregion

		/// <summary>
		/// Blows up this block.
		/// </summary>
		public virtual void BlowUp()
		{
			if (!this.IsBombable)
			{
				return;
			}

			if (this.sprite != null)
			{
				this.sprite.Visible = false;
			}

			// Unregistering lets the player pass through once the block is hidden.
			_bodyCollider.Unregister();

			var particleSystem = new ParticleSystem("StoneBrake");
			// The particles sit half a tile right and down from the block's transform and one unit
			// forward in z.
			particleSystem.Transform.position = this.transform.position + new Vector3(0.5f, -0.5f, -1f);

			// Unity destroys the particle GameObject after a 5-second delay, which bounds how long
			// the effect lives.
			Destroy(particleSystem.Transform.gameObject, 5);
		}
	}
}
