/*
 * Runs a self-contained shop scene on top of the game world. Initialize builds the scene from a
 * prefab, wires up the item slots, switches off the world cameras and locks the player, map and
 * tips. Intro fades in, and Tick is then called each frame until it returns true. While it runs,
 * the characters move, the camera and parallax follow Ittle, the nearest item is raised, and a
 * press starts the DecidingToBuyItem coroutine, which freezes Tick and later calls Exit or
 * ExitToOutro. Outro fades out, and Cleanup destroys the scene and either restores the world or
 * loads the outro level.
 */
using UnityEngine;
using System.Collections;
using World.Interfaces;
using Core;
using Core.Utility;
using Coroutines;

public class ItansShoppe : IItansShoppe
{
	public enum EItemSelected
	{
		None,
		Fire,
		Portal,
		Ice,
		Raft,
	}

	/// <summary>
	/// Camera x range: UpdateCamera maps Ittle's position fraction 0..1 onto minX + 0.6 * fraction,
	/// so the camera x runs from 0.2 to 0.8.
	/// </summary>
	private const float maxX = 0.8f;
	private const float minX = 0.2f;

	/// <summary>
	/// Local y and scale limits for item slots: a resting item sits at y -1.75 with scale (0.725,
	/// 1.3), and a raised one at y -1 with 1.5 times that scale, (1.0875, 1.95).
	/// </summary>
	private static readonly float itemStartPosition = -1.75f;
	private static readonly float itemEndPosition = -1f;
	private static readonly Vector2 itemStartScale = new Vector2(0.725f, 1.3f);
	private static readonly Vector2 itemEndScale = new Vector2(0.725f, 1.3f) * 1.5f;

	/// <summary>
	/// Returns whether a slot can be selected right now, and always outputs the item that slot
	/// stands for, even when it returns false.
	/// </summary>
	public delegate bool TrySelectItemFunc(out EItemSelected item);

	[SerializeField]
	private ClickObjectOwner _clickHandler;

	private GameObject container;
	private Transform[] layers;
	private Camera camera;
	private Material fader;
	
	private GameObject acceptRootObj;
	private GameObject declineRootObj;

	[SerializeField]
	private float itemSelectionWidth = 0.55f;
	/// <summary>
	/// Parallel arrays indexed 0 ice, 1 portal, 2 sword, except that Initialize puts the raft into
	/// the first slot whose item was already bought.
	/// </summary>
	private Transform[] itemLayers = new Transform[3];
	private TrySelectItemFunc[] itemSelectFuncs = new TrySelectItemFunc[3];

	/// <summary>
	/// exit is what Tick returns, so setting it ends the Tick loop; exitToOutro makes Outro skip
	/// showing tools and makes Cleanup load the outro level.
	/// </summary>
	private bool exit = false;
	private bool exitToOutro = false;

	/// <summary>
	/// A coroutine id of null means that coroutine is not running; IsAnimating and IsDecidingToBuy
	/// are read straight from these fields.
	/// </summary>
	private ICoroutineID introOutroCoroutine;
	private ICoroutineID decidingCoroutine;
	private ICoroutineID bobbingAcceptDeclineCoroutine;

	private EItemSelected _selectedItem;

	public ETeleportDestinations TeleportDestination { get; private set; }
	public Camera Camera { get { return camera; } }
	public bool CameFromTeleportRoom { get; set; }

	public bool IsDecidingToBuy { get { return decidingCoroutine != null; } }
	
	public bool DidBuy { get; private set; }
	public bool QuitToOutro { get { return exitToOutro; } }

	public EItemSelected SelectedItem
	{
		get { return _selectedItem; }
		// Itan is only told when the value changes, because SelectItem assigns this every frame.
		set
		{
			if (_selectedItem != value)
			{
				_selectedItem = value;
				Itan.SelectItem(value);
			}
		}
	}

	public ItanPlayer Ittle { get; private set; }
	public ItanItan Itan { get; private set; }
	public ItanFlyCutscene FlyCutscene { get; private set; }

	public PackedSprite Spring { get; private set; }
	public bool IsAnimating { get { return introOutroCoroutine != null; } }

	public bool IsInItan { get; private set; }

