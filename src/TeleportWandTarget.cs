/*
 * Places a teleport target under the player's feet a fixed delay after the wand is used.
 * BeginUsing records the use time through the base Tool, then starts a separate placement
 * coroutine. The use coroutine the base Tool waits on only lasts as long as the current animation.
 * The placement coroutine picks the tile under the feet and checks its tile type. It then stops,
 * plays a sand effect instead, or creates a target snapped to that tile and hands it to the
 * player.
 */
using System.Collections;
using Core;
using Coroutines;
using UnityEngine;
using World;
using Core.Utility;

public class TeleportWandTarget : Tool
{
	[SerializeField]
	private TeleportTarget _targetPrefab;

	[SerializeField]
	private AudioSource[] _teleportHitFloor;

	[SerializeField]
	private AudioSource[] _teleportHitSand;

	protected override PlayerAnimation UseAnimation
	{
		get
		{
			return PlayerAnimation.TeleportTargetUse;
		}
	}

	protected override float CooldownTime
	{
		get
		{
			return Core.Constants.TeleportWandTarget.Cooldown;
		}
	}

	protected override float CancelTime
	{
		get
		{
			return Core.Constants.TeleportWandTarget.CancelTime;
		}
	}

	protected override string UseSoundName
	{
		get
		{
			return "Teleport Target Use";
		}
	}

	private Player Player { get { return Services.Player; } }

	protected override void BeginUsing(Direction toolDirection)
	{
		base.BeginUsing(toolDirection);
		// The handle is not stored, so Tool.Abort stops the base use and cooldown coroutines but
		// not this placement.
		Services.CoroutineManager.StartCoroutine(Using());
	}

	protected override IEnumerator GetUsingCoroutine(Direction toolDirection)
	{
		// Tool.Using sets Animator.State to UseAnimation before calling this, so the wait equals
		// that animation's length.
		IAnimationSettings state = Animator.GetCurrentAnimationSettings();
		return Core.Utility.Coroutines.WaitForTime(state.Length);
	}

	private IEnumerator Using()
	{
		yield return Core.Utility.Coroutines.WaitForTime(Core.Constants.TeleportWandTarget.PlacementDelay);

		Vector2 targetPosition = Player.Character.FeetPosition + new Vector2(0f, -0.010416667f);
		// Converting to a tile and back snaps the target onto the tile's world origin instead of
		// the exact feet position.
		Point targetTile = targetPosition.ToTilePosition();
		Vector2 position = targetTile.ToWorldPosition();

		Vector2 soundPos = Services.Player.Character.FeetPosition + Core.Constants.TeleportWandTarget.SandBlastOffset;
		soundPos.y = 0f - soundPos.y;

		// Tile types without a case here place the target normally. FIRE is blocked only when an
		// active fire basin is at the position.
		switch (Services.World.GetTileTypeAt(targetTile))
		{
			case TileType.VOLCANOESCAPE_ENTRANCE:
			case TileType.VOLCANOESCAPE_EXIT:
				{
					// can't teleport in or out of these areas
					yield break;
				}
			case TileType.LUTANIABOSSROOM:
				{
					if (!MechaItan.IsSpawned)
					{
						// waits until we start the fight to allow warping in boss room, so we don't teleport players in a position where they can't move yet
						yield break;
					}
					break;
				}
			case TileType.DUNEABOSSROOMENTRANCE:
				{
					Services.AudioManager.PlayOneShot(_teleportHitSand, soundPos);

					// CREATE SANDY POOF!
					Transform sandEffectTransform = Services.ParticleSystemManager.CreateParticleSystem("SandBlast");
					sandEffectTransform.Set2DPositionAutoDepth(Services.Player.Character.FeetPosition + Core.Constants.TeleportWandTarget.SandBlastOffset);
					yield break;
				}
			case TileType.FIRE:
				{
					// The cast throws if the active room is not a Room.
					if (((Room)Services.World.ActiveRoom).CheckActiveFireBasin(position))
					{
						yield break;
					}
					break;
				}
		}

		// Play hit floor sound
		Services.AudioManager.PlayOneShot(_teleportHitFloor, soundPos);

		// Instantiate target
		TeleportTarget target = (TeleportTarget)UnityEngine.Object.Instantiate(_targetPrefab);
		target.Position = position;

		// teleport target
		Player.SetActiveTeleportTarget(target);
		yield break;
	}
}
