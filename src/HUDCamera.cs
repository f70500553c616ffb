/*
 * Builds the HUD render texture and keeps it matched to the screen shape, and shows the active
 * profile's play time. Awake hides the time display and registers with the update manager.
 * Initialize builds the texture and applies the profile's display setting. Update rebuilds the
 * texture whenever the screen aspect drifts more than 0.01 from the stored value.
 * ResolutionChanged then raises AspectRatioChanged so listeners such as LightCamera can recreate
 * their own textures.
 */
using System;
using UnityEngine;
using Core;

[RequireComponent(typeof(Camera))]
public class HUDCamera : MonoBehaviour, IUpdatable
{
	public event Action<HUDCamera> AspectRatioChanged;
	
	[SerializeField] private Transform _renderPlane;
	[SerializeField] private TextMesh _timeDisplayer;
	[SerializeField] private Camera _postProcessCamera;
	
	private Material screenMat;
	private int prevSec;

    /// <summary>
    /// Gets the render texture to which the PlayScreen is being rendered.
    /// </summary>
    public RenderTexture RenderTexture { get; private set; }

    /// <summary>
    /// Gets the aspect ratio of the screen resolution.
    /// </summary>
    public float ScreenAspectRatio { get; private set; }

    /// <summary>
    /// Gets the aspect ratio of the render texture.
    /// </summary>
    public float CameraAspectRatio { get; private set; }

    /// <summary>
    /// Gets the aspect ratio.
    /// </summary>
    public AspectRatios AspectRatio { get; private set; }
	
	public int UpdateOrder { get { return Constants.UpdateOrder.HUDCamera; } }
	public int StartOrder { get { return Constants.StartupOrder.HUDCamera; } }

	public bool TimeDisplayer
	{
		get
		{
			// Visibility applies to the text mesh's parent, so the whole time panel is shown or
			// hidden together.
			return ((Component)_timeDisplayer.transform.parent).gameObject.active;
		}
		set
		{
			((Component)_timeDisplayer.transform.parent).gameObject.SetActiveRecursively(value);
		}
	}
	
	private void Awake()
	{
		TimeDisplayer = false;
		
		UpdateManager.Add(this, UpdateLayer.Default);
	}
	
	public void Initialize()
	{
		ResolutionChanged();

		TimeDisplayer = Services.ProfileManager.GlobalProfile.DisplayTime;
	}

	public void Cleanup()
	{
		if (screenMat != null)
			Destroy(screenMat);
	}
	
	public void Tick()
	{}
	
	public void LateTick()
	{}
	
	private void Update()
	{
		if (Math.Abs((float)Screen.width / (float)Screen.height - ScreenAspectRatio) > 0.01f)
			ResolutionChanged();
		
		if (Services.ProfileManager != null)
		{
			var profile = Services.ProfileManager.ActiveProfile;
			int curSec = (int)profile.SecondsPlayed;
			// The text is rebuilt only when the whole-second count is above prevSec; a play time
			// of a day or more shows a fixed string instead of letting the hours run past 23.
			if (curSec > prevSec)
			{
				var time = TimeSpan.FromSeconds(curSec);
				if (time.Days > 0) {
					_timeDisplayer.text = "23:59:99";
				} else {
					_timeDisplayer.text = string.Format("{0}:{1}:{2}",
						time.Hours.ToString("00"), time.Minutes.ToString("00"), time.Seconds.ToString("00"));
				}
			}
		}
	}

	private void ResolutionChanged()
	{
		int width, height;
		GetResolution(out width, out height);

		// If there is an existing render texture, release it.
		if (RenderTexture != null)
			RenderTexture.Release();
		RenderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);

		// Calculate aspect ratios.
		CameraAspectRatio = (float) width/height;
		ScreenAspectRatio = (float) Screen.width/Screen.height;

		// A 16:9 screen gets size 0.5; a 4:3 screen gets (1.778/1.333)*0.5, about 0.667, so
		// narrower screens see more vertically.
		camera.orthographicSize = (16f/9f)/ScreenAspectRatio * 0.5f;
		_postProcessCamera.rect = camera.rect;
		// The plane's x scale follows the texture aspect, e.g. 1280/720 gives about 0.178.
		_renderPlane.localScale = new Vector3(CameraAspectRatio * 0.1f, 0.1f, 0.1f);

		if (AspectRatioChanged != null)
			AspectRatioChanged(this);
	}

	private void GetResolution(out int width, out int height)
	{
		if (Platform.IsOuya)
			height = 576;
		else
			height = 720;

		// With this ratio, a height of 720 gives 1280 and 576 gives 1024, both exact multiples of
		// 8 and both classed as R16_9.
		float aspectRatio = 16f / 9;

		if (Math.Abs(aspectRatio - 5f / 4) < .05f)
		{
			// Force width.
			width = 904;
		}
		else
		{
			// Calculate closest width divisible by 8. Means custom aspect ratios have predictable resolutions.
			int closest = (int) (height * aspectRatio);

			// A remainder of 0 to 2 rounds down and 6 or 7 rounds up, so 1282 and 1278 both become
			// 1280; a remainder of 3 to 5 is logged and used unchanged.
			int remainder = closest % 8;

			if (remainder <= 2)
				width = closest - remainder;
			else if (remainder >= 6)
				width = closest + (8 - remainder);
			else
			{
				Debug.LogError(String.Format("{0} is not close to a number divisible by 8. (height {1}, aspectRatio {2})", 
					closest, height, aspectRatio.ToString(Core.Constants.Culture)), this);
				width = closest;
			}
		}

		// Set aspect ratio for other scripts to read.
		if (Math.Abs(aspectRatio - 5f / 4) < .05f)
			AspectRatio = AspectRatios.R5_4;
		else if (Math.Abs(aspectRatio - 4f / 3) < .05f)
			AspectRatio = AspectRatios.R4_3;
		else if (Math.Abs(aspectRatio - 3f / 2) < .05f)
			AspectRatio = AspectRatios.R3_2;
		else if (Math.Abs(aspectRatio - 16f / 10) < .05f)
			AspectRatio = AspectRatios.R16_10;
		else if (Math.Abs(aspectRatio - 16f / 9) < .05f)
			AspectRatio = AspectRatios.R16_9;
		else
			AspectRatio = AspectRatios.R16_10;
	}
}
