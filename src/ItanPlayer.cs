using UnityEngine;
using System.Collections;
using Core;
using Utility = Core.Utility;
using Core.Utility;
using World;

/// <summary>
///		The animating figure that is the player when he is in the shoppe
/// </summary>
public class ItanPlayer : MonoBehaviour
{
	// The furthest left and right the player can move
	private const float leftMostPosition  = -3.5f;
	private const float leftStartPosition = -2.0f;

	private const float rightMostPosition  =  5.0f;
	private const float rightStartPosition =  4.0f;

	#region Exposed

	/// <summary>
	///		The sprite for the player
	/// </summary>
	[SerializeField]
	private PackedSprite		_packedSprite;

	/// <summary>
	///		On step frames, play this sound
	/// </summary>
	[SerializeField]
	private AudioSource[]		_woodStepSounds;

	/// <summary>
	///		The animation sprite to play when picking up the fire sword
	/// </summary>
	[SerializeField]
	private PackedSprite		_fireSword;

	/// <summary>
	///		The animation sprite to play when picking up the portal wand
	/// </summary>
	[SerializeField]
	private PackedSprite		_portalWand;

	/// <summary>
	///		The animation sprite to play when picking up the ice wand
	/// </summary>
	[SerializeField]
	private PackedSprite		_iceWand;

	/// <summary>
	///		The sound to play when the player gets an item
	/// </summary>
	[SerializeField]
	private AudioSource			_launchSound;

	#endregion

	// Animates the player sprite
	private SpriteAnimation						sprite;

	// The animation we are currently playing
	private string								currentAnimation;

	// The animation we were playing last frame
	private string								previousAnimation;

	private ItansShoppe							shoppe;

	private int									previousFrame;

	// Used for playing the intros for the shoppe
	private Coroutines.ICoroutineID				introCoroutine;

	private System.Random						random = new System.Random();

	private Vector2								moveDirThisFrame;

	/// <summary>
	///		Gets the position of the player between 1.0 and 0.0 (0.0 = left, 1.0 = right)
	/// </summary>
	public float PositionFraction
	{
		// 8.5 is rightMostPosition minus leftMostPosition (5.0 - -3.5), so -3.5 gives 0.0 and 5.0
		// gives 1.0; the value is not clamped.
		get { return (this.transform.position.x - leftMostPosition) / 8.5f; }
	}

	/// <summary>
	///		Is the Player allowed to move?
	/// </summary>
	public bool PlayerControl
	{
		get;
		set;
	}

	public bool IsAnimating
	{
		get { return introCoroutine != null; }
	}

	/// <summary>
	///		Initializes the player
	/// </summary>
	public void Initialize( ItansShoppe shoppe )
	{
		this.shoppe  = shoppe;
		this.sprite  = new SpriteAnimation( _packedSprite );
		PlayerControl = false;
	}

	/// <summary>
	///		Cleans up the player
	/// </summary>
	public void Cleanup()
	{
		if ( _packedSprite != null )
		{
			_packedSprite.Delete();
			// Delete() may leave the reference null, so it is checked again before destroying the
			// object.
			if ( _packedSprite != null )
			{
				Object.Destroy( _packedSprite.gameObject );
			}
		}
	}

	/// <summary>
	///		Lets the Player know that an item is selected
	/// </summary>
	public void SelectItem( ItansShoppe.EItemSelected item )
	{
		// Movement is allowed only while no item is selected.
		PlayerControl = (item == ItansShoppe.EItemSelected.None);
	}

	/// <summary>
	///		Allows the player to walk into the shop
	/// </summary>
	public void Intro()
	{
		introCoroutine = Services.CoroutineManager.StartCoroutine( Introing() );
	}

