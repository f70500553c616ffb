/*
 * Drives the player sprite across two SpriteAnimation atlases. It maps the current state and look
 * direction to a named entry tied to one atlas, plays that entry and shows only its atlas.
 * Initialize must run first, because it builds the animations and the name table that every other
 * member reads. Two coroutines start there: one spawns run dust in step with the walk frames, and
 * one plays a pair of entries for a single frame before settling on Standing. Tick restarts a
 * finished animation whose loopCycles is -1.
 */
using Core;
using Utility = Core.Utility;
using ConstantTypes = Core.ConstantTypes;
using UnityEngine;

/// <summary>
/// The player animation states.
/// </summary>
public enum PlayerAnimation
{
	/// <summary>
	/// The order is load-bearing. The first seven states each own four table slots at state * 4,
	/// and states from TeleportTargetUse (7) onward map to one slot each from 28.
	/// </summary>
	Standing,
	Walk,
	Push,
	StickUse,
	IceWandUse,
	TeleportTrapperUse,
	FireSwordUse,
	TeleportTargetUse,
	Death,
	GainItem,
	Warp,
	Unwarp
}

/// <summary>
/// The animator used by the player.
/// </summary>
public class PlayerAnimator
{
	/// <summary>
	/// The index offset in the animation names for the non-directional animations.
	/// </summary>
	private const int NoDirectionAnimationOffset = 7;

	/// <summary>
	/// The names of all animations.
	/// </summary>
	private AnimationEntry[] animationNames;
	
	/// <summary>
	/// The last direction the player moved in.
	/// </summary>
	private Vector2 lastMoveDirection;
	
	/// <summary>
	/// The last direction the player looked in.
	/// </summary>
	private Direction lookDirection;
	
	/// <summary>
	/// The current animation state.
	/// </summary>
	private PlayerAnimation currentAnimation;

	/// <summary>
	/// Supplies the per-direction offsets used by the item-use states in GetAnimationOffset.
	/// </summary>
	private ConstantTypes.PlayerAnimator animatorData;

	/// <summary>
	/// Set by RemoveEffects and read by the dust coroutine, so clearing happens on the coroutine's
	/// next pass rather than at the call.
	/// </summary>
	private bool removeEffects;

	/// <summary>
	/// One animation per atlas; AnimationEntry.Atlas indexes this array.
	/// </summary>
	private SpriteAnimation[] animations;

	/// <summary>
	/// Called after an animation has ended.
	/// </summary>
	public event System.Action<IAnimatedObject> ReachedEnd
	{
		// The handler is attached to every atlas, so it fires whichever atlas is playing.
		add
		{
			foreach (var v in animations)
				v.ReachedEnd += value;
		}
		remove
		{
			foreach (var v in animations)
				v.ReachedEnd -= value;
		}
	}

	int __currentAtlas = 0;
	int CurrentAtlas
	{
		get
		{
			return __currentAtlas;
		}
		// Hides the old atlas before showing the new one. Setting the index it already holds hides
		// and then re-shows it, so that atlas ends up visible.
		set
		{
			animations[__currentAtlas].Visible = false;
			animations[__currentAtlas = value].Visible = true;
		}
	}

	/// <summary>
	/// Gets the game object used by the animator.
	/// </summary>
	public GameObject GameObject
	{
		get; private set;
	}

	public SpriteAnimation CurrentAnimation
	{
		get
		{
			return animations[CurrentAtlas];
		}
	}

	private Player Player
	{
		get
		{
			return Services.Player;
		}
	}

	/// <summary>
	/// Gets the state of the player animation.
	/// </summary>
	public PlayerAnimation State
	{
		get { return this.currentAnimation; }
		set
		{
			// Only a change of state replays. Assigning the same state does not restart anything;
			// Play does.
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
			AnimationEntry entry = this.GetAnimationEntry(this.lookDirection);
			return animations[entry.Atlas].GetAnimation(entry.Name).CurrentFrame;
		}
	}

