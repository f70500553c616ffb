/*
 * Places a tree whose offsets, scale and collider size come from the tree settings for its
 * Version. It plays the matching animation, starting at a frame derived from its tile X.
 */
using UnityEngine;
using System;
using Core;
using World.Settings;
using World.Interfaces;

public class IttleTree : PrefabListItem, IRoomObjectTransitions, ITree
{
	[SerializeField] private Core.Collision.RectCollider _bodyCollider;

	public override World.ObjectType Type { get { return World.ObjectType.IttleTree; } }
	public Transform Transform { get { return transform; } }
	public int Version { get; set; }

	private SpriteAnimation sprite;

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		var info = Constants.Trees.GetTree(Version);
		transform.Set2DPositionAutoDepth(new Vector2(tilePosition.X, tilePosition.Y) + info.MainOffset);

		sprite = Services.AnimationManager.CreateAnimation("Trees", transform);
		sprite.Play("Tree01"); // In case the other animation has less frames.
		// Version is zero-padded to two digits, so 3 plays "Tree03".
		sprite.Play("Tree" + Version.ToString("D2"));
		
		float animationLength = sprite.PackedSprite.GetCurAnim().GetLength();
		// Maps X into a fraction of the animation length. With X 60 and length 1, (1.5 % 1) / 1 is
		// 0.5, and with 8 frames the start frame is 4.
		float offset = (tilePosition.X / 40f) % animationLength / animationLength;
		int frameCount = sprite.PackedSprite.GetCurAnim().GetFrameCount();
		sprite.PackedSprite.GetCurAnim().SetCurrentFrame((int)(offset * frameCount));

		sprite.Transform.localScale = info.Scaling;
		sprite.Transform.localPosition = info.GraphicalOffset;
		_bodyCollider.transform.localPosition = info.ColliderOffset;
		_bodyCollider.Width = info.ColliderSize.x;
		_bodyCollider.Height = info.ColliderSize.y;
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		sprite.Destroy();
	}

	public void EnterTransitionBegin()
	{

	}

	public void EnterTransitionTick(float f)
	{

	}

	public void EnterTransitionEnd()
	{
		// Versions 7, 14 and 15 never register their collider, so nothing collides with them.
		if (Version != 7 && Version != 14 && Version != 15)
		{
			_bodyCollider.Register();
		}
	}

	public void ExitTransitionBegin()
	{
		_bodyCollider.Unregister();
	}

	public void ExitTransitionTick(float f)
	{

	}

	public void ExitTransitionEnd()
	{

	}

	public void PreExitBegin()
	{

	}

	public void PreExitTick(float f)
	{

	}

	public void PreExitEnd()
	{

	}
}