	public void Initialize()
	{
		IsInItan = true;

		Services.WorldCamera.InfoScreen.TippsiesTips.IsLocked = true;
		Services.HUD.Map.IsLocked = true;
		Services.Player.enabled = false;

		exit = false;
		exitToOutro = false;
		TeleportDestination = ETeleportDestinations.TeleportRoom;

		// Without an assigned prefab, the container is loaded by resource path instead.
		if (Constants.ItansShoppe.ContainerPrefab == null)
		{
			GameObject prefab = Resources.Load(Constants.ItansShoppe.ContainerResource, typeof(GameObject)) as GameObject;
			container = (GameObject)Object.Instantiate(prefab);
		}
		else
		{
			container = (GameObject)Object.Instantiate(Constants.ItansShoppe.ContainerPrefab);
		}

		_clickHandler = container.GetComponent<ClickObjectOwner>();

		// Get all instantiated objects
		Transform layersRoot = container.transform.FindChild("LayersScaler").FindChild("Layers");
		if (layersRoot == null)
		{
			Debug.Break();
		}

		// Seven parallax layers; UpdateCamera passes each array index to GetParalaxAmount, so this
		// order sets each layer's depth.
		layers = new Transform[7];
		layers[0] = layersRoot.transform.FindChild("Layer1");
		layers[1] = layersRoot.transform.FindChild("Layer2");
		layers[2] = layersRoot.transform.FindChild("Layer3");
		layers[3] = layersRoot.transform.FindChild("Layer4");
		layers[4] = layersRoot.transform.FindChild("Layer5");
		layers[5] = layersRoot.transform.FindChild("Layer6");
		layers[6] = layersRoot.transform.FindChild("Layer7");
		Ittle = container.transform.FindChild("ItanPlayer").GetComponent<ItanPlayer>();
		Spring = container.transform.FindChild("Spring").GetComponent<PackedSprite>();
		camera = container.transform.FindChild("ItanCamera").camera;
		fader = container.transform.FindChild("Fader").renderer.material;
		Itan = layersRoot.transform.FindChild("Layer1-Itan").GetComponent<ItanItan>();

		var acceptRoot = container.transform.FindChild("AcceptRoot");
		var declineRoot = container.transform.FindChild("DeclineRoot");
		acceptRootObj = acceptRoot.gameObject;
		declineRootObj = declineRoot.gameObject;

		// Huehuehue aspect ratios.
		const float baseAspect = 16f / 9f;
		float currentAspect = (float)Screen.width / (float)Screen.height;
		float size = 1f - currentAspect / baseAspect;
		camera.rect = new Rect(0f, size * 0.5f, 1f, 1f - size);

		Transform raftLayer = layersRoot.transform.FindChild("Layer2-Raft");
		itemLayers[0] = layersRoot.transform.FindChild("Layer2-Ice");
		itemLayers[1] = layersRoot.transform.FindChild("Layer2-Portal");
		itemLayers[2] = layersRoot.transform.FindChild("Layer2-Sword");

		// Items already bought are hidden. SelectItem skips inactive slots, and the raft search
		// below looks for them.
		itemLayers[0].gameObject.active = !Services.ProfileManager.ActiveProfile.IceWandBought.Value;
		itemLayers[1].gameObject.active = !Services.ProfileManager.ActiveProfile.PortalWandBought.Value;
		itemLayers[2].gameObject.active = !Services.ProfileManager.ActiveProfile.FireSwordBought.Value;

		itemSelectFuncs[0] = CanSelectIceItem;
		itemSelectFuncs[1] = CanSelectPortalItem;
		itemSelectFuncs[2] = CanSelectFireItem;

		// The raft takes the place of the first bought item. For example, with ice and portal
		// bought, the raft moves to slot 0, the ice position, with a selector that always
		// succeeds, while the portal slot stays hidden. With nothing bought, the raft is hidden.
		int raftIndex = -1;
		for (int i = 0; i < itemLayers.Length; ++i)
		{
			Transform layer = itemLayers[i];
			if (layer.gameObject.active == false)
			{
				raftLayer.position = layer.position;
				raftIndex = i;
				break;
			}
		}

		if (raftIndex == -1)
		{
			raftLayer.gameObject.active = false;
		}
		else
		{
			itemLayers[raftIndex] = raftLayer;
			itemSelectFuncs[raftIndex] = (out EItemSelected itemResult) =>
			{
				itemResult = EItemSelected.Raft;
				return true;
			};
		}

		FlyCutscene = container.transform.FindChild("FlyCutscene").GetComponent<ItanFlyCutscene>();
		FlyCutscene.Hide();

		// The accept and decline buttons stay hidden until DecidingToBuyItem shows them.
		HideAcceptDecline();

		// Initialize all instantiated objects, set them to a usable state, etc...
		Ittle.Initialize(this);
		Itan.Initialize(this);

		// Turn off other cameras and whatnot
		Services.CameraEffects.PostProcessCamera.camera.enabled = false;
		Services.CameraEffects.WorldCamera.camera.enabled = false;

		DidBuy = false;
		// Keeps running for the whole shop visit; Cleanup stops it.
		bobbingAcceptDeclineCoroutine = Services.CoroutineManager.StartCoroutine(BobbingAcceptDecline());

		if (_clickHandler != null)
			_clickHandler.Enable();
	}

