/*
 * Makes a button that fires only when every button in its group is held down at the same time.
 * Awake links the group from every side, finds the ClickObjectOwner among its ancestors and, on
 * touch platforms, binds GotMouseEvent to the input manager. A press that hits the collider marks
 * the button as pressed and then checks its partners. A release anywhere clears the flag. Once all
 * are pressed, a menu selectable on the same object runs its Function; otherwise a message is sent
 * to the target.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using Input;

public class ClickMultiButton : MonoBehaviour
{
	[SerializeField] private List<ClickMultiButton> _otherBtns;
	[SerializeField] private string _message;
	[SerializeField] private GameObject _target;

	private Collider col;
	private ClickObjectOwner clickOwner;
	private IMenuSelectable menuObj;
	private bool isPressed = false;
	
	private void Awake()
	{
		menuObj = GetComponent<MainMenuSelectable>();
		if (menuObj == null) {
			menuObj = GetComponent<PauseMenuSelectable>();
		}
		
		// Adds this button and the other partners to each partner's list, so a group wired from one
		// side works from every side, and duplicates are skipped.
		foreach(ClickMultiButton btn in _otherBtns)
		{
			if (btn == null)
				continue;
			if (btn._otherBtns == null)
				btn._otherBtns = new List<ClickMultiButton>();
			if (!btn._otherBtns.Contains(this))
				btn._otherBtns.Add(this);
			foreach(ClickMultiButton other in _otherBtns)
			{
				if (other != null && other != btn && !btn._otherBtns.Contains(other))
					btn._otherBtns.Add(other);
			}
		}
		
		col = GetComponent<Collider>();
		clickOwner = ClickObjectOwner.GetForTransform(transform);
		
		if (clickOwner.VerifyInput())
		{			
			// Bound on the owner's layer at one below the owner's priority; OnDestroy unbinds it.
			Manager.BindMouse(GotMouseEvent, clickOwner.Layer, clickOwner.Prio - 1);
		}
	}
	
	private void OnDestroy()
	{
		Manager.UnbindMouse(GotMouseEvent);
	}
	
	private void SendMessage()
	{
		if (menuObj != null) {
			menuObj.Function();
		} else {
			if (_target == null)
				_target = this.gameObject;
			// Sends the button's own GameObject as the argument, and DontRequireReceiver keeps a
			// missing method silent.
			_target.SendMessage(_message, this.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	private void WasPressed()
	{
		isPressed = true;
		
		foreach(ClickMultiButton btn in _otherBtns)
		{
			if (btn == null)
				continue;
			// Any partner still up ends the check, so only the last button in the group to go down
			// sends; with A, B and C, holding A and B and then pressing C fires from C.
			if (!btn.isPressed)
				return;
		}
		
		SendMessage();
	}
	
	private void WasUnpressed()
	{
		isPressed = false;
	}
	
	private bool GotMouseEvent(MouseMode mode, Vector2 P)
	{
		if (mode == MouseMode.Press)
		{
			var ray = clickOwner.GetScreenRay(P);
			
			RaycastHit hit;
			
			if (col.Raycast(ray, out hit, 10000))
			{
				WasPressed();
				return true;
			}
		}
		else if (mode == MouseMode.Release)
		{
			// A release clears the flag with no hit test, so lifting anywhere resets the button.
			WasUnpressed();
			return true;
		}
			
		return false;
	}
}
