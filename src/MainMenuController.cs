/*
 * Drives the main menu scene: it owns a set of menu layers, keeps at most one of them active, and
 * turns text commands from menu items into actions such as layer switches, save selection, scene
 * loads, sign-in and volume changes. Awake hides every layer, settles the interface language from
 * the global profile and opens the Start layer. Start then runs a one-frame intro during which
 * Update skips ticking. Commands arrive through the static RunCommand, which relies on the static
 * instance set in Awake. Layer switches run DoSwitchLayer first, which blocks ticking and further
 * commands until its fade ends and its callback applies the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Core.Utility;

/**
 * This is the main controller for the main menu.
 * It will switch between different menu layers.
 */
public class MainMenuController : MonoBehaviour
{
	/// <summary>
	/// Callback run by DoSwitchLayer once its fade has finished.
	/// </summary>
	public delegate void OnSwitchedLayerFunc();
	
	//---------------------------------------------------------------
	[SerializeField]
	MainMenuLayer[] layers;
	
	[SerializeField] float _layerSwitchTime = 0.25f;
	
	[SerializeField] MainMenuGalleryScreen _gallery;
	[SerializeField] MainMenuCardScreen _cards;
	
	[SerializeField] ClickObjectOwner _clickHandler;
	
	[SerializeField] TextLoader _textLoader;
	
	[SerializeField] GameVersionObject _gameVersion;
	
	/// <summary>
	/// _NUM means no layer is active, and the Layer setter skips End and Begin for it.
	/// </summary>
	MainMenuLayer.Layer currentLayer = MainMenuLayer.Layer._NUM;
	
	public MainMenuLayer.Layer Layer
	{
		get { return currentLayer; }
		
		// Order matters here: ActualLayer resolves from currentLayer, so the old layer must be
		// ended and hidden before currentLayer is overwritten. The new layer is activated before
		// Begin so that its selectables are live when Begin runs.
		set
		{
			if(currentLayer != MainMenuLayer.Layer._NUM)
			{
				ActualLayer.End();
				Misc.SetActiveRecursively(ActualLayer.gameObject, false);
			}
			
			currentLayer = value;
			
			if(currentLayer != MainMenuLayer.Layer._NUM)
			{
				Misc.SetActiveRecursively(ActualLayer.gameObject, true);
				ActualLayer.Begin(this);
			}
		}
	}
	
	bool isIntroing;
	static MainMenuController instance;
	
	MainMenuLayer actualCurrentLayer;
	
	/// <summary>
	/// Returns the first entry of layers whose LayerType equals currentLayer, caching it so the
	/// array is searched again only after currentLayer changes.
	/// </summary>
	public MainMenuLayer ActualLayer
	{
		get	
		{
			if(actualCurrentLayer == null || actualCurrentLayer.LayerType != currentLayer)
			{
				foreach(MainMenuLayer layer in layers)
				{
					if(layer.LayerType == currentLayer)
					{
						actualCurrentLayer = layer;
						break;
					}
				}
			}
			
			return actualCurrentLayer;
		}
	}

	void EnableDebugLog()
	{
		LogHandler.EnableLog(Application.persistentDataPath + "/logs/mainlog.txt",
		                     _gameVersion);
	}

	void Awake()
	{
		instance = this;

		// Every layer starts hidden, so only the one assigned at the end of Awake becomes visible.
		foreach(MainMenuLayer layer in layers)
		{
			Misc.SetActiveRecursively(layer.gameObject, false);
		}
		
		GlobalProfile globalProfile = GetCurrentGlobalProfile();
		
		string currentLang = globalProfile.CurrentLang;
		// With no stored language, the text loader picks one from the system language, and that
		// choice is written back into the global profile.
		if(string.IsNullOrEmpty(currentLang))
		{
			currentLang = _textLoader.GetDefaultLang(Application.systemLanguage);
			globalProfile.CurrentLang = currentLang;
		}
		
		_textLoader.CurrentLanguage = currentLang;
		
		if(globalProfile.EnableDebug)
		{
			EnableDebugLog();
		}
		
		// Assigning through the property shows the Start layer and calls its Begin.
		Layer =  MainMenuLayer.Layer.Start;
	}
	