	private void HideAcceptDecline()
	{
		Misc.SetActiveRecursively(acceptRootObj, false);
		Misc.SetActiveRecursively(declineRootObj, false);
	}

	public void Cleanup()
	{
		// Goes through the setter, so Itan is told the selection is cleared before Itan.Cleanup
		// runs.
		SelectedItem = EItemSelected.None;

		bobbingAcceptDeclineCoroutine.Stop();
		bobbingAcceptDeclineCoroutine = null;

		Itan.Cleanup();
		Ittle.Cleanup();
		Spring.Delete();
		if (Spring != null)
			Object.Destroy(Spring.gameObject);
		Object.Destroy(fader);

		Object.Destroy(container);
		Services.CameraEffects.WorldCamera.camera.enabled = true;

		IsInItan = false;
		if (_clickHandler != null)
			_clickHandler.Disable();

		// The outro path tears down the services and loads the outro scene. Otherwise, the player,
		// map and tips that Initialize locked are released.
		if (QuitToOutro)
		{
			Services.Instance.Kill();
			Application.LoadLevel("Outro01");
		}
		else
		{
			Services.Player.enabled = true;
			Services.HUD.Map.IsLocked = false;
			Services.WorldCamera.InfoScreen.TippsiesTips.IsLocked = false;
		}
	}

	/// <summary>
	/// Bobs both buttons on a shared sine wave, by 0.02 and 0.015 local units around their starting
	/// positions. The counter is wrapped by 2π after the sine is taken, which keeps it small
	/// without causing a jump, since sine has period 2π.
	/// </summary>
	public IEnumerator BobbingAcceptDecline()
	{
		var acceptPos = acceptRootObj.transform.localPosition;
		var declinePos = declineRootObj.transform.localPosition;
		float counter = 0f;
		while (true)
		{
			counter = counter + Constants.Elapsed;
			var sin = Mathf.Sin(counter);
			if (counter > Mathf.PI * 2f)
				counter -= Mathf.PI * 2f;

			acceptRootObj.transform.localPosition = acceptPos + new Vector3(0f, 0.02f, 0f) * sin;
			declineRootObj.transform.localPosition = declinePos + new Vector3(0f, 0.015f, 0f) * sin;
			yield return null;
		}
	}

	// These shall always be called at the end of the frame, not in any update loops
	#region Convenience
	public void Exit(ETeleportDestinations teleportDestination)
	{
		// Setting exit makes the next Tick return true. Music and the map texture switch to the
		// destination zone here, before Outro and Cleanup run.
		exit = true;
		TeleportDestination = teleportDestination;
		HideAcceptDecline();

		// Only Fire, Portal and Ice force the tracked zone. TeleportRoom and Outro only change
		// music and map, each with a different Point.
		switch (teleportDestination)
		{
		case ETeleportDestinations.Fire:
			Services.AudioManager.MusicPlayer.ZoneChange("FIRE", 1, Point.Zero);
			ProgressionTracker.ForceSetCurrentZone("FIRE");
			Services.HUD.Map.ChangeTexture("FIRE", 1);
			break;
		case ETeleportDestinations.Portal:
			Services.AudioManager.MusicPlayer.ZoneChange("PORTAL", 1, Point.Zero);
			ProgressionTracker.ForceSetCurrentZone("PORTAL");
			Services.HUD.Map.ChangeTexture("PORTAL", 1);
			break;
		case ETeleportDestinations.Ice:
			Services.AudioManager.MusicPlayer.ZoneChange("ICE", 1, Point.Zero);
			ProgressionTracker.ForceSetCurrentZone("ICE");
			Services.HUD.Map.ChangeTexture("ICE", 0);
			break;
		case ETeleportDestinations.TeleportRoom:
			Services.AudioManager.MusicPlayer.ZoneChange("MAINPATH", 1, new Point(3, 2));
			Services.HUD.Map.ChangeTexture("MAINPATH", 0);
			break;
		case ETeleportDestinations.Outro:
			Services.AudioManager.MusicPlayer.ZoneChange("MAINPATH", 1, new Point(4, 2));
			Services.HUD.Map.ChangeTexture("MAINPATH", 0);
			break;
		default:
			break;
		}
	}