	/// <summary>
	/// Gets or sets the moving direction.
	/// </summary>
	public Vector2 MoveDirection
	{
		get
		{
			return this.lastMoveDirection;
		}
		// The value is not stored here directly. GetDirection, through Image, updates
		// lastMoveDirection as a side effect, even when the resulting direction is unchanged.
		set
		{
			Direction direction = this.GetDirection(value);
			if (this.lookDirection != direction)
			{
				this.lookDirection = direction;
				this.ApplyChanges();
			}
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
				// Keeps the move vector in line with a directly set look direction, so that a
				// later diagonal input in GetDirection compares against this axis.
				this.lastMoveDirection = Utility.Position.GetVectorFromDirection(this.lookDirection);
				this.ApplyChanges();
			}
		}
	}

	/// <summary>
	/// Kept here because the color is written to both atlases, so the hidden one already matches
	/// when it is shown.
	/// </summary>
	Color __color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

	/// <summary>
	/// Gets or sets the color of the animation.
	/// </summary>
	public Color Color
	{
		get { return this.__color; }
		set
		{
			__color = value;
			foreach (var v in this.animations)
				v.Color = __color;
		}
	}

	/// <summary>
	/// Gets a value indicating whether this animation is finished.
	/// </summary>
	public bool IsDone
	{
		// Reads only the visible atlas.
		get { return this.CurrentAnimation.IsDone; }
	}

	/// <summary>
	/// While true, the dust coroutine spawns nothing, but a pending RemoveEffects clear still runs.
	/// </summary>
	public bool StopEffects { get; set; }
	
	public IAnimationSettings GetCurrentAnimationSettings()
	{
		AnimationEntry entry = this.GetAnimationEntry(this.lookDirection);
		return animations[entry.Atlas].GetAnimation(entry.Name);
	}
	
	/// <summary>
	/// The game object must be set first, since both atlases are parented to its transform, and it
	/// must carry an EnableListener or the el.Initialize call throws. Each atlas plays "DEFAULT"
	/// and is hidden, and then atlas 0 is shown.
	/// </summary>
	public void Initialize(GameObject gameObject, ConstantTypes.PlayerAnimator animatorData)
	{
		this.GameObject = gameObject;
		this.animatorData = animatorData;

		const int count = 2;
		this.animations = new SpriteAnimation[count];
		for (int i = 0; i != count; ++i)
		{
			animations[i] = Services.AnimationManager.CreateAnimation("Player" + (i + 1), this.GameObject.transform);
			animations[i].Play("DEFAULT");
			animations[i].Visible = false;
		}
		animations[0].Visible = true;

		// have to enable both objects to keep strip scroll happy
		EnableListener el = GameObject.GetComponent<EnableListener>();
		GameObject[] gos = new GameObject[count];

		for (int i = 0; i != count; ++i)
			gos[i] = animations[i].GameObject;

		el.Initialize(gos);
		
		// Holds 33 entries: seven directional states times four directions (Right, Up, Left, Down)
		// gives 28, plus five single entries. The IceWand, TeleportTrapper, FireSword and Faint
		// entries use atlas 1; all the others use atlas 0.
		this.animationNames = new AnimationEntry[33];
		this.animationNames[00].Set("PlayerRight",				0);
		this.animationNames[01].Set("PlayerUp", 				0);
		this.animationNames[02].Set("PlayerLeft",				0);
		this.animationNames[03].Set("PlayerDown", 				0);
		
		this.animationNames[04].Set("PlayerWalkRight", 			0);
		this.animationNames[05].Set("PlayerWalkUp", 			0);
		this.animationNames[06].Set("PlayerWalkLeft", 			0);
		this.animationNames[07].Set("PlayerWalkDown", 			0);
		
		this.animationNames[08].Set("PlayerPushRight",			0);
		this.animationNames[09].Set("PlayerPushUp", 			0);
		this.animationNames[10].Set("PlayerPushLeft", 			0);
		this.animationNames[11].Set("PlayerPushDown", 			0);
		
		this.animationNames[12].Set("StickRight", 				0);
		this.animationNames[13].Set("StickUp", 					0);
		this.animationNames[14].Set("StickLeft", 				0);
		this.animationNames[15].Set("StickDown", 				0);
				
		this.animationNames[16].Set("IceWandRight", 			1);
		this.animationNames[17].Set("IceWandUp",				1);
		this.animationNames[18].Set("IceWandLeft",				1);
		this.animationNames[19].Set("IceWandDown", 				1);
		
		this.animationNames[20].Set("TeleportTrapperRight", 	1);
		this.animationNames[21].Set("TeleportTrapperUp", 		1);
        this.animationNames[22].Set("TeleportTrapperLeft", 		1);
		this.animationNames[23].Set("TeleportTrapperDown", 		1);
		
		this.animationNames[24].Set("FireSwordRight", 			1);
		this.animationNames[25].Set("FireSwordUp", 				1);
        this.animationNames[26].Set("FireSwordLeft", 			1);
		this.animationNames[27].Set("FireSwordDown",			1);
		
		this.animationNames[28].Set("TeleportTarget",			0);
		this.animationNames[29].Set("Faint",					1);
		this.animationNames[30].Set("GainItem",					0);
		this.animationNames[31].Set("Warp",						0);
		this.animationNames[32].Set("Unwarp",					0);
		
		// Both setters act only on change. currentAnimation already starts at Standing, so the
		// State assignment plays nothing by itself.
		this.LookDirection = Direction.Down;
		this.State = PlayerAnimation.Standing;

		// PlayerAnimator is not a MonoBehaviour, so its coroutines are run by the shared
		// CoroutineManager.
		Services.CoroutineManager.StartCoroutine(AnimationSyncedEffects());
		Services.CoroutineManager.StartCoroutine(PlayDefaultAnimations());
	}

	/// <summary>
	/// After one frame, plays and shows the IceWandUse and Walk entries for the current direction.
	/// Every entry except the last is first moved to (-10000, -10000, 10000) and its position is
	/// saved. On the next frame both are hidden and the saved positions are restored; startPos
	/// lines up with i because only those earlier indices were added. currentAnimation is written
	/// directly, which bypasses ApplyChanges. It is left at Walk, so the closing Play(Standing)
	/// goes through a real state change.
	/// </summary>
	private System.Collections.IEnumerator PlayDefaultAnimations()
	{
		yield return null;
		PlayerAnimation[] pas = new PlayerAnimation[] { PlayerAnimation.IceWandUse, PlayerAnimation.Walk };
		Vector3 off = new Vector3(-10000.0f, -10000.0f, 10000.0f);
		System.Collections.Generic.List<Vector3> startPos = new System.Collections.Generic.List<Vector3>();
		for (int i = 0; i < pas.Length; ++i)
		{
			PlayerAnimation pa = pas[i];
			this.currentAnimation = pa;
			AnimationEntry entry = this.GetAnimationEntry(this.lookDirection);
			animations[entry.Atlas].Play(entry.Name);
			animations[entry.Atlas].Visible = true;
			if (i < pas.Length - 1)
			{
				startPos.Add(animations[entry.Atlas].Transform.position);
				animations[entry.Atlas].Transform.position = off;
			}
		}

		yield return null;
		for (int i = 0; i < pas.Length; ++i)
		{
			PlayerAnimation pa = pas[i];
			this.currentAnimation = pa;
			AnimationEntry entry = this.GetAnimationEntry(this.lookDirection);
			animations[entry.Atlas].Visible = false;
			if (i < pas.Length - 1)
			{
				animations[entry.Atlas].Transform.position = startPos[i];
			}
		}

		Play(PlayerAnimation.Standing);
	}

	/// <summary>
	/// Builds one dust effect per direction, indexed by the Direction value. Left and Right share
	/// the horizontal prefab as separate instances, and Left is flipped. The loop then runs once
	/// per frame for the animator's lifetime.
	/// </summary>
	private System.Collections.IEnumerator AnimationSyncedEffects()
	{
        RunDustEffect [] effects = new RunDustEffect[4];
        effects[(int)Direction.Right] = new RunDustEffect("RunDustHorizontal", this.Player.transform, Direction.Right);
        effects[(int)Direction.Up] = new RunDustEffect("RunDustUp", this.Player.transform, Direction.Up);
        effects[(int)Direction.Left] = new RunDustEffect("RunDustHorizontal", this.Player.transform, Direction.Left);
        effects[(int)Direction.Down] = new RunDustEffect("RunDustDown", this.Player.transform, Direction.Down);
        RunDustEffect lastUsedEffect = null;
		while (true)
		{
			if (this.removeEffects)
			{
				foreach(RunDustEffect effect in effects)
				{
					effect.Clear();
				}
				this.removeEffects = false;
			}
            if (!StopEffects)
            {
                if (this.State == PlayerAnimation.Walk)
                {
                    RunDustEffect currentEffect = effects[(int)this.lookDirection];
                    // Switching direction resets the new effect's remembered frame, so it can emit
                    // on its first matching frame even if that frame number matched earlier in the
                    // other direction.
                    if (lastUsedEffect != currentEffect)
                    {
                        currentEffect.SetCurrent();
                        lastUsedEffect = currentEffect;
                    }
                    currentEffect.SpawnDust(this.CurrentFrame);
                }
            }
            yield return null;
		}
	}

	private int[] GetCurrentRunDustFrames()
	{
		switch (this.lookDirection)
		{
			case Direction.Right: return Constants.PlayerAnimator.RunDustFramesRight;
			case Direction.Up: return Constants.PlayerAnimator.RunDustFramesUp;
			case Direction.Left: return Constants.PlayerAnimator.RunDustFramesLeft;
			case Direction.Down: return Constants.PlayerAnimator.RunDustFramesDown;
		}
		
		throw new EnumException(this.lookDirection);
	}

	private class RunDustEffect
	{
		private Transform runDust;
		private ParticleEmitter[] runDustEmitters;
		private Direction direction;
		/// <summary>
		/// -1 means no spawn frame is remembered.
		/// </summary>
		private int lastUsedSpawnFrame;

		public RunDustEffect(string particleName, Transform particleParent, Direction direction)
		{
			this.direction = direction;
			this.runDust = Services.ParticleSystemManager.CreateParticleSystem(particleName, particleParent);
			this.runDustEmitters = runDust.GetComponentsInChildren<ParticleEmitter>();
			if (direction == Direction.Left)
			{
				runDust.rotation = Quaternion.Euler(0, 180, 0);
			}
            lastUsedSpawnFrame = -1;
		}

		public void Clear()
		{
            foreach (ParticleEmitter emitter in runDustEmitters)
			{
				emitter.ClearParticles();
			}
		}

        public void SetCurrent()
        {
            lastUsedSpawnFrame = -1;
        }

		public void SpawnDust(int currentFrame)
		{
            // A frame shown over several ticks emits only once. For example, with 2 in the frame
            // list: the first tick at frame 2 emits and stores 2, and later ticks still on frame 2
            // return here.
            if (lastUsedSpawnFrame == currentFrame)
            {
                return;
            }
            bool emit = false;
            int[] frames = GetCurrentRunDustFrames();
			foreach(int frame in frames)
            {
				if(currentFrame == frame)
                {
					emit = true;
                    lastUsedSpawnFrame = frame;
					break;
				}
			}
			if(emit)
			{
                foreach (ParticleEmitter emitter in this.runDustEmitters)
				{
					emitter.Emit();
					// After emitting, each emitter keeps its x and y, and its z is set to the
					// AboveShadow depth.
					emitter.transform.position = new Vector3(emitter.transform.position.x, emitter.transform.position.y, Constants.DepthOrder.AboveShadow);
				}
			}
            else
            {
                // A non-matching frame forgets the last spawn, so the same frame number emits
                // again on the next loop of the walk cycle.
                lastUsedSpawnFrame = -1;
            }
		}
		
		private int[] GetCurrentRunDustFrames()
		{
			switch (this.direction)
			{
				case Direction.Right: return Constants.PlayerAnimator.RunDustFramesRight;
				case Direction.Up: return Constants.PlayerAnimator.RunDustFramesUp;
				case Direction.Left: return Constants.PlayerAnimator.RunDustFramesLeft;
				case Direction.Down: return Constants.PlayerAnimator.RunDustFramesDown;
			}
			
			// Any value outside the four directions throws.
			throw new EnumException(this.direction);
		}
    }

	/// <summary>
	/// Applies changes to the animator.
	/// </summary>
	private void ApplyChanges()
	{
		// The entry is played before CurrentAtlas switches visibility, and UpdateOffset comes last
		// because it writes to whichever atlas CurrentAnimation now returns.
		AnimationEntry entry = this.GetAnimationEntry(this.lookDirection);
		animations[entry.Atlas].Play(entry.Name);
        CurrentAtlas = entry.Atlas;
        
		this.UpdateOffset();
    }

	public void Tick()
	{
		// GetCurAnim is checked for null before loopCycles is read.
		if (this.CurrentAnimation.PackedSprite.GetCurAnim() != null && this.CurrentAnimation.PackedSprite.GetCurAnim().loopCycles == -1 && this.IsDone)
		{
			this.Restart();
		}
	}

	/// <summary>
	/// Plays the animation again.
	/// </summary>
	public void Play(PlayerAnimation state)
	{
		// Unlike the State setter, this always replays. When the state actually changes,
		// ApplyChanges has already played the entry once through the setter.
		this.State = state;
		AnimationEntry entry = this.GetAnimationEntry(this.lookDirection);
			animations[entry.Atlas].Play(entry.Name);
        CurrentAtlas = entry.Atlas;
        this.UpdateOffset();
	}

	/// <summary>
	/// Restarts the animation from the last frame
	/// </summary>
	public void Restart()
	{
		// Restarts the entry on its own atlas and leaves visibility unchanged.
		AnimationEntry entry = this.GetAnimationEntry(this.lookDirection);
		animations[entry.Atlas].Restart(entry.Name);
	}
	
	public void RemoveEffects()
	{
		this.removeEffects = true;
	}

	private void UpdateOffset()
	{
		Vector2 offset = this.GetAnimationOffset(this.State);
		// A configured y of 3 becomes -3 on the sprite.
		offset.y *= -1;
		this.CurrentAnimation.Offset = offset;
	}
	
	/// <summary>
	/// Gets the offset for the animation.
	/// </summary>
	/// <param name='state'>
	/// State.
	/// </param>
	private Vector2 GetAnimationOffset(PlayerAnimation state)
	{
		// Only these five item states have offsets; every other state gets zero.
		switch (state)
		{
			case PlayerAnimation.StickUse: return this.animatorData.StickAnimationOffset.FromDirection(this.lookDirection);
			case PlayerAnimation.IceWandUse: return this.animatorData.IceWandAnimationOffset.FromDirection(this.lookDirection);
			case PlayerAnimation.TeleportTargetUse: return this.animatorData.TeleportTargetAnimationOffset.FromDirection(this.lookDirection);
			case PlayerAnimation.TeleportTrapperUse: return this.animatorData.TeleportTrapperAnimationOffset.FromDirection(this.lookDirection);
			case PlayerAnimation.FireSwordUse: return this.animatorData.FireSwordAnimationOffset.FromDirection(this.lookDirection);
			default:
			{
				return Vector2.zero;
			}
		}
	}

	/// <summary>
	/// Gets the index of the animation.
	/// </summary>
	/// <param name="direction">The direction of the animation.</param>
	private AnimationEntry GetAnimationEntry(Direction direction)
	{
		// The direction is ignored for single entries. Death (8) gives 28 + 8 - 7 = 29, "Faint".
		// Walk (1) facing Left (2) gives 1 * 4 + 2 = 6, "PlayerWalkLeft".
		if ((int)this.State >= PlayerAnimator.NoDirectionAnimationOffset)
		{
			return this.animationNames[28 + (int)this.State - PlayerAnimator.NoDirectionAnimationOffset];
		}
		return this.animationNames[((int)this.State * 4) + (int)direction];
	}

	/// <summary>
	/// Gets the direction the player will face.
	/// </summary>
	/// <returns>
	/// The direction.
	/// </returns>
	/// <param name='moveDirection'>
	/// Direction the player is moving.
	/// </param>
	private Direction GetDirection(Vector2 moveDirection)
	{
		
		// A zero input keeps the last direction, and an input along one axis is used as given. For
		// a diagonal, the sign of its dot product with the last move picks that axis or its
		// opposite. With last (1,0), input (1,1) gives 1, so Right; input (-1,1) gives -1, so
		// Left. If lastMoveDirection is still zero, every one of these paths ends in Down.
		if (moveDirection.x == 0.0f && moveDirection.y == 0.0f)
		{
			return this.Image(this.lastMoveDirection);
		}
		if (moveDirection.x == 0.0f || moveDirection.y == 0.0f)
		{
			return this.Image(moveDirection);
		}
		
		float diagonalDirection = Vector2.Dot(moveDirection, this.lastMoveDirection);
		if (diagonalDirection > 0.0f)
		{
			return this.Image(this.lastMoveDirection);
		}
		else
		{
			return this.Image(-this.lastMoveDirection);
		}
	}

	/// <summary>
	/// Images the direction.
	/// </summary>
	/// <param name="direction">The direction to image.</param>
	private Direction Image(Vector2 direction)
	{
		// The vector is stored unnormalized, and any nonzero x wins over y. Negative y maps to Up;
		// a positive or zero y maps to Down.
		this.lastMoveDirection = direction;

		if (direction.x < 0.0f)
		{
			return Direction.Left;
		}
		else if (direction.x > 0.0f)
		{
			return Direction.Right;
		}
		else if (direction.y < 0.0f)
		{
			return Direction.Up;
		}
		return Direction.Down;
	}
	
	/// <summary>
	/// Holds an animation entry.
	/// </summary>
	private struct AnimationEntry
	{
		/// <summary>
		/// This is a struct, so Set works on the table because it is called on the array element
		/// itself. Calling Set on a copy held in a local would leave the table unchanged.
		/// </summary>
		private int atlasIndex;
		private string name;

		/// <summary>
		/// Gets the animation.
		/// </summary>
		public int Atlas
		{
			get { return this.atlasIndex; }
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		public void Set(string name, int atlasIndex)
		{
			this.atlasIndex = atlasIndex;
			this.name = name;
		}
	}
}