	bool isSwitchingLayer;
	
	void Start()
	{		
		// isIntroing makes Update skip ticking until Intro clears it one frame later.
		isIntroing = true;
		StartCoroutine(Intro());
		
		if(_clickHandler != null)
		{
			_clickHandler.Enable();
		}
	}
	
	GameObject allBackground;
	GameObject AllBackground
	{
		get
		{
			// Looked up by object name on first use and cached after that.
			if(allBackground == null)
			{
				allBackground = GameObject.Find("All");
			}
			
			return allBackground;
		}
	}
	
	GameObject cameraOverlay;
	GameObject CameraOverlay
	{
		get
		{
			if(cameraOverlay == null)
			{
				GameObject cameraObject = GameObject.Find("Camera");
				// The Overlay child may not exist, so this property can return null and callers
				// check for it.
				Transform overlay = cameraObject.transform.Find("Overlay");
				
				if(overlay != null)
				{
					cameraOverlay = overlay.gameObject;
				}
			}
			
			return cameraOverlay;
		}
	}
	
	bool ShowBackground
	{
		get { return AllBackground.active; }
		// Hides or shows the background root and, when it is present, the camera overlay.
		set
		{
			Misc.SetActiveRecursively(AllBackground, value);
			
			GameObject overlay = CameraOverlay;
			if(overlay != null)
			{
				Misc.SetActiveRecursively(overlay, value);
			}
		}
	}
	
	public IEnumerator Intro()
	{
		yield return null;

		isIntroing = false;
	}
	
	/// <summary>
	/// Fades the current layer out over _layerSwitchTime seconds, then calls onDone, which applies
	/// the real change. While this runs, isSwitchingLayer stops Update from ticking and makes
	/// RunCommand ignore commands.
	/// </summary>
	public IEnumerator DoSwitchLayer(GameObject fromObject, OnSwitchedLayerFunc onDone)
	{
		isSwitchingLayer = true;
		// Indexes layers by the enum's integer value, so the array order must match
		// MainMenuLayer.Layer.
		MainMenuLayer currLayer = layers[(int)currentLayer];
		
		float timer = 0.0f;
		while(timer < _layerSwitchTime)
		{
			timer += Time.deltaTime;
			
			// With the default 0.25 s and 0.1 s frames, mu goes 0.4 and then 0.8. It then reaches
			// 1.0 once timer hits 0.3 and is clamped, which ends the loop.
			float mu = Mathf.Clamp01(timer / _layerSwitchTime);
			
			currLayer.FadeOut(mu, fromObject);
			
			yield return null;
		}
		
		isSwitchingLayer = false;
		onDone();
	}
	
	void Update()
	{
		// No layer input is handled during the intro frame or during a layer fade.
		if(isIntroing || isSwitchingLayer)
		{
			return;
		}
		
		if(currentLayer != MainMenuLayer.Layer._NUM)
		{
			layers[(int)currentLayer].Tick();
		}
	}
	
	SelectSaveLayer.SaveFileCheck GetCurrentQuickProfile()
	{
		ProfileManager profileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
		
		SelectSaveLayer.SaveFileCheck check;
		profileManager.ProFileInterface.FastCheck(new Profile(ProfileManager.SelectedSaveIndex,
		                                     profileManager.GlobalProfile), out check);
		return check;
	}
	
	public GlobalProfile GetCurrentGlobalProfile()
	{
		return GetCurrentStaticProfile();
	}
	
	/// <summary>
	/// Finds the Profile Manager object by name on every call. The static form lets the static
	/// disable checks use it.
	/// </summary>
	static GlobalProfile GetCurrentStaticProfile()
	{
		ProfileManager profileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
		return profileManager.GlobalProfile;
	}
	
	/// <summary>
	/// Flips cond when reverse is set, so one mode can serve as both "disable if" and "disable
	/// unless".
	/// </summary>
	static bool SimpleReverse(bool cond, bool reverse)
	{
		if(reverse)
		{
			return !cond;
		}
		
		return cond;
	}