	// Plays the walk in animation
	IEnumerator Introing()
	{
		float	startPos,
				mostPos;

		if ( this.shoppe.CameFromTeleportRoom )
		{
			startPos = rightStartPosition;
			mostPos  = rightMostPosition;
			sprite.Play( currentAnimation = "Left" );
		}
		else
		{
			startPos = leftStartPosition;
			mostPos  = leftMostPosition;
			sprite.Play( currentAnimation = "Right" );
		}

		float	counter = 0.0f,
				time    = Constants.ItansShoppe.IntroOutroTime / 2.0f;

		// The walk-in takes half of IntroOutroTime, advanced by Constants.Elapsed each frame.
		while ( counter < time )
		{
			float dist = startPos - mostPos;
			float frac = counter / time;

			Vector3 position = this.transform.position;
			// Interpolates from the edge toward the start point: at frac 0 the player stands at
			// mostPos, and at the end he is just short of startPos, since the loop stops before
			// frac reaches 1.
			position.x = mostPos + dist * frac;
			this.transform.position = position;

			counter += Constants.Elapsed;
			yield return null;
		}

		// Facing matches the walk direction, so arriving from the teleport room ends facing left.
		sprite.Play( currentAnimation = (this.shoppe.CameFromTeleportRoom) ? "IdleLeft" : "IdleRight" );
		PlayerControl = true;

		// Clearing this ends IsAnimating; it stays non-null until the walk-in finishes.
		introCoroutine = null;
	}

	/// <summary>
	///		Plays an animation where the player raises his left arm in the air with the
	///		item he has obtained.
	///		Yields until the animation is over
	/// </summary>
	///	<param name="withLaunchSound">True to add the launch sound</param>
	public IEnumerator GotItem( bool withLaunchSound = true )
	{
		if ( withLaunchSound )
		{
			// Play launching sound
			Services.AudioManager.PlayOneShot( _launchSound, AudioManager.AudioLayer.World );
		}

		// Animate item raised
		sprite.Play( "PickUp" );

		yield return Utility.Coroutines.WaitForTime( 1.0f, Core.UpdateLayer.UI );
	}

	/// <summary>
	///		Sets move direction from touch input
	/// </summary>
	public void SetMoveDirection( Vector2 dir )
	{
		moveDirThisFrame = dir;
	}

	/// <summary>
	///		Does the animation or movement of the player
	/// </summary>
	public void Tick()
	{
		if ( !PlayerControl )
		{
			return;
		}

		float direction  = UnityEngine.Input.GetAxisRaw( "Horizontal" );
		     
		if ( UnityEngine.Input.GetKey( KeyCode.Joystick1Button10 ) == true )	{ direction = -1.0f; }
		else if ( UnityEngine.Input.GetKey( KeyCode.Joystick1Button11 ) == true ) 	{ direction =  1.0f; }

		// Touches within one world unit either side of the player leave the direction from keys or
		// gamepad unchanged.
		if ( Platform.HasTouch && UnityEngine.Input.GetMouseButton( 0 ) )
		{
			Camera cam = Services.World.ItansShoppe.Camera;

			Vector3 mousePos = UnityEngine.Input.mousePosition;

			Vector3	playerLeftP  = cam.WorldToScreenPoint( transform.position - Vector3.right * 1.0f );
			Vector3 playerRightP = cam.WorldToScreenPoint( transform.position + Vector3.right * 1.0f );

			if ( mousePos.x < playerLeftP.x ) 	{ direction = -1.0f; }
			else if ( mousePos.x > playerRightP.x ) { direction = 1.0f; }
		}

		// A direction set this frame overrides keys, gamepad buttons and screen touch, and it is
		// used once only, then reset so it does not carry into later frames.
		if ( moveDirThisFrame.sqrMagnitude > 0.001f )
		{
			// Touch input: horizontal only
			direction = moveDirThisFrame.x;
			moveDirThisFrame = Vector2.zero;
		}

		Vector3 currentPos = transform.position;
		// Normalizing makes speed independent of axis magnitude; a zero direction normalizes to
		// zero, so the player stays put.
		Vector3	newPos     = currentPos + new Vector3( direction, 0, 0 ).normalized * Constants.Elapsed * Constants.ItansShoppe.MoveSpeed;

		// Stepping past either edge leaves the scene instead of moving; the position is not
		// updated on that frame.
		if ( newPos.x < leftMostPosition )
		{
			shoppe.Exit( World.Interfaces.ETeleportDestinations.PokemonGround );
			return;
		}
		else if ( newPos.x > rightMostPosition )
		{
			shoppe.Exit( World.Interfaces.ETeleportDestinations.SpecialRoom );
			return;
		}

		// Update position in scene
		transform.position = newPos;

		if ( direction < 0 )	{ sprite.Play( currentAnimation = "Left" ); }
		else if ( direction > 0 )	{ sprite.Play( currentAnimation = "Right" ); }
		else if ( currentAnimation != "IdleRight" && currentAnimation != "IdleLeft" )		{ sprite.Play( "Idle" ); }
	}

