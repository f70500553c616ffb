/*
 * Menu entry placed on a grid by X and Y that forwards its command string to MainMenuController
 * for activation and for increase, decrease and percent input. Selection plays child PackedSprite
 * animations and, without touch, enlarges the entry and shifts it on z; unselecting pauses the
 * animations and restores the start pose. Begin must run before Select or Unselect, since it
 * collects the sprites and records the start position.
 */
using UnityEngine;
using Core;

public class MainMenuSelectable : MonoBehaviour, IMenuSelectable {

	[SerializeField]
	private int _x;

	[SerializeField]
	private int _y;

	[SerializeField]
	private string _command;

	[SerializeField]
	private DisableMode _disableMode;

	[SerializeField]
	private bool _reverseDisable;

	[SerializeField]
	private bool _isBack;

	public enum DisableMode {

		None,
		IfNoCards,
		IfNoGallery,
		IfNoTimes,
		IfOuya,
		IfNoLeaderboards,
		IfNoTouchControl,
		IfTouch,
		IfNotAndroid,
		IfAndroidSignedIn,
		IfIPadSignedIn,
		IfAnySignedIn,
		IfTouchControl,
		IfNoDebug,

	}

	private Vector3 startPosition;
	private Vector3 startScale;

	private PackedSprite[] sprites;

	public int X {
		get { return _x; }
	}

	public int Y {
		get { return _y; }
	}

	public bool IsBack {
		get { return _isBack; }
	}


	private void Awake() {

		startScale = transform.localScale;
	}

	/// <summary>
	/// Playing animation 0 just before Unselect pauses them leaves every sprite paused on that
	/// animation.
	/// </summary>
	public void Begin() {

		startPosition = transform.localPosition;
		sprites = gameObject.GetComponentsInChildren<PackedSprite>();


		foreach (var sprite in sprites) {

			sprite.PlayAnim(0);
		}

		Unselect();
	}

	public void Tick() {
	}

	public void End() {

		transform.localPosition = startPosition;
	}

	public void Select() {

		foreach (var sprite in sprites) {

			sprite.PlayAnim(0);
		}

		if (!Platform.HasTouch) {
			// Scale grows by 25% from the Awake scale, so (2, 2, 1) becomes (2.5, 2.5, 1.25), and
			// z shifts by -0.2 from the start position.
			transform.localScale = new Vector3(1.25f * startScale.x, 1.25f * startScale.y, 1.25f * startScale.z);
			transform.localPosition = startPosition + new Vector3(0, 0, -.2f);
		}
	}

	public void Unselect() {

		foreach (var sprite in sprites) {

			sprite.PauseAnim();
		}

		transform.localScale = new Vector3(1 * startScale.x, 1 * startScale.y, 1 * startScale.z);
		transform.localPosition = startPosition;
	}

	public void Function() {

		MainMenuController.RunCommand(_command, gameObject);
	}

	public void Increase() {

		MainMenuController.Increase(_command);
	}

	public void Decrease() {

		MainMenuController.Decrease(_command);
	}

	public void SetPercent(float p) {

		MainMenuController.SetPercent(_command, p);
	}

	public DisableMode Disable {
		get { return _disableMode; }
	}

	public bool ReverseDisable {
		get { return _reverseDisable; }
	}
}