	/// <summary>
	/// On any platform other than Android this returns true, so the item stays disabled there
	/// whatever reverse says.
	/// </summary>
	static bool AndroidAndReverse(bool cond, bool reverse)
	{
		if(Platform.Current == Platform.Platforms.Android)
		{
			return SimpleReverse(cond, reverse);
		}
		
		return true;
	}

	/// <summary>
	/// Off iPad this returns true, so the item stays disabled there regardless of reverse.
	/// </summary>
	static bool IPadAndReverse(bool cond, bool reverse)
	{
		if(Platform.Current == Platform.Platforms.iPad)
		{
			return SimpleReverse(cond, reverse);
		}
		
		return true;
	}
	
	/// <summary>
	/// True means the selectable is hidden for this visit to the layer. For example, IfNoCards with
	/// no owned cards gives true, so the item is hidden; with reverse set, the same profile gives
	/// false and the item shows. Modes not listed give false.
	/// </summary>
	static bool GetDisableCondition(MainMenuSelectable.DisableMode mode, bool reverse)
	{
		switch(mode)
		{
		case MainMenuSelectable.DisableMode.IfNoCards:
			return SimpleReverse(GetCurrentStaticProfile().OwnedCards.Count == 0, reverse);

		case MainMenuSelectable.DisableMode.IfNoGallery:
			return SimpleReverse(!GetCurrentStaticProfile().UnlockedGallery, reverse);

		case MainMenuSelectable.DisableMode.IfNoTimes:
			return SimpleReverse(!GetCurrentStaticProfile().HasTimes, reverse);
		
		case MainMenuSelectable.DisableMode.IfOuya:
			return SimpleReverse(Platform.IsOuya, reverse);
		
		case MainMenuSelectable.DisableMode.IfNoLeaderboards:
			return SimpleReverse(!Platform.HasLeaderboards, reverse);

		case MainMenuSelectable.DisableMode.IfTouch:
			return SimpleReverse(Platform.HasTouch, reverse);
		
		case MainMenuSelectable.DisableMode.IfNotAndroid:
			return SimpleReverse(Platform.Current != Platform.Platforms.Android, reverse);
		
		case MainMenuSelectable.DisableMode.IfAndroidSignedIn:
			return AndroidAndReverse(AndroidGPGPluginGet.IsSignedIn, reverse);
		
		case MainMenuSelectable.DisableMode.IfIPadSignedIn:
			return IPadAndReverse(GameCenterLoggerInner.IsSignedIn, reverse);
		
		case MainMenuSelectable.DisableMode.IfAnySignedIn:
			return SimpleReverse(PlatformSignIn.IsSignedIn, reverse);
		
		case MainMenuSelectable.DisableMode.IfNoDebug:
			return SimpleReverse(!GetCurrentStaticProfile().EnableDebug, reverse);
		}
		
		return false;
	}
	
	/// <summary>
	/// Called by MainMenuLayer.Begin for each child to decide whether that child is shown.
	/// </summary>
	public bool CheckMenuSelectabeForDisable(MainMenuSelectable obj)
	{
		return GetDisableCondition(obj.Disable, obj.ReverseDisable);
	}
	
	void ShowGallery()
	{
		// Ends and hides the current layer and the menu background before the gallery takes over.
		// GalleryDone, passed as the completion callback, reverses these steps.
		ActualLayer.End();
		Misc.SetActiveRecursively(ActualLayer.gameObject, false);
		
		ShowBackground = false;
		_gallery.Activate(GalleryDone);
	}
	
	void GalleryDone()
	{
		ShowBackground = true;
		Misc.SetActiveRecursively(ActualLayer.gameObject, true);
		ActualLayer.Begin(this);
	}
	
	void ShowCards()
	{
		// Same hand-off as ShowGallery, except that the background stays visible and the owned
		// cards are passed to the card screen.
		ActualLayer.End();
		Misc.SetActiveRecursively(ActualLayer.gameObject, false);
		
		GlobalProfile profile = GetCurrentGlobalProfile();
		
		_cards.Activate(profile.OwnedCards, CardsDone);
	}
	
	void CardsDone()
	{
		Misc.SetActiveRecursively(ActualLayer.gameObject, true);
		ActualLayer.Begin(this);
	}
	