	public void ExitToOutro()
	{
		// Besides ending the Tick loop, this marks the game completed in the profile, and Cleanup
		// then loads the outro level.
		exit = true;
		exitToOutro = true;
		HideAcceptDecline();

		Services.ProfileManager.CompletedGame();
	}

	public void Intro()
	{
		Services.HUD.HideTools();
		// Tool icons are hidden for the stay; Outroing shows them again unless the shop is heading
		// to the outro.
		introOutroCoroutine = Services.CoroutineManager.StartCoroutine(Introing());
	}

	private IEnumerator Introing()
	{
		// Fades the overlay alpha from 1 at the first frame down toward 0 over FadeTime, then
		// forces it to 0, because the loop can stop at a small positive value. After that it waits
		// for Ittle's intro animation, updating the camera every frame, before triggering the
		// cutscene and showing the coin display.
		Ittle.Intro();
		float counter = Constants.ItansShoppe.FadeTime;
		while (counter > 0)
		{
			UpdateCamera();

			Color color = fader.color;
			color.a = counter / Constants.ItansShoppe.FadeTime;
			fader.color = color;
			counter -= Constants.Elapsed;
			yield return null;
		}
		Color finalColor = fader.color;
		finalColor.a = 0f;
		fader.color = finalColor;

		while (Ittle.IsAnimating)
		{
			UpdateCamera();
			yield return null;
		}

		Services.CutsceneManager.Trigger(24);

		Services.HUD.ShowCoin();
		// Clearing the id makes IsAnimating false.
		introOutroCoroutine = null;
	}
	#endregion // Convenience

	public bool Tick()
	{
		Services.HUD.KeepCoinsVisible();

		// While the decision coroutine runs, or at any time after a purchase, characters, camera
		// and selection are frozen, and the coroutines drive the scene instead.
		if (!IsDecidingToBuy && !DidBuy)
		{
			Ittle.Tick();
			Itan.Tick();
			UpdateCamera();
			SelectItem();
			BuyItem();
		}

		return exit;
	}

	public void Outro()
	{
		introOutroCoroutine = Services.CoroutineManager.StartCoroutine(Outroing());
	}

	private IEnumerator Outroing()
	{
		// The reverse of the intro fade: alpha climbs from 0 toward 1 over FadeTime and is forced
		// to 1 at the end.
		float counter = 0f;
		while (counter < Constants.ItansShoppe.FadeTime)
		{
			float c = counter / Constants.ItansShoppe.FadeTime;
			Color color = fader.color;
			color.a = c;
			fader.color = color;
			counter += Constants.Elapsed;
			yield return null;
		}
		Color finalColor = fader.color;
		finalColor.a = 1f;
		fader.color = finalColor;
		introOutroCoroutine = null;

		if (!exitToOutro)
			Services.HUD.ShowTools();
	}

	private void UpdateCamera()
	{
		// A fraction of 0.5 puts the camera at x 0.5 with no layer offset. A fraction of 1 gives
		// camera x 0.8 and moves each layer to -0.5 * its parallax amount, so layers slide against
		// the player's direction.
		float ittlePositionFraction = Ittle.PositionFraction;
		Vector3 camPosition = camera.transform.position;
		camPosition.x = minX + 0.6f * ittlePositionFraction;
		camera.transform.position = camPosition;

		float parallaxFraction = Ittle.PositionFraction - 0.5f;
		for (int i = 0; i < layers.Length; ++i)
		{
			Vector3 localLayerPosition = layers[i].localPosition;
			localLayerPosition.x = -parallaxFraction * Constants.ItansShoppe.GetParalaxAmount(i);
			layers[i].localPosition = localLayerPosition;
		}
	}

