/*
 * Flies a spinning coin sprite from where it spawned to the HUD coin counter along a quadratic
 * Bezier curve. Initialize must run first; until then Update does nothing, and it also waits while
 * the default update layer is paused. On arrival the coin makes the HUD counter jump and destroys
 * itself.
 */
using UnityEngine;
using Core;
using Core.Utility;

class Coin : MonoBehaviour
{
	public const int CoinWorth = 5;
	
	private bool isInitialized = false;
	private bool destroying = false;
	
	private float counter;
	private float time;
	private SpriteAnimation spriteAnimation;
	private Vector2 randomCurve = Vector2.zero;
	private Vector2 randomHUD = Vector2.zero;

	public Vector2 SourcePosition
	{
		get
		{
			return _sourcePosition;
		}
		set
		{
			// The stored value is shifted by (0.5, -0.4) plus a random offset of up to 0.2 from
			// the position given.
			_sourcePosition = value + new Vector2(0.5f, -0.4f) + UnityEngine.Random.insideUnitCircle * 0.2f;
		}
	}
	
	public bool DownCurve { get; set; }

	public void Initialize(Vector2 sourcePosition, float time)
	{
		randomCurve = UnityEngine.Random.insideUnitCircle * 0.5f;
		randomHUD = UnityEngine.Random.insideUnitCircle * 0.25f;
		
		spriteAnimation = Services.AnimationManager.CreateAnimation("Coin", transform);
		spriteAnimation.Play("Spin");
		SourcePosition = sourcePosition;
		this.time = time;
		counter = 0;
		isInitialized = true;
	}
	
    private static readonly Vector3 baseScale = Vector3.one * 0.5f;
     
	private Vector2 _sourcePosition;
	
	private void Update()
	{
		if (!isInitialized || destroying || UpdateManager.GetPause(UpdateLayer.Default))
			return;
		
		var dest = Services.HUD.CoinPosition + randomHUD;
		// DownCurve puts the control point level with the source, so the coin first moves sideways
		// and then turns toward the HUD; otherwise it moves vertically first.
		var control = (DownCurve ? new Vector2(dest.x, SourcePosition.y) : new Vector2(SourcePosition.x, dest.y)) + randomCurve;
			
		counter += Time.deltaTime;
		
		float t = Core.Utility.Misc.SmoothStep(counter / time);
        var position3D = (Vector3)Core.Utility.Misc.QuadraticBezierCurve(SourcePosition, control, dest, t);

		var depthDiff = Services.HUD.CoinDepth - SourcePosition.y;
		// Depth moves from the source's y toward the HUD coin depth as t advances.
		position3D.z = SourcePosition.y + depthDiff*t;
		transform.position = position3D;
		// Scale grows from 0.5 by t*0.5, so it is 0.75 at t = 0.5.
		transform.localScale = baseScale + Vector3.one * (t*0.5f);
		
		if (counter > time)
		{
			Services.HUD.CoinJump();
			UnityEngine.Object.Destroy(gameObject);
			// Destroy takes effect at the end of the frame, so this flag stops further updates
			// until then.
			destroying = true;
		}
	}
}
