/*
 * Fits the attached camera's viewport to a designed aspect ratio. Start records the viewport rect
 * set in the inspector, and SetupScale rebuilds the camera rect from that saved rect. Update
 * reruns SetupScale whenever the scale, the center offset or the screen size changes.
 */
using UnityEngine;

public class CameraScaler : MonoBehaviour
{
	private Camera realCam;

	private Rect baseRect;

	private Vector2 oldCenterOff;

	private Vector3 oldPos;

	private int oldScreenX;

	private int oldScreenY;

	[SerializeField]
	private float _scale = 1f;

	[SerializeField]
	private Vector2 _centerOff = Vector2.zero;

	[SerializeField]
	private Vector2 _originalAspect = Vector2.one;

	private float aspect = 1f;

	private float oldScale = 1f;

	private void Start()
	{
		aspect = _originalAspect.x / _originalAspect.y;
		realCam = base.camera;
		baseRect = realCam.rect;
		SetupScale();
	}

	private void SetupScale()
	{
		float screenAspect = (float)Screen.width / Screen.height;
		oldScreenX = Screen.width;
		oldScreenY = Screen.height;
		Rect rect = baseRect;
		Vector2 center = rect.center;
		rect.width *= _scale;
		// Height shrinks by the ratio of screen aspect to designed aspect. Example: a 1.5 screen
		// against a 16x9 design (about 1.78) gives a ratio of 0.84375, so a full-screen rect
		// becomes 0.84375 high.
		rect.height *= _scale * (screenAspect / aspect);
		// Lowering the center by half the lost height keeps the bottom edge in place. In the
		// example the center drops 0.078 to 0.421875, so the rect runs from 0 to 0.84375.
		center.y -= (1f - screenAspect / aspect) * 0.5f;
		rect.center = center + _centerOff;
		realCam.rect = rect;
		oldScale = _scale;
		oldCenterOff = _centerOff;
	}

	private void Update()
	{
		// Offset changes whose squared length is at most 1E-06 are ignored, so moves of about
		// 0.001 or less do not trigger a rebuild.
		if (_scale != oldScale || (oldCenterOff - _centerOff).sqrMagnitude > 1E-06f || oldScreenX != Screen.width || oldScreenY != Screen.height)
		{
			SetupScale();
		}
	}
}