	/// <summary>
	/// Each check outputs its item unconditionally and returns false once the profile records it as
	/// bought.
	/// </summary>
	private static bool CanSelectIceItem(out EItemSelected itemResult)
	{
		itemResult = EItemSelected.Ice;
		return !Services.ProfileManager.ActiveProfile.IceWandBought.Value;
	}

	private static bool CanSelectPortalItem(out EItemSelected itemResult)
	{
		itemResult = EItemSelected.Portal;
		return !Services.ProfileManager.ActiveProfile.PortalWandBought.Value;
	}

	private static bool CanSelectFireItem(out EItemSelected itemResult)
	{
		itemResult = EItemSelected.Fire;
		return !Services.ProfileManager.ActiveProfile.FireSwordBought.Value;
	}

	private bool CanSelectItem(int index)
	{
		EItemSelected item;
		return itemSelectFuncs[index].Invoke(out item);
	}

	/// <summary>
	/// On success, the chosen slot rises by one step and every other slot falls by one step. Called
	/// every frame, this animates the slots toward their limits.
	/// </summary>
	private bool TrySelectItem(int index)
	{
		EItemSelected item;
		if (!itemSelectFuncs[index].Invoke(out item))
			return false;

		SelectedItem = item;
		for (int i = 0; i < itemLayers.Length; ++i)
		{
			if (i == index)
				RaiseItem(itemLayers[i].transform);
			else
				FallItem(itemLayers[i].transform);
		}

		return true;
	}

	private void SelectItem()
	{
		// The first active slot whose x lies within itemSelectionWidth of Ittle wins. For example,
		// a slot at 3.0 with Ittle at 2.6 gives |dist| = 0.4 < 0.55, so it is selected. If no slot
		// qualifies, the selection clears and all three slots fall.
		bool selectedItem = false;
		int count = 0;
		for (int i = 0; i < itemLayers.Length; ++i)
		{
			if (itemLayers[i].gameObject.active)
			{
				float dist = itemLayers[i].position.x - Ittle.transform.position.x;
				if (Mathf.Abs(dist) < itemSelectionWidth)
				{
					if (TrySelectItem(i))
					{
						selectedItem = true;
						break;
					}
				}
				++count;
			}
		}

		if (!selectedItem)
		{
			SelectedItem = EItemSelected.None;
			for (int i = 0; i < 3; ++i)
			{
				FallItem(itemLayers[i].transform);
			}
		}
	}

	private void RaiseItem(Transform transform)
	{
		var pos = transform.localPosition;
		// Rises 2 units per elapsed unit and grows 1.33 times the start scale per unit, so both
		// limits are reached after about 0.375 elapsed units: 0.75 / 2 and 0.5 / 1.33.
		pos.y += Constants.Elapsed * 2f;
		if (pos.y > itemEndPosition)
			pos.y = itemEndPosition;
		transform.localPosition = pos;

		Vector2 scale = transform.localScale;
		scale += new Vector2(Constants.Elapsed * itemStartScale.x, Constants.Elapsed * itemStartScale.y) * 1.33f;
		if (scale.x > itemEndScale.x) scale.x = itemEndScale.x;
		if (scale.y > itemEndScale.y) scale.y = itemEndScale.y;
		transform.localScale = scale;
	}

	private void FallItem(Transform transform)
	{
		var pos = transform.localPosition;
		// Falls twice as fast as RaiseItem: 0.75 / 4 and 0.5 / 2.67 both come to about 0.19
		// elapsed units.
		pos.y -= Constants.Elapsed * 4f;
		if (pos.y < itemStartPosition)
			pos.y = itemStartPosition;
		transform.localPosition = pos;

		Vector2 scale = transform.localScale;
		scale -= new Vector2(Constants.Elapsed * itemStartScale.x, Constants.Elapsed * itemStartScale.y) * 2.67f;
		if (scale.x < itemStartScale.x) scale.x = itemStartScale.x;
		if (scale.y < itemStartScale.y) scale.y = itemStartScale.y;
		transform.localScale = scale;
	}

