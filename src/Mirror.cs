/*
 * A mirror placed at a tile that picks its "Slash" or "Backslash" animation from IsSlash. It
 * exposes two colliders, one for bodies and one for projectiles. Both are live from the end of the
 * enter transition until the exit transition begins.
 */
using UnityEngine;
using Core;
using World.Settings;
using World.Interfaces;

class Mirror : PrefabListItem, IRoomObjectTransitions, IMirror
{
	[SerializeField] private Core.Collision.RectCollider _bodyCollider;
	[SerializeField] private Core.Collision.RectCollider _projectileCollider;

	public bool IsSlash { get; set; }

	private SpriteAnimation spriteAnimation;

	public Core.Collision.RectCollider Collider { get { return _bodyCollider; } }
	public Core.Collision.RectCollider ProjectileCollider { get { return _projectileCollider; } }

    public override World.ObjectType Type { get { return World.ObjectType.Mirror; } }
    public Transform Transform { get { return transform; } }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		var worldPos = tilePosition.ToWorldPosition();
		// Depth is taken from the point half a tile in from the world position, which is the tile
		// centre.
		float depth = Position2D.GetDepth(worldPos + new Vector2(0.5f, 0.5f));
		transform.Set2DPosition(worldPos, depth);

		spriteAnimation = Services.AnimationManager.CreateAnimation("Mirror", transform);
		spriteAnimation.Play(IsSlash ? "Slash" : "Backslash");
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		spriteAnimation.Destroy();
	}

	public void EnterTransitionBegin()
	{

	}

	public void EnterTransitionTick(float f)
	{

	}

	public void EnterTransitionEnd()
	{
		// Both colliders are registered together and dropped together in ExitTransitionBegin, so
		// neither can act without the other.
		Collider.Register();
		ProjectileCollider.Register();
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

	public void ExitTransitionBegin()
	{
		Collider.Unregister();
		ProjectileCollider.Unregister();
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{

	}
}
