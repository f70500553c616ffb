/*
 * Marks where the player starts: SpawnPlayer instantiates the player prefab, sets its Position2D
 * to the tile's world position and publishes it as Services.Player. The room lifecycle methods
 * have nothing to do here and stay empty.
 */
using System;
using Core;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

public class PlayerSpawn : PrefabListItem, IPlayerSpawn
{
	public override ObjectType Type { get { return ObjectType.Player_Spawn; } }

	[SerializeField]
	private Player _playerPrefab;

	/// <summary>
	/// The player is placed at the tile's world position with no half-tile offset, unlike the
	/// centred old man.
	/// </summary>
	public void SpawnPlayer(Point tilePosition, IRoom startingRoom)
	{
		Vector2 position = Position.ToWorldPosition(tilePosition);
		Player player = (Player) UnityEngine.Object.Instantiate(this._playerPrefab);

		Position2D position2d = player.GetComponent<Position2D>();
		position2d.Position = position;

		Services.Player = player;
	}

	public Transform Transform { get { return this.transform; } }
	public void CreateVisuals(Point tilePosition, IRoom owningRoom) {}
	public void DestroyVisuals(IRoom owningRoom) {}
	public void EnterTransitionBegin() {}
	public void EnterTransitionTick(float f) {}
	public void EnterTransitionEnd() {}
	public void ExitTransitionBegin() {}
	public void ExitTransitionTick(float f) {}
	public void ExitTransitionEnd() {}
	public void PreExitBegin() {}
	public void PreExitTick(float f) {}
	public void PreExitEnd() {}
}
