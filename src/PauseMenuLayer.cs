/*
 * Shows one page of the pause menu and moves a selection over its items on an X/Y grid. Awake
 * collects the page's objects, and Begin and End bracket each showing, pushing or popping OnBack.
 * Tick reads the stick each frame, steps the selection and runs the selected item's command on
 * accept. Horizontal input with no item beside the current one adjusts that item's value instead.
 */
using UnityEngine;
using Core;
using Core.Utility;

public class PauseMenuLayer : MonoBehaviour {
	/// <summary>
	/// Values index PauseMenuController's layers array; _NUM is both the count and the closed
	/// state.
	/// </summary>
	public enum Layer {
		Start = 0,
		Options,
		_NUM
	}

	PauseMenuObject[] layerObjects;
	
	[SerializeField]
	PauseMenuSelectable currentSelectable;

	[SerializeField]
	private string _escapeCommand;
	
	void Awake() {
		// Collected while the children are still active, since GetComponentsInChildren skips
		// inactive objects by default; they are deactivated only afterwards.
		layerObjects = GetComponentsInChildren<PauseMenuObject>();
		for(int i = 0; i < transform.GetChildCount(); i++) {
			transform.GetChild(i).gameObject.SetActiveRecursively(false);
		}
	}

	void OnDestroy() {
		BackButton.PopBackAction(OnBack);
	}

	public int X {
		get {
			return currentSelectable.X;
		}
		// Moves to the item at (value, Y) if there is one. Otherwise a step right calls Increase
		// and a step left calls Decrease on the current item, so right on an item whose command is
		// "sound" adds 0.1 to the sound multiplier.
		set {
			PauseMenuSelectable search = IsThereSelectableAt(value, currentSelectable.Y);
			if(search != null) {
				if(currentSelectable != null) {
					currentSelectable.Unselect();
				}
				currentSelectable = search;
				search.Select();
				MenuSounds.Play(MenuSounds.BrowseSound, AudioManager.Listener.camera);
				waitForNeutral = true;
			} else if(currentSelectable != null) {
				if(value - X > 0) {
					currentSelectable.Increase();
					waitForNeutral = true;
				} else {
					currentSelectable.Decrease();
					waitForNeutral = true;
				}
			}
		}
	}

	public int Y {
		get {
			return currentSelectable.Y;
		}
		set {
			PauseMenuSelectable search = IsThereSelectableAt(currentSelectable.X, value);
			if(search != null) {
				if(currentSelectable != null) {
					currentSelectable.Unselect();
				}
				currentSelectable = search;
				search.Select();
				MenuSounds.Play(MenuSounds.BrowseSound, AudioManager.Listener.camera);
				waitForNeutral = true;
			}
		}
	}

	/// <summary>
	/// Linear search over the collected objects; with duplicate coordinates, the first match wins.
	/// </summary>
	PauseMenuSelectable IsThereSelectableAt(int x, int y) {
		foreach(PauseMenuObject obj in layerObjects) {
			PauseMenuSelectable sel = obj as PauseMenuSelectable;
			if(sel != null) {
				if(sel.X == x && sel.Y == y) {
					return sel;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Set after every step. Tick clears it only once all inputs are back inside ±0.3, and on the
	/// joystick branch buttons 8 to 11 are also released, so holding a direction gives a single
	/// step.
	/// </summary>
	bool waitForNeutral = false;
	public void Begin(PauseMenuController controller) {
		foreach(PauseMenuObject obj in layerObjects) {
			PauseMenuSelectable sel = obj as PauseMenuSelectable;
			if(sel != null) {
				// Items that the controller's rule disables are deactivated and skip Begin.
				if(controller.CheckSelectableForDisable(sel)) {
					Misc.SetActiveRecursively(sel.gameObject, false);
				} else {
					obj.Begin();
				}
			} else {
				obj.Begin();
			}
		}
		currentSelectable.Select();
		BackButton.PushBackAction(OnBack);
	}

	public void Tick() {
		if(!waitForNeutral) {
			// Only one step per tick, checked in this order; when Platform.IsOuya is true outside
			// the editor, joystick 1 axes and buttons 8 to 11 are read instead.
			if(!Platform.IsOuya || Application.isEditor) {
				if(UnityEngine.Input.GetAxisRaw("Horizontal") < -0.3f) {
					X--;
				} else if(UnityEngine.Input.GetAxisRaw("Horizontal") > 0.3f) {
					X++;
				} else if(UnityEngine.Input.GetAxisRaw("Vertical") < -0.3f) {
					Y--;
				} else if(UnityEngine.Input.GetAxisRaw("Vertical") > 0.3f) {
					Y++;
				}
			} else {
				if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 1") < -0.3f) {
					X--;
				} else if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 1") > 0.3f) {
					X++;
				} else if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 2") < -0.3f) {
					Y--;
				} else if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 2") > 0.3f) {
					Y++;
				} else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button8)) {
					Y++;
				} else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button9)) {
					Y--;
				} else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button10)) {
					X--;
				} else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button11)) {
					X++;
				}
			}
		} else {
			if(!Platform.IsOuya || Application.isEditor) {
				if(Mathf.Abs(UnityEngine.Input.GetAxisRaw("Horizontal")) <= 0.3f && Mathf.Abs(UnityEngine.Input.GetAxisRaw("Vertical")) <= 0.3f) {
					waitForNeutral = false;
				}
			} else {
				if(Mathf.Abs(UnityEngine.Input.GetAxisRaw("Joy1 Axis 1")) <= 0.3f && Mathf.Abs(UnityEngine.Input.GetAxisRaw("Joy1 Axis 2")) <= 0.3f
				&& !UnityEngine.Input.GetKey(KeyCode.Joystick1Button8) && !UnityEngine.Input.GetKey(KeyCode.Joystick1Button9)
				&& !UnityEngine.Input.GetKey(KeyCode.Joystick1Button10) && !UnityEngine.Input.GetKey(KeyCode.Joystick1Button11)) {
					waitForNeutral = false;
				}
			}
		}

		// Accept is checked even while waiting for neutral.
		if(UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetButtonDown("Attack")) {
			currentSelectable.Function();
		}
		foreach(PauseMenuObject obj in layerObjects) {
			obj.Tick();
		}
	}

	public void OnBack() {
		if(!string.IsNullOrEmpty(_escapeCommand)) {
			PauseMenuController.RunCommand(_escapeCommand);
			MenuSounds.Play(MenuSounds.BackSound, AudioManager.Listener.camera);
		}
	}
	
	public void Escape() {
		if(_escapeCommand != null) {
			PauseMenuController.RunCommand(_escapeCommand);
			MenuSounds.Play(MenuSounds.BackSound, AudioManager.Listener.camera);
		}
	}

	public void End() {
		BackButton.PopBackAction(OnBack);
		foreach(PauseMenuObject obj in layerObjects) {
			obj.End();
		}
	}
}
