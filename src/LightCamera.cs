/*
 * Renders the play screen into its own texture, which tracks the HUD camera's resolution and feeds
 * the post-process overlay. Initialize subscribes to HUDCamera.AspectRatioChanged and calls the
 * handler once, so the texture exists before any change. This requires the HUD camera's
 * RenderTexture to have been built already.
 */
using Core;
using UnityEngine;

/// <summary>
/// Renders the Play Screen.
/// </summary>
[RequireComponent(typeof(Camera))]
public class LightCamera : MonoBehaviour, IUpdatable
{
	public int UpdateOrder { get { return Constants.UpdateOrder.WorldCamera; } }
	public int StartOrder { get { return Constants.StartupOrder.WorldCamera; } }

	/// <summary>
	/// Gets the render texture to which the PlayScreen is being rendered.
	/// </summary>
	public RenderTexture Texture { get { return camera.targetTexture; } }
	
	[SerializeField] private HUDCamera _hudCamera;

	private void Awake()
	{
		UpdateManager.Add(this, UpdateLayer.Default);
	}
	
	public void Initialize()
	{
		_hudCamera.AspectRatioChanged += AspectRatioChanged;
		
		AspectRatioChanged(_hudCamera);
	}

	public void Cleanup()
	{}
	
	public void Tick()
	{}
	
	public void LateTick()
	{}
	
	private void AspectRatioChanged(HUDCamera obj)
	{
		camera.aspect = _hudCamera.CameraAspectRatio;
		
		// The new texture copies the HUD texture's width, height, depth and format, so both share
		// one resolution.
		camera.targetTexture = new RenderTexture(_hudCamera.RenderTexture.width, _hudCamera.RenderTexture.height, _hudCamera.RenderTexture.depth, _hudCamera.RenderTexture.format);
		camera.targetTexture.wrapMode = TextureWrapMode.Repeat;
		camera.targetTexture.Create();
		
		Services.PostProcessCamera.Overlay.Texture = camera.targetTexture;
		// Start (0, 1) and end (1, 0) make the overlay's v coordinate run from 1 to 0.
		Services.PostProcessCamera.Overlay.TexCoordStart = new Vector2(0, 1);
		Services.PostProcessCamera.Overlay.TexCoordEnd = new Vector2(1, 0);
	}
}
