using System;
using Core;
using UnityEngine;

/// <summary>
/// The player animation states.
/// </summary>
public enum JennyAnimation
{
	Walk,
	Attack,
	Frozen,
	Die,
	Fly,
	Special
}

/// <summary>
/// The animator used by the player.
/// </summary>
public class JennyAnimator
{
	/// <summary>
	/// The index offset in the animation names for the non-directional animations.
	/// </summary>
	private const int NoDirectionAnimationOffset = (int)JennyAnimation.Die;

	/// <summary>
	/// The names of all animations.
	/// </summary>
	private string[] animationNames;
	
	/// <summary>
	/// The animation used by this player.
	/// </summary>
	private SpriteAnimation animation;
	
	/// <summary>
	/// The last direction the player looked in.
	/// </summary>
	private Direction lookDirection;
	
	/// <summary>
	/// The current animation state.
	/// </summary>
	private JennyAnimation currentAnimation;
	
	/// <summary>
	/// Called after an animation has ended.
	/// </summary>
	public event Action<IAnimatedObject> ReachedEnd
	{
		add
		{
			this.animation.ReachedEnd += value;
		}
		remove
		{
			this.animation.ReachedEnd -= value;
		}
	}

	/// <summary>
	/// Creates the player animator.
	/// </summary>
	public void Create(string animationGroup, Transform parentTransform)
	{
		this.animation = Services.AnimationManager.CreateAnimation(animationGroup, parentTransform);
		
		// Layout: the directional states take four names each, in the order of the Direction
		// values, and the non-directional names follow from index 12.
		this.animationNames = new string[15];
		this.animationNames[00] = "WalkRight";
		this.animationNames[01] = "WalkUp";
		this.animationNames[02] = "WalkLeft";
		this.animationNames[03] = "WalkDown";
		this.animationNames[04] = "AttackRight";
		this.animationNames[05] = "AttackUp";
		this.animationNames[06] = "AttackLeft";
		this.animationNames[07] = "AttackDown";
		this.animationNames[08] = "FrozenRight";
		this.animationNames[09] = "FrozenUp";
		this.animationNames[10] = "FrozenLeft";
		this.animationNames[11] = "FrozenDown";
		this.animationNames[12] = "Die";
		this.animationNames[13] = "Fly";
		this.animationNames[14] = "Special";
		
		this.lookDirection = Direction.Down;
		this.currentAnimation = JennyAnimation.Walk;
	}
	
	/// <summary>
	/// Destroys the animation.
	/// </summary>
	public void Destroy()
	{
		this.animation.Destroy();
	}
	
	/// <summary>
	/// Gets the game object used by the animator.
	/// </summary>
	public GameObject GameObject
	{
		get { return this.animation.GameObject; }
	}
	
	/// <summary>
	/// Gets the state of the animation.
	/// </summary>
	public JennyAnimation State
	{
		get { return this.currentAnimation; }
		set
		{
			if (this.currentAnimation != value)
			{
				this.currentAnimation = value;
				this.ApplyChanges();
			}
		}
	}

	/// <summary>
	/// Gets the current frame of the animation.
	/// </summary>
	public int CurrentFrame
	{
		get
		{
			// Reads the frame from the animation picked by the current state and look direction,
			// which may not be the one playing if it was started by other means.
			return this.animation.GetAnimation(this.GetAnimationID(this.lookDirection)).CurrentFrame;
		}
	}

	/// <summary>
	/// Gets or sets the looking direction.
	/// </summary>
	public Direction LookDirection
	{
		get { return this.lookDirection; }
		set
		{
			if (this.lookDirection != value)
			{
				this.lookDirection = value;
				this.ApplyChanges();
			}
		}
	}
	
	/// <summary>
	/// Gets or sets the color of the animation.
	/// </summary>
	public Color Color
	{
		get { return this.animation.Color; }
		set { this.animation.Color = value; }
	}
	
	/// <summary>
	/// Gets a value indicating whether this animation is finished.
	/// </summary>
	public bool IsDone
	{
		get { return this.animation.IsDone; }
	}
	
	/// <summary>
	/// Gets a value indicating whether this animation is visible.
	/// </summary>
	public bool IsVisible
	{
		get { return this.animation.Visible; }
		set { this.animation.Visible = value; }
	}
	
	/// <summary>
	/// Plays the animation again.
	/// </summary>
	public void Play()
	{
		this.ApplyChanges();
	}
	
	/// <summary>
	/// Pauses the animation.
	/// </summary>
	public void Pause()
	{
		this.animation.Paused = true;
	}

	/// <summary>
	/// Gets the animation settings for the current frame.
	/// </summary>
	public IAnimationSettings GetCurrentAnimationSettings()
	{
		return this.animation.GetAnimation(this.GetAnimationID(this.lookDirection));
	}
	
	/// <summary>
	/// Applies changes to the animation.
	/// </summary>
	private void ApplyChanges()
	{
		string animationID = this.GetAnimationID(this.lookDirection);
		this.animation.Play(animationID);

		Vector2 offset = this.GetAnimationOffset(this.State);
		// The y offset is negated before it is applied, so offsets are given with y pointing down.
		offset.y *= -1;
		this.animation.Offset = offset;
	}
	
	/// <summary>
	/// Gets the offset for the animation.
	/// </summary>
	/// <param name='state'>
	/// State.
	/// </param>
	private Vector2 GetAnimationOffset(JennyAnimation state)
	{
        return Vector2.zero;
	}

	/// <summary>
	/// Gets the index of the animation.
	/// </summary>
	/// <param name="direction">The direction of the animation.</param>
	private string GetAnimationID(Direction direction)
	{
		// Walk (0) with Up (1) gives 0 * 4 + 1 = 1, "WalkUp". A state at or above the offset maps
		// to 12 + state - 3, so Die (3), Fly (4) and Special (5) give indices 12 to 14, the last
		// three of the 15-entry table.
		if ((int)this.State >= JennyAnimator.NoDirectionAnimationOffset)
		{
			return this.animationNames[12 + (int)this.State - JennyAnimator.NoDirectionAnimationOffset];
		}
		return this.animationNames[((int)this.State * 4) + (int)direction];
	}
}
