/*
 * Creates a temporary ice block that later melts or shatters. Freeze places it, starts the Frozen
 * coroutine, creates its sprite, records the tile type beneath it and adds it to the room. Frozen
 * registers the body collider, picks a facing from the tile or the given direction, counts down
 * the freeze time, then plays the melt and calls Remove. Shatter ends the countdown early, and a
 * burning melee weapon triggers it through OnCollision. Remove tears down the sprite, emitter,
 * collider and room entry, and does so only once.
 */
using System.Collections;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;

[RequireComponent(typeof(Position2D))]
public class IceMirror : MonoBehaviour, IRoomObjectTransitions 
{
	[SerializeField] private RectCollider _bodyCollider;
	[SerializeField] private AudioSource[] _iceBreakSound;
	[SerializeField] private AudioSource[] _iceFreezeSound;

	private SpriteAnimation spriteAnimation;
	private Coroutines.ICoroutineID frozenCoroutine;
	private Position2D position2D;
	private Direction direction;
	private TileType tileValue;
	private ParticleEmitter frozenEmitter;
	private float freezeTimer;
	private bool isRemoved;
	
	public bool IsFrozen
	{
		// True while the Frozen coroutine handle is held; the handle is cleared when the melt
		// finishes or when Remove runs.
		get { return frozenCoroutine != null; }
	}
	
	public Vector2 Position
	{
		get { return position2D.Position; }
		set { position2D.Position = value; }
	}


	public void Freeze(Vector2 position2D, Direction direction)
	{
		this.position2D = gameObject.GetComponent<Position2D>();
		// The parameter shadows the field, so the component is fetched first and then given the
		// parameter's value.
		Position = position2D;
		
		this.direction = direction;
		frozenCoroutine = Services.CoroutineManager.StartCoroutine(Frozen());
		
		spriteAnimation = Services.AnimationManager.CreateAnimation("IceMirror", transform);
		
		Point point = Core.Utility.Position.ToTilePosition(Position);
		tileValue = Services.World.GetTileTypeAt(point);
		
		Services.World.ActiveRoom.AddObject(this);
		Services.AudioManager.PlayOneShot(_iceFreezeSound, transform.position, AudioManager.AudioLayer.World);
	}
	
	private IEnumerator Frozen()
	{
		_bodyCollider.Register();
		_bodyCollider.CollisionCallback += OnCollision;
		// Tagging the collider with this mirror lets other colliders identify it in their
		// callbacks.
		_bodyCollider.Tag = this;
		
		string dirString;
		// Reflective tiles force a diagonal facing, e.g. ReflectiveLeftUp plays IceMirrorUpLeft;
		// any other tile uses the name of the freeze direction.
		switch (tileValue) {
			case TileType.ReflectiveRightUp:
				dirString = "RightUp";
				break;
			case TileType.ReflectiveLeftUp:
				dirString = "UpLeft";
				break;
			case TileType.ReflectiveLeftDown:
				dirString = "LeftDown";
				break;
			case TileType.ReflectiveRightDown:
				dirString = "DownRight";
				break;
			default:
				dirString = direction.ToString();
				break;
		}
		
		spriteAnimation.Play("IceMirrorUp");
		spriteAnimation.Play("IceMirror" + dirString);
		
		frozenEmitter = Services.ParticleSystemManager.CreateParticleSystem("IceMirror", gameObject.transform).GetComponent<ParticleEmitter>();
		
		freezeTimer = Constants.IceWand.WallFreezeTime;
		
		// Shatter sets freezeTimer to 0, so this loop exits on its next step and the melt starts.
		while (freezeTimer > 0) {
			freezeTimer -= Core.Constants.Elapsed;
			
			yield return null;
		}
		// (On the frame we start the melt)
		_bodyCollider.CollisionCallback -= OnCollision;
		_bodyCollider.Unregister();
		spriteAnimation.Play("IceMirrorMelt" + dirString);
		
		while (!spriteAnimation.IsDone)
		{
			yield return null;
		}
		
		// (On the frame we finish melting)
		frozenCoroutine = null;
		Remove(false);
	}
	
	private void Remove(bool duringRoomRemoval)
	{
		if (!isRemoved)
		{
			frozenCoroutine.Stop();
			frozenCoroutine = null;
			
			_bodyCollider.Unregister();
			
			if (spriteAnimation != null)
			{
				spriteAnimation.Destroy();
				spriteAnimation = null;
			}
			
			if (frozenEmitter != null)
			{
				var emitters = frozenEmitter.GetComponentsInChildren<ParticleEmitter>();
				float maxEnergy = float.MinValue;
				for (int i = 0; i < emitters.Length; i++) {
					emitters[i].emit = false;
					maxEnergy = Mathf.Max(maxEnergy, emitters[i].maxEnergy);
				}
				// Emission stops at once, but the GameObject lives for the longest particle
				// lifetime among the emitters, so particles already emitted can fade.
				Destroy(gameObject, maxEnergy);
				frozenEmitter = null;
			} else {
				Destroy(gameObject);
			}
			
			Services.World.ActiveRoom.RemoveObject(this);
			// This is set last, so any later call, e.g. from a room exit, does nothing.
			isRemoved = true;
		}
	}
	
	public void OnCollision(RectCollider self, RectCollider other)
	{
		MeleeWeapon weapon = other.Tag as MeleeWeapon;
		if (weapon != null && weapon.IsBurning)
		{
			Shatter();
		}
	}

	public void Shatter()
	{
		var obj = Services.ParticleSystemManager.CreateParticleSystem("IceBreakSmall", transform);
		obj.transform.localPosition = new Vector3(0.5f, -0.48f, 0);
		// The burst's depth comes from its world position with y negated.
		Position2D.SetDepth(obj.transform, Position2D.GetDepth(new Vector2(obj.transform.position.x, -obj.transform.position.y)));

		freezeTimer = 0f;
		
		Services.CameraEffects.Impact(Constants.IceWand.DestroyShakeStrength, Constants.IceWand.DestroyShakeNegation);
		Services.AudioManager.PlayOneShot(_iceBreakSound, transform.position, AudioManager.AudioLayer.World);
	}
	
#region IRoomObjectTransitions Members

	public void EnterTransitionBegin()
	{}

	public void EnterTransitionTick(float f)
	{}

	public void EnterTransitionEnd()
	{}

	public void PreExitBegin()
	{}

	public void PreExitTick(float f)
	{}

	public void PreExitEnd()
	{}

	public void ExitTransitionBegin()
	{}

	public void ExitTransitionTick(float f)
	{}

	public void ExitTransitionEnd()
	{
		Remove(true);
	}

#endregion
}