	void GUI_ToggleDebug()
	{
		GlobalProfile globalProfile = GetCurrentGlobalProfile();
		
		globalProfile.EnableDebug = !globalProfile.EnableDebug;
		// The layer is reloaded so that items gated by IfNoDebug are checked again. Logging is
		// then opened or closed to match the new setting.
		ReloadCurrentLayer();
		
		if(globalProfile.EnableDebug)
		{
			EnableDebugLog();
		}
		else
		{
			LogHandler.CloseLog();
		}
	}
	
	void NextLang()
	{
		string newLang = _textLoader.NextLanguage;
		_textLoader.CurrentLanguage = newLang;
		
		ProfileManager profileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
		GlobalProfile globalProfile = profileManager.GlobalProfile;
		globalProfile.CurrentLang = newLang;
		// Unlike Awake, this saves the global profile, so the chosen language is stored.
		profileManager.SaveGlobal();
	}
	
	void SwitchLayer(MainMenuLayer.Layer newLayer, GameObject fromObject)
	{
		// The change is deferred until the fade ends; instance.Layer then ends the old layer and
		// begins the new one.
		StartCoroutine(DoSwitchLayer(fromObject, delegate()
		{
			instance.Layer = newLayer;
		}));
	}
	
	void SwitchToStart(GameObject fromObject)
	{
		// After the fade, this clears the load path, restarts the profile manager, destroys the
		// two ambience objects and loads the Load scene.
		StartCoroutine(DoSwitchLayer(fromObject, delegate()
		{
			Load.Path = null;
			GameObject.Find("Profile Manager").GetComponent<ProfileManager>().Restart();
			
			Destroy(GameObject.Find("IntroAmbiance"));
			Destroy(GameObject.Find("Menu_Screen_Ambience_Loop"));
			
			Application.LoadLevel("Load");
		}));
	}
	
	/// <summary>
	/// Restarts the current layer in place, so Begin runs the disable checks again and restores the
	/// previous selection. It uses the cached field, which the Layer setter fills through
	/// ActualLayer.
	/// </summary>
	void ReloadCurrentLayer()
	{
		actualCurrentLayer.End();
		Misc.SetActiveRecursively(actualCurrentLayer.gameObject, false);
		// Reactivating the whole layer also brings back children that the last Begin hid; Begin
		// then hides those that are still disabled.
		Misc.SetActiveRecursively(actualCurrentLayer.gameObject, true);
		actualCurrentLayer.Begin(this);
	}
	
	void SwitchReload(GameObject fromObject)
	{
		StartCoroutine(DoSwitchLayer(fromObject, delegate()
		{
			ReloadCurrentLayer();
		}));
	}

