/*
 * Pins its transform to a corner of a camera's view, in edit mode as well as in play. Start finds
 * a camera if asked, and Setup snaps the position and records the screen size, anchor and
 * orthographic size. Update repeats Setup whenever any of these values changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiAnchor : MonoBehaviour {
	public enum Anchor { Top, Bottom, Left, Right }
	
	
	[SerializeField] private Anchor _anchor;
	[SerializeField] private Camera _cam;
	[SerializeField] private bool _findDefaultCam;
	
	private int oldX, oldY;
	private float oldSize;
	private Anchor oldAnchor;
	
	private void Start()
	{
		if (_cam == null && _findDefaultCam) {
			_cam = FindObjectOfType(typeof(Camera)) as Camera;
		}
	
		Setup();
	}
	
	private static void SetupAnchor(Transform trans, Anchor anchor, Camera cam)
	{
		float z = trans.position.z;
		Vector3 P = new Vector3(0, 1, z);
		// Left and Bottom both map to the bottom-left viewport corner; z is restored afterward, so
		// only x and y move.
		switch (anchor) {
			case Anchor.Top:
				P = new Vector3(0, 1, z); // top left
				break;
			case Anchor.Bottom:
				P = new Vector3(0, 0, z); // bottom left
				break;
			case Anchor.Left:
				P = new Vector3(0, 0, z); // bottom left
				break;
			case Anchor.Right:
				P = new Vector3(1, 0, z); // bottom right
				break;
		}
		P = cam.ViewportToWorldPoint(P);
		P.z = z;
		trans.position = P;
		
	}
	
	private void Setup()
	{
		if (_cam != null)
		{
			oldX = Screen.width;
			oldY = Screen.height;
			oldAnchor = _anchor;
			oldSize = _cam.orthographicSize;
			SetupAnchor(transform, _anchor, _cam);
		}
	}
	
	private void Update()
	{
		if (_cam != null)
		{
			if (oldX != Screen.width || oldY != Screen.height || oldAnchor != _anchor || _cam.orthographicSize != oldSize) {
				Setup();
				return;
			}
		}
	}
	
}
