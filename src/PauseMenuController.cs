/*
 * Runs the pause menu through one live instance, set in Awake, which every static method relies
 * on. The Layer property switches between PauseMenuLayer pages, ending and hiding the old one
 * before showing and beginning the new; _NUM means closed. While closed, Update polls the pause
 * input and calls Show. While open, it ticks the current page or sends it Escape. Pages call back
 * with text commands through RunCommand, and for values through Increase, Decrease and SetPercent,
 * which route to ChangeValue.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Utility;
public class PauseMenuController : MonoBehaviour {
	[SerializeField]
	private PauseMenuLayer[] layers;

	[SerializeField]
	private CardInfoScreen _cardScreen;

	[SerializeField]
	private ControlHelpScreen _controlHelpScreen;

	[SerializeField]
	private TextMesh _textMesh;

	/// <summary>
	/// _NUM doubles as the closed state, and the other values index layers, so the array needs an
	/// entry per page.
	/// </summary>
	PauseMenuLayer.Layer currentLayer = PauseMenuLayer.Layer._NUM;
	public PauseMenuLayer.Layer Layer {
		get {
			return currentLayer;
		}
		set {
			if(currentLayer != PauseMenuLayer.Layer._NUM) {
				ActualLayer.End();
				Misc.SetActiveRecursively(ActualLayer.gameObject, false);
			} 
			currentLayer = value;
			if(currentLayer != PauseMenuLayer.Layer._NUM) {
				Misc.SetActiveRecursively(ActualLayer.gameObject, true);
				ActualLayer.Begin(this);
			}
		}
	}

	public PauseMenuLayer ActualLayer {
		get {
			// Only valid while a page is open; the Layer setter checks for _NUM before using it.
			return layers[(int)currentLayer];
		}
	}

	static PauseMenuController instance = null;

	/// <summary>
	/// Hide and Reset set this to 0.1 and Update counts it down, so JustLeftPauseMenu is true for
	/// about 0.1 s after the menu closes.
	/// </summary>
	private float leftCounter = 0f;

	public static bool JustLeftPauseMenu {
		get {
			return instance.leftCounter > 0f;
		}
	}
	
	public static bool IsShowing {
		get;
		private set;
	}
	
	/// <summary>
	/// Pausing is allowed only while no id is held; locking an id twice adds it once, and unlocking
	/// an unknown id does nothing.
	/// </summary>
	private static List<string> deactivatePause = new List<string>();
	private static bool CanPause {
		get {
			return deactivatePause.Count == 0;
		}
	}
	
	public static void LockPausing(string id) {
		if(deactivatePause.Contains(id)) {
			return;
		}
		deactivatePause.Add(id);
	}

	public static void UnlockPausing(string id) {
		if(deactivatePause.Contains(id)) {
			deactivatePause.Remove(id);
		}
	}

	private bool SteamOverlayPause {
		get;
		set;
	}

	/// <summary>
	/// Show is pushed as the back action while the menu is closed; Show pushes OnBack above it, and
	/// Hide pops it again.
	/// </summary>
	void Awake() {
		Layer = PauseMenuLayer.Layer._NUM;
		instance = this;
		_cardScreen.Deactivate();
		deactivatePause.Clear();
		BackButton.PushBackAction(Show);
	}
	void OnDestroy() {
		BackButton.PopBackAction(Show);
		BackButton.PopBackAction(OnBack);
	}
	

	public static void Show() {
		// Returns early if the pause layer is already paused, so a second call doesn't push
		// another OnBack.
		if(UpdateManager.GetPause(UpdateLayer.Pause)) {
			return;
		}

		Services.Player.StopFingMoving();

		IsShowing = true;
		Pauser.PauseMenu();
		instance.Layer = PauseMenuLayer.Layer.Start;
		instance._cardScreen.Deactivate();
		Services.HUD.ShowCoinPause();
		BackButton.PushBackAction(instance.OnBack);
	}

	public static void Hide() {
		IsShowing = false;
		instance.Layer = PauseMenuLayer.Layer._NUM;
		instance.leftCounter = 0.1f;
		Pauser.Game();
		Services.HUD.HideCoinPause();
		BackButton.PopBackAction(instance.OnBack);
	}

	/// <summary>
	/// Closes the menu like Hide, then restarts the room two frames later; nothing happens at all
	/// while the player ignores room restarts.
	/// </summary>
	public static void Reset() {
		if(Services.Player.IgnoreRestartRoom) {
			return;
		}

		IsShowing = false;
		instance.Layer = PauseMenuLayer.Layer._NUM;
		instance.leftCounter = 0.1f;
		Pauser.Game();
		Services.HUD.HideCoinPause();
		BackButton.PopBackAction(instance.OnBack);
		Services.CoroutineManager.StartCoroutine(instance.ResetSoon());
	}

	IEnumerator ResetSoon() {
		yield return null;
		yield return null;
		Services.World.RestartRoom();
	}

	/// <summary>
	/// Does nothing without owned cards. The current page is hidden but currentLayer is kept, so
	/// CardsDone can bring it back; cards are shown in ascending index order, starting from the
	/// first.
	/// </summary>
	void ShowCards() {
		List<int> cardList = new List<int>(Services.ProfileManager.ActiveProfile.OwnedCards);
		if(cardList.Count > 0) {
			ActualLayer.End();
			Misc.SetActiveRecursively(ActualLayer.gameObject, false);
			List<CardItem> cardItems = new List<CardItem>();
			cardList.Sort();
			foreach(int i in cardList) {
				cardItems.Add(Services.CardHolder.GetCardForIndex(i));
			}
			_cardScreen.Activate(Services.CardHolder, cardItems[0], cardItems, CardsDone);
		}
	}

	void CardsDone() {
		Misc.SetActiveRecursively(ActualLayer.gameObject, true);
		ActualLayer.Begin(this);
	}

	/// <summary>
	/// While the help screen is active, Update neither ticks nor escapes the hidden page.
	/// </summary>
	void ShowControlHelp() {
		ActualLayer.End();
		Misc.SetActiveRecursively(ActualLayer.gameObject, false);
		_controlHelpScreen.Show(ControlHelpDone);
	}

	void ControlHelpDone() {
		Misc.SetActiveRecursively(ActualLayer.gameObject, true);
		ActualLayer.Begin(this);
	}

	public void OuyaOnPause() {
		Debug.Log("PAAAAAUUUUUSSEEEE!");
		// Uses the same conditions as the closed-menu branch of Update.
		if(!_cardScreen.Active && currentLayer == PauseMenuLayer.Layer._NUM && CanPause) {
			if(Input.Manager.CurrentLayer == Input.Layer.Game) {
				Show();
			}
		}
	}
	
	void Update () {
		if(leftCounter > 0f) {
			leftCounter -= Time.deltaTime;
		}
		if(!_cardScreen.Active) {
			if(currentLayer == PauseMenuLayer.Layer._NUM) {
				if(CanPause && Input.Manager.CurrentLayer == Input.Layer.Game) {
					if(Platform.IsOuya && !Application.isEditor) {
						if(UnityEngine.Input.GetKeyDown(KeyCode.Menu)) {
							Show();
						}
					} else {
						if(UnityEngine.Input.GetButtonDown("Pause") || SteamOverlayPause) {
							Show();
						}
					}

				}
			} else if(!_controlHelpScreen.gameObject.active) {
				// While a page is open, the Pause button sends it Escape instead of a Tick.
				if(Input.Manager.CurrentLayer == Input.Layer.Game && UnityEngine.Input.GetButtonDown("Pause")) {
					layers[(int)currentLayer].Escape();
				} else {
					layers[(int)currentLayer].Tick();
				}
			}
		}

		// Hours excludes whole days; 3725 seconds shows as 01:02:05.
		TimeSpan time = TimeSpan.FromSeconds(Services.ProfileManager.ActiveProfile.SecondsPlayed);
		_textMesh.text = string.Format("{0}:{1}:{2}", time.Hours.ToString("00"), time.Minutes.ToString("00"), time.Seconds.ToString("00"));

		// The overlay request lasts only for the frame it is seen in.
		SteamOverlayPause = false;
	}

	void OnBack() {
		if(currentLayer != PauseMenuLayer.Layer._NUM) {
			layers[(int)currentLayer].Escape();
		}
	}
	
	/// <summary>
	/// True hides the selectable: IfNoTouchControl items vanish unless touch-screen mode is on, and
	/// IfTouchControl items vanish when it is on.
	/// </summary>
	public bool CheckSelectableForDisable(PauseMenuSelectable selectable) {
		MainMenuSelectable.DisableMode condition = selectable.DisableMode;
		if(condition == MainMenuSelectable.DisableMode.IfNoTouchControl && Services.ProfileManager.GlobalProfile.TouchControlMode != GlobalProfile.TouchMode.TouchScreen) {
			return true;
		}
		if(condition == MainMenuSelectable.DisableMode.IfTouchControl && Services.ProfileManager.GlobalProfile.TouchControlMode == GlobalProfile.TouchMode.TouchScreen) {
			return true;
		}
		return false;
	}

	public static void RunCommand(string command) {
		MenuSounds.Play(MenuSounds.ProgressSound, AudioManager.Listener.camera);
		// The first word picks the action; "goto" parses the second word as a Layer name, as in
		// "goto Options". The progress sound plays for every command, unknown ones included.
		string[] splitted = command.Split(' ');
		switch(splitted[0].Trim()) {
		case "buy":
			Hide();
			Pauser.Game();
			break;
		case "goto":
			instance.Layer = (PauseMenuLayer.Layer)Enum.Parse(typeof(PauseMenuLayer.Layer), splitted[1].Trim());
			break;
		case "resume":
			Hide();
			break;
		case "showcards":
			instance.ShowCards();
			break;
		case "controlhelp":
			instance.ShowControlHelp();
			break;
		case "quit":
			IsShowing = false;
			Pauser.Game();
			Services.ProfileManager.SaveActive(true);
			MechaItan.ResetPhase();
			GameObject.Destroy(GameObject.Find("Services"));
			GameObject.Destroy(GameObject.Find("Rendering"));
			GameObject.Destroy(GameObject.Find("Player(Clone)"));
			Application.LoadLevel("Intro05");
			break;
		case "reset":
			Reset();
			break;
		case "time":
			GlobalProfile.Instance.DisplayTime = !GlobalProfile.Instance.DisplayTime;
			Services.HUDCamera.TimeDisplayer = GlobalProfile.Instance.DisplayTime;
			break;
		case "touchmove":
			if(GlobalProfile.Instance.TouchControlMode == GlobalProfile.TouchMode.TouchScreen) {
				GlobalProfile.Instance.TouchControlMode = GlobalProfile.TouchMode.TouchIcons;
			} else {
				GlobalProfile.Instance.TouchControlMode = GlobalProfile.TouchMode.TouchScreen;
			}
			instance.ActualLayer.End();
			// Activating the page recursively brings back any selectables hidden under the old
			// mode, and Begin then hides the ones the new mode disables.
			Misc.SetActiveRecursively(instance.ActualLayer.gameObject, true);
			instance.ActualLayer.Begin(instance);
			break;
		default:
			break;
		}
	}

	static void ChangeValue(string command, float value, bool absolute) {
		string[] splitted = command.Split(' ');

		if(absolute) {
			// Absolute values snap to tenths, so 0.46 becomes 0.5; relative steps of ±0.1 are
			// added unrounded.
			value = Mathf.Round(value * 10f) / 10f;//round to the 0.1
		}

		switch(splitted[0].Trim()) {
		case "sound":
			if(absolute) {
				AudioManager.SoundMultiplier = value;
			} else {
				AudioManager.SoundMultiplier += value;
			}
			break;
		case "music":
			if(absolute) {
				MusicPlayer.MusicMultiplier = value;
			} else {
				MusicPlayer.MusicMultiplier += value;
			}
			break;
		case "dpadscale":
			if(absolute) {
				Services.ProfileManager.GlobalProfile.DPadScale = value;
			} else {
				Services.ProfileManager.GlobalProfile.DPadScale += value;
			}
			break;
		default:
			break;
		}
	}

	public static void Increase(string command) {
		ChangeValue(command, 0.1f, false);
	}

	public static void Decrease(string command) {
		ChangeValue(command, -0.1f, false);
	}
	
	public static void SetPercent(string command, float percent) {
		ChangeValue(command, percent, true);
	}
}
