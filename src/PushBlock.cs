/*
 * A pushable block that is either stone or ice. Spawn wires the Pushable's pushed, moved, melted
 * and stopped callbacks and the block's own collider, and Despawn removes them again. A freeze
 * collision turns the block to ice, and the IsIce setter keeps the sprite and the Pushable in
 * step. A melted ice block waits until it stops moving, then breaks with sound, particles, a
 * camera shake and a chance of a heart. Room blocks go through CreateVisuals, and boss blocks go
 * through BossCreate and then BossActivate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

[RequireComponent(typeof(Position2D))]
public class PushBlock : PrefabListItem, IRoomObject
{
	public override ObjectType Type { get { return ObjectType.Push_Block; } }

	public Transform Transform { get { return this.transform; } }

	[SerializeField]
	private RectCollider _collider;

	[SerializeField]
	private Pushable _pushable;

	/// <summary>
	/// Editor setting for whether the block starts as ice; at runtime it holds the current state,
	/// which changes through IsIce.
	/// </summary>
	[SerializeField]
	private bool _isIce;

	[SerializeField]
	private Heart _heartPrefab;
		
	[SerializeField]
	private AudioSource[] _iceBreakSound;

	[SerializeField]
	private AudioSource[] _freezeSound;

	[SerializeField]
	private AudioSource[] _iceBlockStopSounds;

	[SerializeField]
	private AudioSource[] _icePushSound;

	[SerializeField]
	private AudioSource[] _pushSound;

	private AudioSource icePushLoopSound;

	public Position2D Position2D { get; private set; }

	[SerializeField]
	private float _percentageOfHeartDrop = 50;

	private ICoroutineID meltCoroutine;

	/// <summary>
	/// The starting ice state, saved before Spawn so Spawn can reapply it through IsIce and sync
	/// the Pushable.
	/// </summary>
	private bool originallyIce;

	/// <summary>
	/// Setting this plays the matching sprite and freezes or thaws the Pushable even when the value
	/// is unchanged; Freeze and Thaw check the current value first.
	/// </summary>
	private bool IsIce
	{
		get
		{
			return this._isIce;
		}
		set
		{
			this._isIce = value;

			if(this._isIce == true)
			{
				this.sprite.Play("IceBlock");
				this._pushable.Freeze();
			}
			else
			{
				this.sprite.Play("PushBlock");
				this._pushable.Thaw();
			}
		}
	}

	private SpriteAnimation sprite;

	/// <summary>
	/// Places the block on its tile with automatic depth, records the starting ice state and builds
	/// the sprite before Spawn wires everything.
	/// </summary>
	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		this.Position2D = this.GetComponent<Position2D>();
		this.Position2D.AutoDepth = true;
		this.Position2D.TilePosition = tilePosition;
		this.originallyIce = this._isIce;

		this.sprite = Services.AnimationManager.CreateAnimation("Blocks", this.transform);
		this.sprite.Play(this._isIce ? "IceBlock" : "PushBlock");

		this.Spawn();
	}

	/// <summary>
	/// Activates the Pushable at the tile under the collider's centre with the PushBlock settings.
	/// The collider is reset to a full one-by-one tile at the block's origin because OnPushed
	/// shrinks it during a push.
	/// </summary>
	private void Spawn()
	{
		this._pushable.PushedCallback += this.OnPushed;
		this._pushable.MovedCallback += this.OnMoved;
		this._pushable.MeltedCallback += this.OnMelted;
		this._pushable.StoppedCallback += this.OnStopped;
		this._pushable.Activate(Position.ToTilePosition(this._collider.Center), Constants.PushBlock);

		this._collider.Register();
		this._collider.CollisionCallback += this.Collided;
		this._collider.Tag = this;
		this._collider.transform.localPosition = Vector3.zero;
		this._collider.Width = 1.0f;
		this._collider.Height = 1.0f;

		this.IsIce = this.originallyIce;
	}

	/// <summary>
	/// Does the same setup as CreateVisuals but skips Spawn, so the callbacks and collider stay
	/// unhooked until BossActivate.
	/// </summary>
	public void BossCreate(Point tilePosition)
	{
 		this.Position2D = this.GetComponent<Position2D>();
		this.Position2D.AutoDepth = true;
		this.Position2D.TilePosition = tilePosition;
		this.originallyIce = this._isIce;

		this.sprite = Services.AnimationManager.CreateAnimation("Blocks", this.transform);
		this.sprite.Play(this._isIce ? "IceBlock" : "PushBlock");
	}

	public void BossActivate()
	{
		this.Spawn();
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		this.Despawn();
		this.sprite.Destroy();
	}

	/// <summary>
	/// Reverses Spawn. Melting also uses it, so a melted block's sprite stays until DestroyVisuals
	/// while its callbacks and collider are already gone.
	/// </summary>
	private void Despawn()
	{
		this._pushable.PushedCallback -= this.OnPushed;
		this._pushable.MovedCallback -= this.OnMoved;
		this._pushable.MeltedCallback -= this.OnMelted;
		this._pushable.StoppedCallback -= this.OnStopped;
		this._pushable.Deactivate();

		this._collider.Unregister();
		this._collider.CollisionCallback -= this.Collided;
		this._collider.Tag = null;
	}

	public void EnterTransitionBegin() {}
	public void EnterTransitionTick(float f) {}
	public void EnterTransitionEnd() {}

	public void PreExitBegin() {}
	public void PreExitTick(float f) {}
	public void PreExitEnd() {}

	/// <summary>
	/// Halts any push in progress as the room begins to exit.
	/// </summary>
	public void ExitTransitionBegin()
	{
		this._pushable.ForceStop();
	}
	public void ExitTransitionTick(float f) {}
	public void ExitTransitionEnd() {}

	/// <summary>
	/// Only a collider carrying the full Freeze tag turns the block to ice.
	/// </summary>
	private void Collided(RectCollider self, RectCollider other)
	{
		if((other.CollisionTags & CollisionTags.Freeze) == CollisionTags.Freeze)
		{
			this.Freeze();
		}
	}

	private void Freeze()
	{
		if(this.IsIce == false)
		{
			this.IsIce = true;
			Services.AudioManager.PlayOneShot(this._freezeSound, this.transform.position + new Vector3(0.5f, -0.5f, 0.0f), AudioManager.AudioLayer.World);
		}
	}

	private void Thaw()
	{
		if(this.IsIce == true)
		{
			this.IsIce = false;
		}
	}

	/// <summary>
	/// Only an ice block melts, and only while no melt is already running; the Pushable is stopped
	/// first.
	/// </summary>
	private void OnMelted()
	{
		if(this.IsIce == true && this.meltCoroutine == null)
		{
			this._pushable.Stop();
			this.meltCoroutine = Services.CoroutineManager.StartCoroutine(this.Melting());
		}
	}

	/// <summary>
	/// Shows the last frame of the melt animation and drops the block below shadows, then waits
	/// until the Pushable finishes moving before it breaks.
	/// </summary>
	private IEnumerator Melting()
	{
		this.sprite.PlaySingleFrame("MeltIceBlock", sprite.GetAnimation("MeltIceBlock").FrameCount - 1);
		this.Position2D.AutoDepth = false;
		this.Position2D.Depth = Constants.DepthOrder.BelowShadow;

		while(this._pushable.IsMoving == true)
		{ 
			yield return null;
		}

		Services.AudioManager.PlayOneShot(this._iceBreakSound, this.transform.position, AudioManager.AudioLayer.World);
		this.Despawn();

		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", this.transform);
		particles.Set2DPosition(this.Position2D.Position + Constants.PushBlock.MeltOffset, this.Position2D.Position.y);

		Services.CameraEffects.Impact(Constants.PushBlock.DestroyShakeStrength, Constants.PushBlock.DestroyShakeNegation);

		if(UnityEngine.Random.Range(0f, 100f) < this._percentageOfHeartDrop)
		{
			Heart heart = (Heart)UnityEngine.Object.Instantiate(this._heartPrefab);
			Vector3 offset = new Vector3(.5f, -.5f, 0);
			heart.Create(this.transform.position + offset, 1);
		}
		this.meltCoroutine = null;
	}

	/// <summary>
	/// An ice block starts a looping slide sound attached to its centre. A stone block plays one
	/// push sound shifted one tile in the push direction, with y negated into transform space. In
	/// both cases the collider shrinks to 0.96, leaving a 0.02 gap inside the tile on every side.
	/// </summary>
	private void OnPushed(Direction direction)
	{
		if(this.IsIce == true)
		{
			this.icePushLoopSound = Services.AudioManager.Play(this._icePushSound, this.transform.position, AudioManager.AudioLayer.World);
			this.icePushLoopSound.transform.parent = this.transform;
			this.icePushLoopSound.transform.localPosition = new Vector3(0.5f, -0.5f, 0);
			this.icePushLoopSound.loop = true;
		}
		else
		{
			Vector2 vectorDir = Position.GetVectorFromDirection(direction);
			Vector3 v3 = new Vector3(vectorDir.x, vectorDir.y, 0);
			v3.y = -v3.y;
			Services.AudioManager.PlayOneShot(this._pushSound, this.transform.position + new Vector3(0.5f, -0.5f, 0) + v3, AudioManager.AudioLayer.World);	
		}

		this._collider.transform.localPosition = new Vector3(.02f, -.02f, 0f);
		this._collider.Width = 0.96f;
		this._collider.Height = 0.96f;
	}

	/// <summary>
	/// Adds the Pushable's movement to the block's position.
	/// </summary>
	private void OnMoved(Vector2 movement)
	{
		this.Position2D.Position += movement;
	}

	/// <summary>
	/// An ice block stops and destroys its slide loop and plays a stop sound; either kind gets back
	/// the full tile collider that OnPushed shrank.
	/// </summary>
	private void OnStopped(Direction direction)
	{
		if(this.IsIce == true)
  		{
			if(this.icePushLoopSound != null)
			{
				this.icePushLoopSound.Stop();
				UnityEngine.Object.Destroy(this.icePushLoopSound.gameObject);
			}

			this.icePushLoopSound = null;

			Services.AudioManager.PlayOneShot(this._iceBlockStopSounds, this.transform.position + new Vector3(0.5f, -0.5f, 0.0f), AudioManager.AudioLayer.World);
		}

		this._collider.transform.localPosition = Vector3.zero;
		this._collider.Width = 1.0f;
		this._collider.Height = 1.0f;
	}
	/// <summary>
	/// Passes the slide loop's position through ToAudioPosition each frame while the loop exists.
	/// </summary>
	void LateUpdate()
	{
		if(this.icePushLoopSound != null)
		{
			this.icePushLoopSound.transform.position = AudioManager.ToAudioPosition(this.icePushLoopSound.transform.position);
		}
	}
}
