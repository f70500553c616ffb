/*
 * Configures the LightSource component on the same object from color, intensity and radius values.
 * The write-only properties store these until CreateVisuals copies them over, so later assignments
 * do not reach the light.
 */
using UnityEngine;
using System;
using Core;
using Utility = Core.Utility;
using World.Settings;
using World.Interfaces;

public class LightBlock : PrefabListItem, IRoomObjectTransitions, ILightBlock
{
	private LightSource lightSource;

	private Color color;

	private int intensity;

	private int radius;

	public override World.ObjectType Type { get { return World.ObjectType.LightSource; } }
	public Transform Transform { get { return transform; } }
	public Vector2 WorldPosition { get; private set; }

	public Color Color { set { color = value; } }
	public int Intensity { set { intensity = value; } }
	public int Radius { set { radius = value; } }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		var worldPos = tilePosition.ToWorldPosition();
		// Depth is taken from the tile's centre, half a tile in from its world position.
		float depth = Position2D.GetDepth(worldPos + new Vector2(0.5f, 0.5f));
		transform.Set2DPosition(worldPos, depth);

		lightSource = GetComponent<LightSource>();
		lightSource.Create(tilePosition, owningRoom);
		lightSource.Color = color;
		// Intensity is held as a percentage, so 75 becomes 0.75.
		lightSource.Intensity = intensity / 100f;
		lightSource.Radius = radius;
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		lightSource.Destroy();
		// Clearing the reference leaves no handle to the destroyed light until CreateVisuals runs
		// again.
		lightSource = null;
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
