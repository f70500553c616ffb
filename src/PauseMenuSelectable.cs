/*
 * A grid-placed pause menu item that passes its _command text to PauseMenuController and shows an
 * optional child named Selector as its highlight.
 */
using UnityEngine;
using Core.Utility;

public class PauseMenuSelectable : PauseMenuObject, IMenuSelectable {
	[SerializeField]
	private int _x = 0;
	public int X {
		get {
			return _x;
		}
	}
	
	[SerializeField]
	private int _y = 0;
	public int Y {
		get {
			return _y;
		}
	}
	
	[SerializeField]
	private MainMenuSelectable.DisableMode _disableMode;
	public MainMenuSelectable.DisableMode DisableMode {
		get {
			return _disableMode;
		}
	}
	
	public string _command;

	GameObject selector = null;

	public override void Begin() {
		// Looked up on every Begin; without it, Select and Unselect do nothing.
		Transform tmp = transform.FindChild("Selector");
		if(tmp != null) {
			selector = tmp.gameObject;
		}
		Unselect();
	}
	
	public override void Tick() {
	}

	public override void End() {
	}

	public void Select() {
		if(selector != null) {
			// The highlight stays hidden on touch platforms.
			Misc.SetActiveRecursively(selector, !Platform.HasTouch);
		}
	}
	
	public void Unselect() {
		if(selector != null) {
			Misc.SetActiveRecursively(selector, false);
		}
	}

	public void Function() {
		PauseMenuController.RunCommand(_command);
	}

	/// <summary>
	/// Increase and Decrease step the setting by 0.1; SetPercent sets it outright.
	/// </summary>
	public void Increase() {
		PauseMenuController.Increase(_command);
	}

	public void Decrease() {
		PauseMenuController.Decrease(_command);
	}

	public void SetPercent(float p) {
		PauseMenuController.SetPercent(_command, p);
	}
}
