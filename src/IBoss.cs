using UnityEngine;

/// <summary>A boss: the world camera frames its intro and its death.</summary>
public interface IBoss
{
	Vector2 CameraPosition { get; }
	bool IntroCutsceneDone { get; }
	bool DeathAnimationIsRunning { get; }
	void OnDeathCameraArrived();
	void OnDeathCameraMovementDone();
}

/// <summary>An enemy that can block melee hits.</summary>
public interface IBlockableEnemy
{
	bool CanBlock { get; }
	void Block();
}
