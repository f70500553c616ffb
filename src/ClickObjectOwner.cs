/*
 * Owns the clickable children under one GameObject and routes touch presses to them. VerifyInput
 * runs in Awake and from ClickMultiButton. It makes sure an input manager exists, resolves a
 * camera and reports whether the platform has touch. Enable and Disable bind or unbind
 * GotMouseEvent. That handler casts a ray from the HUD camera, and the first active child
 * ClickableObject that reports a hit consumes the press.
 */
using UnityEngine;
using Input;

public class ClickObjectOwner : MonoBehaviour
{
	[SerializeField] private int _prio;
	[SerializeField] private Camera _hudCamera;
	[SerializeField] private string _cameraName;
	[SerializeField] private Input.Layer _layer = Input.Layer.GUI;
	
	public int Prio { get { return _prio; } }
	public Input.Layer Layer { get { return _layer; } }
	
	private void Awake()
	{
		VerifyInput();
	}
	
	private void OnDestroy()
	{
		if (Manager.IsValid) {
			Manager.UnbindMouse(GotMouseEvent);
		}
	}
	
	public void Enable()
	{
		if (Platform.HasTouch)
		{
			Manager.BindMouse(GotMouseEvent, _layer, _prio);
		}
	}
	
	public void Disable()
	{
		if (Platform.HasTouch)
		{
			Manager.UnbindMouse(GotMouseEvent);
		}
	}
	
	public static ClickObjectOwner GetForTransform(Transform t)
	{
		// The search starts at the parent, so an owner on t itself is not returned; null if no
		// ancestor has one.
		for (var iter = t.parent; iter != null; iter = iter.parent) {
			var obj = iter.GetComponent<ClickObjectOwner>();
			if (obj != null)
				return obj;
		}
		return null;
	}
	
	public Ray GetScreenRay(Vector2 P)
	{
		return _hudCamera.ScreenPointToRay(P);
	}
	
	public bool VerifyInput()
	{
		if (Platform.HasTouch)
		{	
			if (!Manager.IsValid)
			{
				gameObject.AddComponent<Manager>();
			}
			
			if (_hudCamera == null)
			{
				if (_cameraName != null)
				{
					var newObj = GameObject.Find(_cameraName);
					if (newObj != null)
						_hudCamera = newObj.GetComponent<Camera>();
				}
				
				// Falls back to the first Camera found in the scene when no object by that name
				// has one.
				if (_hudCamera == null)
					_hudCamera = FindObjectOfType(typeof(Camera)) as Camera;
			}
			
			return true;
		}
		else
		{
			return false;
		}
	}

	private bool GotMouseEvent(MouseMode mode, Vector2 P)
	{
		if (mode == MouseMode.Press)
		{
			ClickableObject[] clickable = GetComponentsInChildren<ClickableObject>(false);
			var ray = _hudCamera.ScreenPointToRay(P);
			foreach (ClickableObject click in clickable)
			{
				if (click.TestClick(ray))
					return true;
			}
		}
		return false;
	}
}