	// If you press one of the items and start to move
	private bool BuyClicked()
	{
		// On the flip-side, you want the whole screen to be pressable. Input system doesn't handle that for you, but it does make it easy (enough?) to say:
		//	If I click and release in the same screen quadrant, it's a button-push instead of a dragging around
		//	If I hold down the same button-push and stay in the same quadrant while dragging, it is a click
		//	The amount of dragging to beat before it says "OK you're dragging to move" is arbitrary (but I didn't need to worry about that)
		//	And that's kinda the rules for input systems.

		if (UnityEngine.Input.GetAxis("Attack") > 0f)
			return true;

		// On touch platforms, a new press counts only if its screen x lies between the projections
		// of points one world unit to the left and right of Ittle.
		if (Platform.HasTouch)
		{
			// if we click down while ittle is in the viewport, we should fall through and prepare to buy him, since clicking down on an ittle when he's too small is annoying
			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
				Vector3 leftScreenLoc = camera.WorldToScreenPoint(Ittle.transform.position - Vector3.right * 1f);
				Vector3 rightScreenLoc = camera.WorldToScreenPoint(Ittle.transform.position + Vector3.right * 1f);

				Vector3 inputLoc = UnityEngine.Input.mousePosition;

				if (inputLoc.x > leftScreenLoc.x && inputLoc.x < rightScreenLoc.x)
					return true;
			}
		}
		return false;
	}

	private bool BuyReleased()
	{
		// A release means the Attack axis is not held and, on touch platforms, mouse button 0 is
		// up as well.
		if (UnityEngine.Input.GetAxis("Attack") > 0f)
		{
			return false;
		}

		if (Platform.HasTouch)
		{
			return !UnityEngine.Input.GetMouseButton(0);
		}

		return true;
	}

	private void BuyItem()
	{
		if (BuyClicked())
		{
			// Itan decides whether the purchase can go ahead. Once the coroutine starts,
			// IsDecidingToBuy is true and Tick stops selecting and buying.
			if (Itan.TryToBuySelectedItem())
			{
				decidingCoroutine = Services.CoroutineManager.StartCoroutine(DecidingToBuyItem());
				Ittle.ForceIdle();
				// The rest happens in a special routine, we are locked and nothing else is allowed to happen
			}
		}
	}

	private void ShowAcceptDecline()
	{
		Misc.SetActiveRecursively(acceptRootObj, true);
		Misc.SetActiveRecursively(declineRootObj, true);
	}

	/// <summary>
	/// Public flags polled by DecidingToBuyItem; both are cleared whenever either one is acted on.
	/// </summary>
	public bool ClickedAccept { get; set; }
	public bool ClickedDecline { get; set; }

	private IEnumerator DecidingToBuyItem()
	{
		// Waits for Itan's text to finish, then shows the buttons and refreshes the SwitchInput
		// components under the container. It then waits for release, so the press that started the
		// purchase cannot also accept it.
		Ittle.PlayerControl = false;
		while (Itan.IsTextSequenceSequencing)
			yield return null;

		ShowAcceptDecline();
		foreach (var si in container.GetComponentsInChildren<SwitchInput>())
		{
			si.Refresh();
		}

		
		// Hold up there slugger, wait for release before we give a crap about input
		while (!BuyReleased())
			yield return null;
		
		while (true)
		{
			if (UnityEngine.Input.GetAxis("Attack") > 0f || ClickedAccept)
			{
				ClickedDecline = ClickedAccept = false;

				// The "fly" pause lock is released in DoFlyCutscene. DidBuy stays true, so Tick
				// keeps the scene frozen from here on.
				PauseMenuController.LockPausing("fly");

				Itan.Silence();
				DidBuy = true;
				if (SelectedItem == EItemSelected.Raft)
				{
					HideAcceptDecline();
					// Cutscene flyin thing
					yield return Core.Utility.Coroutines.WaitForTime(0.25f, Core.UpdateLayer.OutsideTime);
				}
				else
				{
					yield return Core.Utility.Coroutines.WaitForTime(1f, Core.UpdateLayer.OutsideTime);
				}
				
				
				// Fire, Portal and Ice cost 200, 300 and 400 coins. Each one records the purchase,
				// plays the spring launch and then calls Exit; the raft plays its own animation
				// and then ends in ExitToOutro.
				switch (SelectedItem)
				{
				case EItemSelected.Fire:
					Services.Player.LostTools("FIRE");
					Services.Player.Coins -= 200;
					Services.ProfileManager.ActiveProfile.FireSwordBought = new Profile.Progress(true);
					yield return SpringAnimation(ETeleportDestinations.Fire);
					Exit(ETeleportDestinations.Fire);
					break;
				case EItemSelected.Portal:
					Services.Player.LostTools("PORTAL");
					Services.Player.Coins -= 300;
					Services.ProfileManager.ActiveProfile.PortalWandBought = new Profile.Progress(true);
					yield return SpringAnimation(ETeleportDestinations.Portal);
					Exit(ETeleportDestinations.Portal);
					break;
				case EItemSelected.Ice:
					Services.Player.LostTools("ICE");
					Services.Player.Coins -= 400;
					Services.ProfileManager.ActiveProfile.IceWandBought = new Profile.Progress(true);
					yield return SpringAnimation(ETeleportDestinations.Ice);
					Exit(ETeleportDestinations.Ice);
					break;
				case EItemSelected.Raft:
					yield return GetRaftAnimation();
					ExitToOutro();
					break;
				default:
					throw new System.Exception("Should not be able to get this far without a selected item. This doesn't bode well.");
				}
				break;
			}
			else if (UnityEngine.Input.GetAxis("IceWand") > 0f || ClickedDecline)
			{
				ClickedDecline = ClickedAccept = false;
				HideAcceptDecline();
				Itan.Silence();
				break;
			}

			yield return null;
		}

		Ittle.PlayerControl = true;
		decidingCoroutine = null;
	}

	private IEnumerator SpringAnimation(ETeleportDestinations destination)
	{
		// Waits for Ittle's item animation, places the spring 1.75 above Ittle and then 1 lower in
		// local space, and plays it. Music stops, two frames pass, and then come the launch, a
		// 1.75 wait and the fly cutscene.
		HideAcceptDecline();
		yield return Ittle.GotItem();

		// Set spring position
		Spring.transform.position = Ittle.transform.position + new Vector3(0f, 1.75f, 0f);
		Spring.transform.localPosition += new Vector3(0f, -1f, 0f); // Whatever...
		Spring.PlayAnim("Activate");

		Services.AudioManager.MusicPlayer.StopAllMusic(true);

		yield return null;
		yield return null;

		yield return LaunchIttle();

		yield return Core.Utility.Coroutines.WaitForTime(1.75f, Core.UpdateLayer.OutsideTime);

		yield return DoFlyCutscene(destination);
	}

	private IEnumerator GetRaftAnimation()
	{

		Services.WorldCamera.IsDetached = true;

		// Sets the outro flag before the animation; ExitToOutro sets it again afterward.
		exitToOutro = true;
		HideAcceptDecline();
		yield return Ittle.GotItem(false);

		Services.AudioManager.MusicPlayer.StopAllMusic(true);

		yield return null;
		yield return null;
	}

	private IEnumerator LaunchIttle()
	{
		Ittle.DropTools();

		var startP = Ittle.transform.position;
		var endP = startP;
		endP.y += 7.5f;

		// Because of the first flag, one position is set before the first yield; Ittle is then
		// moved up 7.5 units over the 0.2 timer.
		bool first = true;
		Timer timer = new Timer(0.2f, Core.UpdateLayer.OutsideTime);
		while (!timer.Done)
		{
			if (!first) yield return null;
			first = false;
			Ittle.transform.position = startP + (endP - startP) * timer.Percent;
		}

		var camT = camera.transform;
		var camP = camT.localPosition;
		// Shakes the camera for 8 frames with an offset of 0.4 * t, where t falls from 1 at i = 0
		// to 0 at i = 7, then restores the original local position.
		for (int i = 0; i < 8; ++i)
		{
			float t = 1f - (float)i / 7f;
			var diff = Random.insideUnitCircle.normalized * 0.4f * t;
			var endPos = camP + new Vector3(diff.x, diff.y, 0f);
			camT.localPosition = endPos;
			yield return null;
		}
		camT.localPosition = camP;

		var smokeParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanCeilingDust");
		smokeParticle.position = Ittle.transform.position;
	}

	private IEnumerator DoFlyCutscene(ETeleportDestinations destination)
	{
		FlyCutscene.DoCutscene(destination);
		while (!FlyCutscene.Done)
			yield return null;

		// Releases the pause lock taken when the purchase was accepted.
		PauseMenuController.UnlockPausing("fly");
	}
}
