/*
 * Spawns a heart pickup that pops out, falls to the ground with a shadow, and restores health when
 * touched. Create sets a random launch velocity, builds the heart and shadow sprites, starts
 * Behaviour with ActualDestroy handed to the coroutine manager, and adds the heart to the active
 * room. Behaviour animates the fall and landing and registers the collider only afterward, so the
 * heart cannot be collected in the air. Destroy undoes the room entry and the collider hookup and
 * stops the coroutine; leaving the room also calls it.
 */
using System.Collections;
using Coroutines;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Interfaces;

class Heart : MonoBehaviour, IRoomObjectTransitions
{
	[SerializeField] private RectCollider _collider;
	[SerializeField] private AudioSource[] _pickupSounds;
	[SerializeField] private AudioSource[] _dropSounds;
	
	private Coroutines.ICoroutineID coroutine;
	
	private SpriteAnimation sprite;
	private SpriteAnimation shadowSprite;
	private Vector2 velocity;
	private Vector3 shadowScale;
	
	public void Create(Vector3 position, float spreadFactor = 1.0f)
	{
		transform.position = position;
		
		// The vertical part is made non-negative and the sideways part cut to 20%, so hearts
		// mostly pop upward; spreadFactor scales both.
		velocity = UnityEngine.Random.insideUnitCircle * 2.5f * spreadFactor;
		if (velocity.y < 0)
			velocity.y = -velocity.y;
		velocity.x *= 0.2f;
		
		sprite = Services.AnimationManager.CreateAnimation("Heart", transform);
		sprite.Play("Air");
		// The root is the ground point and the sprite's local y is its height, starting at one
		// unit.
		sprite.Transform.localPosition = new Vector3(0, 1, 0);
		
		shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
		shadowSprite.Play("Character");
		shadowSprite.Alpha = 0.33f;
		shadowScale = new Vector3(0.33f, 0.2f, 0.33f);
		shadowSprite.Transform.localScale = Vector3.zero;
		shadowSprite.Transform.localPosition = new Vector3(0.02f, -0.105f, 0);
		
		coroutine = Services.CoroutineManager.StartCoroutine(Behaviour(), ActualDestroy);
		
		_collider.CollisionCallback += Collision;
		
		Services.World.ActiveRoom.AddObject(this);
	}
	
	public void Destroy()
	{
		Services.World.ActiveRoom.RemoveObject(this);
		
		_collider.CollisionCallback -= Collision;
		_collider.Unregister();
		
		coroutine.Stop();
	}
	
	public IEnumerator Behaviour()
	{
	// Scattering phase
		while (sprite.Transform.localPosition.y > 0)
		{
			Vector2 localPos = (Vector2) sprite.Transform.localPosition;
			localPos += new Vector2(0, velocity.y) * Core.Constants.Elapsed;
			sprite.Transform.localPosition = localPos;
			
			Vector3 pos = transform.position;
			pos += new Vector3(velocity.x, 0, 0) * Core.Constants.Elapsed;
			transform.position = pos;
			
			// Gravity of 12 units per second squared; horizontal speed also loses 5% each step.
			velocity += new Vector2(0, -12) * Core.Constants.Elapsed;
			velocity.x *= 0.95f;
			
			// The blend factor is height over 1.2: about 0.83 at the starting height of 1, and 0
			// on landing.
			shadowSprite.Transform.localScale = Misc.LinearStep(shadowScale, new Vector3(0.1f, 0.1f, 0.1f), sprite.Transform.localPosition.y / 1.2f); 
			yield return null;
		}
	// Landed phase
		Vector2 finalPos = (Vector2) sprite.Transform.localPosition;
		finalPos.y = 0;
		sprite.Transform.localPosition = finalPos;
		
		sprite.Play("Land");
		Services.AudioManager.PlayOneShot(_dropSounds, transform.position, AudioManager.AudioLayer.World);
		
		Position2D.SetDepth(sprite.GameObject.transform, Core.Constants.DepthOrder.BelowShadow);
		// The shadow's depth is set 0.005 below the heart's.
		Position2D.SetDepth(shadowSprite.GameObject.transform, Core.Constants.DepthOrder.BelowShadow - 0.005f);
		
		while (!sprite.IsDone)
		{
			yield return null;
		}
		sprite.Play("Idle");
		
		yield return null;
		// The collider is registered only after the landing animation and one more step, so the
		// pickup stays inert until it rests.
		_collider.Register();
		
		// The loop never ends on its own, so the coroutine runs until Stop is called.
		while (true)
			yield return null;
	}
	
	
	private void ActualDestroy(Coroutines.ICoroutineID id)
	{
		Destroy(gameObject);
	}
	
	private void Collision(RectCollider self, RectCollider other)
	{
		if ((other.CollisionTags & Core.Collision.CollisionTags.Player) != 0 || (other.Tag as MeleeWeapon) != null)
		{
			Destroy();
			Services.Player.SetHealth(Services.Player.Health + 4);
			Services.AudioManager.PlayOneShot(_pickupSounds, transform.position, AudioManager.AudioLayer.World);
			Services.CutsceneManager.Trigger(16);
		}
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
	{
		Destroy();
	}

	public void ExitTransitionTick(float f)
	{}

	public void ExitTransitionEnd()
	{}

#endregion
}
