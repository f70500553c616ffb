using System;
using System.Collections;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

/// <summary>
/// Shows a remark on the player while the player stands adjacent and faces this tile; the coroutine
/// polls every frame.
/// </summary>
public class Remarkable : PrefabListItem, IRemarkable
{
	public override ObjectType Type { get { return ObjectType.Remark; } }

	public string MessageID { get; set; }

	public Transform Transform { get { return this.transform; } }

	private ICoroutineID behaviorCoroutine;

	private bool isClose = false;

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		Vector2 position = Position.ToWorldPosition(tilePosition);
		Position2D.Set2DPositionAutoDepth(this.transform, position);

		this.behaviorCoroutine = Services.CoroutineManager.StartCoroutine(this.Behavior());
	}
	public void DestroyVisuals(IRoom owningRoom)
	{
		this.behaviorCoroutine.Stop();
		this.behaviorCoroutine = null;
	}

	private IEnumerator Behavior()
	{
		while(true)
		{
			if(Services.Player != null)
			{
				// isClose keeps Show and Hide calls paired, so each one fires only on a change.
				if(this.isClose == true)
				{
					if(this.CheckIfClose() == false)
					{
						Services.Player.HideRemark(this);
						this.isClose = false;
					}
				}
				else
				{
					if(this.CheckIfClose() == true)
					{
						Services.Player.ShowRemark(this);
						this.isClose = true;
					}
				}
			}
			yield return null;
		}
	}

	private bool CheckIfClose()
	{
		// calculate the distance between the center of the character/the tile;
		Vector2 playerDistance = Services.Player.Character.Center - (Position2D.FromVector3(this.transform.position) + new Vector2(0.5f, 0.5f));
		
		// if sqrdDist is under 1.25, check the facing and if it is equal with the distance
		if(playerDistance.sqrMagnitude < 1.25f && Services.Player.Facing.FlipDirection() == playerDistance.GeneralDirectionFromVector())
		{
			// if the distance vector is not diagonal (the check above handles diagonals), check that it is not a diagonal vector which is actually 45 degrees, but has a one axis value > 0.5
			playerDistance.Normalize();
			// After normalizing, a pure axis gives a difference of 1 and an exact diagonal gives
			// 0; the 0.5 cut keeps only vectors close to an axis.
			if(Mathf.Abs(Mathf.Abs(playerDistance.x) - Mathf.Abs(playerDistance.y)) > 0.5f)
			{
				return true;
			}
		}
		return false;
	}

	public void EnterTransitionBegin() {}
	public void EnterTransitionTick(float f) {}
	public void EnterTransitionEnd() {}
	public void PreExitBegin() {}
	public void PreExitTick(float f) {}
	public void PreExitEnd() {}
	public void ExitTransitionBegin() {}
	public void ExitTransitionTick(float f) {}
	public void ExitTransitionEnd() {}
}
