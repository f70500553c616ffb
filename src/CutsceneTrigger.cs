/*
 * Fires a cutscene when the player touches this object's collider. CreateVisuals must run first,
 * because it places the object, hooks the collision callback and parses the numeric index that
 * both the watched check and the trigger call use. The collider is live from the end of the enter
 * transition, and only while the profile has not marked the matching cutscene watched. For index
 * 23, the cutscene number and variant are picked from which tools the profile has lost.
 */
using UnityEngine;
using Core;
using World.Settings;
using World.Interfaces;

public class CutsceneTrigger : PrefabListItem, IRoomObjectTransitions, ICutTrigger
{
	[SerializeField] private Core.Collision.RectCollider _bodyCollider;

	public override World.ObjectType Type { get { return World.ObjectType.CutsceneTrigger; } }
	public Transform Transform { get { return transform; } }
	public Vector2 WorldPosition { get; private set; }
	public string CutsceneID { get; set; }
	
	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		WorldPosition = tilePosition.ToWorldPosition();
		transform.Set2DPositionAutoDepth(WorldPosition);
		_bodyCollider.CollisionCallback += _bodyCollider_CollisionCallback;

		// Takes every character after the first three and parses them as the index, so an ID of
		// "abc12" gives 12. An ID shorter than three characters makes Substring throw, and
		// non-digit text makes int.Parse throw.
		string id = CutsceneID.Substring(3, CutsceneID.Length - 3);
		index = int.Parse(id);
	}

	int index;
	private void _bodyCollider_CollisionCallback(Core.Collision.RectCollider self, Core.Collision.RectCollider other)
	{
		if ((other.CollisionTags & CollisionLayer.Player) == CollisionLayer.Player)
		{
			if (index == 23)
			{
				// Pairs of lost tools are checked before single ones, in a fixed order. Losing all
				// three picks cutscene 23 variant "a", and losing none triggers nothing and skips
				// FoundTools.
				if (Profile.ActiveProfile.LostFireSword && Profile.ActiveProfile.LostPortalWand)
				{
					Services.CutsceneManager.Trigger(23, Services.Player.Position, "a");
					Services.Player.FoundTools();
				}
				else if (Profile.ActiveProfile.LostFireSword && Profile.ActiveProfile.LostIceWand)
				{
					Services.CutsceneManager.Trigger(23, Services.Player.Position, "b");
					Services.Player.FoundTools();
				}
				else if (Profile.ActiveProfile.LostPortalWand && Profile.ActiveProfile.LostIceWand)
				{
					Services.CutsceneManager.Trigger(23, Services.Player.Position, "c");
					Services.Player.FoundTools();
				}
				else if (Profile.ActiveProfile.LostFireSword)
				{
					Services.CutsceneManager.Trigger(22, Services.Player.Position, "a");
					Services.Player.FoundTools();
				}
				else if (Profile.ActiveProfile.LostPortalWand)
				{
					Services.CutsceneManager.Trigger(22, Services.Player.Position, "b");
					Services.Player.FoundTools();
				}
				else if (Profile.ActiveProfile.LostIceWand)
				{
					Services.CutsceneManager.Trigger(22, Services.Player.Position, "c");
					Services.Player.FoundTools();
				}
			}
			else
			{
				Services.CutsceneManager.Trigger(index, Services.Player.Position, string.Empty);
			}
		}
	}

	public void DestroyVisuals(IRoom owningRoom)
	{

	}

	public void EnterTransitionBegin()
	{

	}

	public void EnterTransitionTick(float f)
	{

	}

	public void EnterTransitionEnd()
	{
		// Looks up the watched flag under index minus one, so index 5 checks entry 4. Once that
		// flag is set, the collider stays unregistered and this trigger cannot fire.
		if (Services.ProfileManager.ActiveProfile.IsCutsceneWatched(index - 1) == false)
			_bodyCollider.Register();
	}

	public void PreExitBegin()
	{
		_bodyCollider.Unregister();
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
