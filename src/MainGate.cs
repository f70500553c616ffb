/*
 * One of three gates, chosen by ID 0, 1 or 2, each bound to its own profile open flag and purchase
 * flag. A gate already marked open shows the last Open frame, drops to below-shadow depth, and
 * skips its collider and check. Otherwise it blocks with its collider and, after about one second,
 * opens itself if the matching item has been bought. It then saves the open flag, so later visits
 * go straight to the open frame.
 */
using UnityEngine;
using System.Collections;
using Core;
using World.Settings;
using World.Interfaces;

public class MainGate : PrefabListItem, IRoomObjectTransitions, IMainGate
{
	[SerializeField] private Core.Collision.RectCollider _bodyCollider;
	[SerializeField] private AudioSource _openSound;

	public int ID { get; set; }
	public Transform Transform { get { return transform; } }

	public override World.ObjectType Type { get { return World.ObjectType.MainGate; } }

	private SpriteAnimation sprite;

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		transform.Set2DPositionAutoDepth(tilePosition);
		sprite = Services.AnimationManager.CreateAnimation("MainGate", transform);
		sprite.Play("Idle");

		switch (ID)
		{
			case 0:
				sprite.Transform.localPosition = new Vector3(0.5250854f, -0.35f);
				break;
			case 1:
			case 2:
				sprite.Transform.localPosition = new Vector3(0.35f, -0.35f);
				break;
		}

		switch (ID)
		{
			case 0:
				if (Services.ProfileManager.ActiveProfile.WesternGateOpen.Value)
				{
					// FrameCount - 1 is the last frame index, so a six-frame Open animation shows
					// frame 5.
					sprite.PlaySingleFrame("Open", sprite.GetAnimation("Open").FrameCount - 1);
					transform.SetDepth(Constants.DepthOrder.BelowShadow);
					return;
				}
				break;
			case 1:
				if (Services.ProfileManager.ActiveProfile.SwampGateOpen.Value)
				{
					sprite.PlaySingleFrame("Open", sprite.GetAnimation("Open").FrameCount - 1);
					transform.SetDepth(Constants.DepthOrder.BelowShadow);
					return;
				}
				break;
			case 2:
				if (Services.ProfileManager.ActiveProfile.EasternGateOpen.Value)
				{
					sprite.PlaySingleFrame("Open", sprite.GetAnimation("Open").FrameCount - 1);
					transform.SetDepth(Constants.DepthOrder.BelowShadow);
					return;
				}
				break;
		}
			

		_bodyCollider.Register();
		StartCoroutine(CheckIfShouldOpen());
	}

	private IEnumerator CheckIfShouldOpen()
	{
		// The counter drops by Constants.Elapsed each frame, so with an elapsed value of 0.25 the
		// check waits four frames.
		var counter = 1f;

		while (counter > 0f)
		{
			counter -= Constants.Elapsed;
			yield return null;
		}

		switch (ID)
		{
			case 0:
				if (Services.ProfileManager.ActiveProfile.FireSwordBought.Value == false)
					yield break;
				// The progress is stored before the animation plays, so the gate counts as open
				// even if the room is left mid-animation.
				Services.ProfileManager.ActiveProfile.WesternGateOpen = new Profile.Progress(true);
				break;
			case 1:
				if (Services.ProfileManager.ActiveProfile.IceWandBought.Value == false)
					yield break;
				Services.ProfileManager.ActiveProfile.SwampGateOpen = new Profile.Progress(true);
				break;
			case 2:
				if (Services.ProfileManager.ActiveProfile.PortalWandBought.Value == false)
					yield break;
				Services.ProfileManager.ActiveProfile.EasternGateOpen = new Profile.Progress(true);
				break;
		}

		Services.AudioManager.PlayOneShot(_openSound, transform.position);

		sprite.Play("Open");
		// The collider goes away as the animation starts, so the player can pass while it still
		// plays; depth is lowered only when it ends.
		_bodyCollider.Unregister();

		while (sprite.IsDone == false)
			yield return null;

		transform.SetDepth(Constants.DepthOrder.BelowShadow);
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		sprite.Destroy();
		_bodyCollider.Unregister();
	}

	public void EnterTransitionBegin()
	{

	}

	public void EnterTransitionTick(float f)
	{

	}

	public void EnterTransitionEnd()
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

	public void ExitTransitionBegin()
	{

	}

	public void ExitTransitionTick(float f)
	{

	}

	public void ExitTransitionEnd()
	{

	}
}