	/// <summary>
	/// A command is a string of space-separated words: the first picks the action and the second is
	/// its argument. For example, "select 2" stores save index 2 and runs "start", and "goto
	/// Options" parses Options as a MainMenuLayer.Layer name and fades to that layer. While a
	/// switch is fading the command is ignored; otherwise the progress sound plays for every
	/// command, unknown ones included.
	/// </summary>
	public static void RunCommand(string command, GameObject fromObject)
	{
		if(instance.isSwitchingLayer)
		{
			return;
		}
		
		MenuSounds.Play(MenuSounds.ProgressSound, Camera.main);
		
		string[] split = command.Split(' ');
		
		switch(split[0].Trim())
		{
		case "buy":
			break;
		
		case "select":
			ProfileManager.SelectedSaveIndex = int.Parse(split[1]);
			// Recurses into start, which fades out and loads the Load scene.
			RunCommand("start", fromObject);
			break;
		
		case "goto":
			MainMenuLayer.Layer newLayer = (MainMenuLayer.Layer)
				(int)Enum.Parse(typeof(MainMenuLayer.Layer), split[1].Trim());
			instance.SwitchLayer(newLayer, fromObject);
			break;
		
		case "start":
			instance.SwitchToStart(fromObject);
			break;
		
		case "quit":
			Application.Quit();
			break;
		
		case "delete":
			ProfileManager profileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
			
			// After the slot is deleted, layers[1], the Select position in enum order, is told to
			// check its saves again.
			profileManager.ProFileInterface.Delete(new Profile(int.Parse(split[1]), profileManager.GlobalProfile));
			((instance.layers[1] as SelectSaveLayer)).CheckSaves();
			break;
		
		case "custom":
			// Same reset as SwitchToStart, but immediate: there is no fade and the ambience
			// objects are left alone.
			Load.Path = null;
			GameObject.Find("Profile Manager").GetComponent<ProfileManager>().Restart();
			
			Application.LoadLevel("Load");
			break;
		
		case "time":
			ProfileManager global = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();

			global.GlobalProfile.DisplayTime = !global.GlobalProfile.DisplayTime;
			break;
		
		// Volume is changed through Increase, Decrease and SetPercent, so these commands only play
		// the sound.
		case "sound":
		case "music":
			//Empty
			break;
		
		case "gallery":
			instance.ShowGallery();
			break;
		
		case "cards":
			instance.ShowCards();
			break;
		
		case "nextlang":
			instance.NextLang();
			break;
		
		case "leaderboards":
			SteamLeaderboards.ShowLeaderboards();
			break;
		
		case "achievements":
			SteamLeaderboards.ShowAchievements();
			break;
		
		case "login":
			// DidSignIn receives the result of the sign-in.
			PlatformSignIn.SignIn(DidSignIn);
			break;
		
		case "solvonor":
			if(Platform.Current == Platform.Platforms.Android)
			{
				Application.OpenURL("http://studio.example/m/more/?android=1&game=id");
			}
			else if(Platform.Current == Platform.Platforms.iPad)
			{
				Application.OpenURL("http://studio.example/m/more/?ios=1&game=id");			
			}
			else
			{
				Application.OpenURL("http://www.studio.example/");			
			}
			break;
			
		case "logout":
			PlatformSignIn.SignOut();
			// Reloads after the fade so that items gated by sign-in state are checked again.
			instance.SwitchReload(fromObject);
			break;
			
		case "maillog":
			LogHandler.SendCurrentLog(DebugMailUrl);
			break;
		
		default:
			Debug.Log(string.Format("Function: \"{0}\" is not yet implemented.", command));
			break;
		}
	}
	
	static readonly string DebugMailUrl = "http://studio.example/app/debugmail.php?game=IttleDew";
	
	/// <summary>
	/// On success, the Start layer is reloaded if it is the one showing, so sign-in dependent items
	/// update. ReuploadAll is then called on the global profile.
	/// </summary>
	static void DidSignIn(bool success)
	{
		if(success)
		{
			if((int)instance.currentLayer == (int)MainMenuLayer.Layer.Start)
			{
				instance.ReloadCurrentLayer();
			}
			
			GetCurrentStaticProfile().ReuploadAll();
		}
	}
	
	/// <summary>
	/// Relative calls add value to the multiplier. Absolute calls first round it to one decimal, so
	/// 0.46 becomes Mathf.Round(4.6) / 10 = 0.5. Only the first word of command matters, and words
	/// other than sound or music are ignored.
	/// </summary>
	static void ChangeValue(string command, float value, bool absolute)
	{
		string[] split = command.Split(' ');
		
		if(absolute)
		{
			value = Mathf.Round(value * 10) / 10.0f;
		}
		
		switch(split[0].Trim())
		{
		case "sound":
			if(absolute)
			{
				AudioManager.SoundMultiplier = value;
			}
			else
			{
				AudioManager.SoundMultiplier += value;
			}
			break;
		
		case "music":
			if(absolute)
			{
				MusicPlayer.MusicMultiplier = value;
			}
			else
			{
				MusicPlayer.MusicMultiplier += value;
			}
			break;
		
		default:
			break;
		}
	}
	
	/// <summary>
	/// Steps the named volume up by 0.1; Decrease below steps it down by the same amount.
	/// </summary>
	public static void Increase(string command)
	{
		ChangeValue(command, 0.1f, false);
	}
	
	public static void Decrease(string command)
	{
		ChangeValue(command, -0.1f, false);
	}
	
	/// <summary>
	/// Sets the named volume to percent, rounded to one decimal.
	/// </summary>
	public static void SetPercent(string command, float percent)
	{
		ChangeValue(command, percent, true);
	}
}