	/// <summary>
	///		Forces the character to idle
	/// </summary>
	public void ForceIdle()
	{
		sprite.Play( "Idle" );
	}

	/// <summary>
	///		Plays the correct sound when moving across the floor
	/// </summary>
	public void LateUpdate()
	{
		if ( currentAnimation == "Left" || currentAnimation == "Right" )
		{
			int currentFrame = sprite.GetAnimation( currentAnimation ).CurrentFrame;

			// Play sound on step frames
			if ( ( previousFrame != 6 && currentFrame == 6 ) || ( previousFrame != 13 && currentFrame == 13 ) )
			{
				Services.AudioManager.PlayOneShot( _woodStepSounds, AudioManager.AudioLayer.World );
			}

			previousFrame = currentFrame;
		}
		else if ( currentAnimation == "IdleLeft" || currentAnimation == "IdleRight" )
		{
			// The stop sound plays only on the first update after a walk animation is replaced by
			// a directional idle.
			if ( previousAnimation == "Left" || previousAnimation == "Right" )
			{
				// Play a step sound since we just stopped moving
				Services.AudioManager.PlayOneShot( _woodStepSounds, AudioManager.AudioLayer.World );
			}
		}

		previousAnimation = currentAnimation;
	}

	/// <summary>
	///		Drops all tools the player does not have
	/// </summary>
	public void DropTools()
	{
		if ( Profile.ActiveProfile.LostFireSword )
		{
			Services.CoroutineManager.StartCoroutine( DoDrop( _fireSword ) );
		}

		if ( Profile.ActiveProfile.LostPortalWand )
		{
			Services.CoroutineManager.StartCoroutine( DoDrop( _portalWand ) );
		}

		if ( Profile.ActiveProfile.LostIceWand )
		{
			Services.CoroutineManager.StartCoroutine( DoDrop( _iceWand ) );
		}
	}

	// Drops the given sprite
	IEnumerator DoDrop( PackedSprite sprite )
	{
		sprite.transform.position = _packedSprite.transform.position;
		sprite.renderer.enabled   = true;

		Vector3 startP = new Vector3( sprite.transform.position.x, sprite.transform.position.y, -8.9f );
		// The landing x is random across the floor and y is fixed at -3.0; z stays at -8.9 along
		// the whole path.
		Vector3 endP   = new Vector3( Misc.LinearStep( -2.285591f, 4.694094f,  (float) random.NextDouble() ), -3.0f, -8.9f );
		// The control point sits halfway between start and landing x with a random height, giving
		// an arc.
		Vector3 midP   = new Vector3( Misc.LinearStep( startP.x, endP.x, 0.5f ),
									  Misc.LinearStep( 1.4922147f, 3.4922147f, (float) random.NextDouble() ),
									  -8.9f );

		float counter = 0.0f;
		float time    = 2.2f;

		// Adds two extra turns in the same sign, so the total spin rate is between 720 and 1080
		// degrees per second either way.
		float rotation = Misc.LinearStep( -360f, 360f, (float) random.NextDouble() );
		if ( rotation >= 0.0f )
		{
			rotation += 720.0f;
		}
		else
		{
			rotation -= 720.0f;
		}

		// counter is advanced before use, so the last frame may evaluate the curve with a fraction
		// slightly above 1.
		while ( counter < time )
		{
			counter += Constants.Elapsed;
			float fraction = counter / time;

			sprite.transform.position = Misc.QuadraticBezierCurve( startP, midP, endP, fraction );
			sprite.transform.Rotate( new Vector3( 0, 0, 1 ), rotation * Constants.Elapsed );

			yield return null;
		}
	}

	private void GUI_BuyAccept()
	{
		shoppe.ClickedAccept = true;
	}

	private void GUI_BuyDecline()
	{
		shoppe.ClickedDecline = true;
	}
}
