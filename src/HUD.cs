/*
 * Drives the in-game heads-up display: a health paper with four hearts, a coin counter that
 * unfolds on a paper sprite, tool buttons, icons and the controller-select and tool-hint popups.
 * Initialize builds all sprites and must run before Tick, because Tick moves the coin sprite it
 * creates. Each frame, Tick pulls health from the player, counts down the coin-visibility timer
 * and decays the coin jump, while LateTick spins the saving indicator. Coin display changes go
 * through coroutines (WaitingForPaper, AnimateCoinNumber), and coinPaperCoroutine tracks the
 * running fold or unfold so that ShowCoin, HideCoin and ShowCoinPause can stop it or defer to it.
 */
using System;
using System.Collections;
using Core;
using Core.ConstantTypes;
using Core.Utility;
using Input;
using UnityEngine;

public class HUD : MonoBehaviour, IUpdatable
{
	#region Constants
	/// <summary>
	/// Digits shown on the coin paper; coin values are clamped to 0..999 so they always fit.
	/// </summary>
	private const int numberOfNumbers = 3;
	#endregion

	#region Options & Set in Prefab

	[SerializeField] private Core.ConstantTypes.HUD _data;
	[SerializeField] private Map _map;
	[SerializeField] private ToolButtons _toolButtons;
	[SerializeField] private GameObject _saving;
	[SerializeField] private GameObject _mapIcon;
	[SerializeField] private GameObject _tippsieIcon;
	[SerializeField] private GameObject _pauseIcon;
	[SerializeField] private GameObject _moveCross;
	[SerializeField] private Transform _coinPosition;
	[SerializeField] private Transform _paperPosition;
	[SerializeField] private ControllerSelectScreen _controllerSelectScreenPrefab;
	[SerializeField] private Transform _controllerSelectParent;
	[SerializeField] private ControlInfoHint _controlInfoHintPrefab;
	[SerializeField] private Transform _controlInfoParent;
	[SerializeField] private ClickObjectOwner _clickHandler;
	
	#endregion

	#region Data Members

	private SpriteAnimation paperSprite;
	private SpriteAnimation[] heartSprites;
	private SpriteAnimation coinPaperSprite;
	private SpriteAnimation[] coinNumberSprites;
	private SpriteAnimation coinCoinSprite;

	private Coroutines.ICoroutineID coinPaperCoroutine;

	private int health;
	private float savingRotation;
	private int coinNumber;
	private float coinTime;
	private float coinCoinJump;
	/// <summary>
	/// Fill level of each heart, from 0 to 4 quarters, recomputed from health in UpdateHealth.
	/// </summary>
	private int[] hearts = new int[4];
	private ControllerSelectScreen controlSelect;
	private ControlInfoHint controlInfoHint;
	/// <summary>
	/// Paper frame index. It also decides how many hearts are active (see UpdatePaper).
	/// </summary>
	private int paper = -1;

	private Vector3 lastCoinPos;
	private Vector3 lastCoinScreenPos;
	private bool _blinkTippsie;
	private float blinkCounter;

	/// <summary>
	/// Set only when ShowCoinPause revealed the coins, so HideCoinPause hides nothing that ShowCoin
	/// put up.
	/// </summary>
	private bool shownByCoinPause;

	/// <summary>
	/// Touch mode seen at the last ShowMoveControls; Update compares against it to react once per
	/// change.
	/// </summary>
	private GlobalProfile.TouchMode oldTouchMode;

	#endregion

	#region Custom HUD Positions

	private Vector2 PaperOffset
	{
		get
		{
			// Every case, and the fallback, returns the 16:9 offset, so the aspect ratio does not
			// change the result.
			switch (Services.HUDCamera.AspectRatio)
			{
				case AspectRatios.Aspect16By9: return _data.PaperOffset16By9;
				case AspectRatios.Aspect16By10: return _data.PaperOffset16By9;
				case AspectRatios.Aspect3By2: return _data.PaperOffset16By9;
				case AspectRatios.Aspect4By3: return _data.PaperOffset16By9;
				case AspectRatios.Aspect5By4: return _data.PaperOffset16By9;
			}
			return _data.PaperOffset16By9;
		}
	}

	private Vector2 CoinPaperOffset
	{
		get
		{
			switch (Services.HUDCamera.AspectRatio)
			{
				case AspectRatios.Aspect16By9: return _data.CoinPaperOffset16By9;
				case AspectRatios.Aspect16By10: return _data.CoinPaperOffset16By9;
				case AspectRatios.Aspect3By2: return _data.CoinPaperOffset16By9;
				case AspectRatios.Aspect4By3: return _data.CoinPaperOffset16By9;
				case AspectRatios.Aspect5By4: return _data.CoinPaperOffset16By9;
			}
			return _data.CoinPaperOffset16By9;
		}
	}

	private Vector2 GetCoinNumberPosition(int index)
	{
		switch (index)
		{
			case 0: return _data.CoinNumberOffset1; 
			case 1: return _data.CoinNumberOffset2; 
			case 2: return _data.CoinNumberOffset3; 
		}
		// Only indices 0 to 2 exist, matching the three coin digits.
		throw new Exception();
	}

	private Vector2 GetCoinNumberScale(int index)
	{
		switch (index)
		{
			case 0: return _data.CoinNumberScale1;
			case 1: return _data.CoinNumberScale2;
			case 2: return _data.CoinNumberScale3;
		}
		throw new Exception();
	}

	private Vector2 HeartOneOffset { get { return _data.GetHeartOffset(0); } }
	private Vector2 HeartTwoOffset { get { return _data.GetHeartOffset(1); } }
	private Vector2 HeartThreeOffset { get { return _data.GetHeartOffset(2); } }
	private Vector2 HeartFourOffset { get { return _data.GetHeartOffset(3); } }
	private Vector2 PaperScale { get { return _data.PaperScale; } }
	private Vector2 CoinPaperScale { get { return _data.CoinPaperScale; } }
	private Vector2 CoinCoinOffset { get { return _data.CoinCoinOffset; } }
	private Vector2 CoinCoinScale { get { return _data.CoinCoinScale; } }
	private float CoinCoinJump { get { return _data.CoinCoinJump; } }
	private float CoinCoinFall { get { return _data.CoinCoinFall; } }
	public float CoinUpdateDelay { get { return _data.CoinIncrementDelay; } }
	private Vector2 HeartOneScale{ get { return _data.GetHeartScale(0); } }
	private Vector2 HeartTwoScale{ get { return _data.GetHeartScale(1); } }
	private Vector2 HeartThreeScale{ get { return _data.GetHeartScale(2); } }
	private Vector2 HeartFourScale{ get { return _data.GetHeartScale(3); } }
	
	private Vector2 CoinOffset { get { return _data.CoinOffset; } }
	public  float CoinDepth { get { return _data.CoinDepth; } }
	public Vector2 CoinScale { get { return _data.CoinScale; } }

	public Vector2 CoinPosition
	{
		get
		{
            Vector3 pos = _coinPosition.position;
            Vector3 screenPos = lastCoinScreenPos;
		
			// The viewport point is recomputed only when the coin transform is more than 0.1 units
			// from lastCoinPos (squared distance 0.01); otherwise the cached value is reused.
			if ((pos - lastCoinPos).sqrMagnitude > 0.01f)
			{
                lastCoinScreenPos = screenPos = Services.HUDCamera.camera.WorldToViewportPoint(pos);
			}

            // A HUD-camera position is carried into world-camera space through shared viewport
            // coordinates, so world objects can fly toward the HUD coin.
            return Services.WorldCamera.Camera.ViewportToWorldPoint(screenPos);
		}
	}

	public Vector2 PaperPosition(Vector2 offset)
	{
	    // Same viewport round trip as CoinPosition, offset from the health paper and not cached.
	    Vector3 pos = _paperPosition.position + (Vector3)offset;

        pos = Services.HUDCamera.camera.WorldToViewportPoint(pos);
        
        return Services.WorldCamera.Camera.ViewportToWorldPoint(pos);
	}
	
	#endregion

	public float CoinTime { get { return _data.CoinTime; } }
	
	#region Public Accessors

	public int UpdateOrder { get { return Constants.UpdateOrder.HUDManager; } }
	
    public int StartOrder { get { return Constants.StartupOrder.HUDManager; } }
	
	public Map Map { get { return _map; } }
	
	public int TargetCoinAmount { get { return Services.Player.Coins; } }
	
	public bool BlinkTippsie
	{
		get { return _blinkTippsie; }
		set
		{
			// Resetting the counter and re-activating the icon means that turning blinking off
			// always leaves the icon visible.
			_blinkTippsie = value;
			blinkCounter = 0;
			_tippsieIcon.SetActiveRecursively(true);
		}
	}
	
	public int Health
	{
		get
		{
			return health;
		}
		set
		{
			health = value;
			UpdateHealth();
		}
	}

	public int Paper
	{
		get { return paper; }
		set
		{
			paper = value;
			UpdatePaper();
		}
	}

	#endregion

	#region Constructors
	
	void Awake()
	{
		UpdateManager.Add(this);
	}
	
	#endregion

	#region Initialization & Cleanup
	
	/// <summary>
	/// Builds every HUD sprite, positions them, restores full opacity and seeds the coin counter
	/// from the saved gold. It must run before any Show/Hide or Tick call, since those use these
	/// sprites.
	/// </summary>
	public void Initialize()
	{
		// Paper
		paperSprite = Services.AnimationManager.CreateAnimation("HealthPaper", transform);
		paperSprite.GameObject.transform.localPosition = PaperOffset.ToVector3(0);
		paperSprite.PlaySingleFrame("Paper", 0);
		// The serialized transform is replaced by the created sprite's, so PaperPosition follows
		// the paper actually on screen.
		_paperPosition = paperSprite.Transform;

		// Hearts
		heartSprites = new SpriteAnimation[4];

		for (int i = 0; i < 4; i++)
		{
			heartSprites[i] = Services.AnimationManager.CreateAnimation("HealthHeart", transform);
			// Hearts are parented to the paper so they move and scale with it.
			heartSprites[i].GameObject.transform.parent = paperSprite.GameObject.transform;
			heartSprites[i].PlaySingleFrame("HeartOne", 0);
		}

		// The loop gave every heart the HeartOne animation; each now gets its own.
		heartSprites[0].PlaySingleFrame("HeartOne", 0);
		heartSprites[1].PlaySingleFrame("HeartTwo", 0);
		heartSprites[2].PlaySingleFrame("HeartThree", 0);
		heartSprites[3].PlaySingleFrame("HeartFour", 0);

		// Coins
		coinPaperSprite = Services.AnimationManager.CreateAnimation("CoinPaper", transform);
		// The coin paper starts hidden and is revealed only through ShowCoin or ShowCoinPause.
		coinPaperSprite.Visible = false;
		
		coinNumberSprites = new SpriteAnimation[numberOfNumbers];

		for (int i = 0; i < 3; i++)
		{
			coinNumberSprites[i] = Services.AnimationManager.CreateAnimation("CoinNumber", transform);
			coinNumberSprites[i].GameObject.transform.parent = coinPaperSprite.GameObject.transform;
			coinNumberSprites[i].Visible = false;
		}

		coinCoinSprite = Services.AnimationManager.CreateAnimation("CoinCoin", transform);
		coinCoinSprite.GameObject.transform.parent = coinPaperSprite.GameObject.transform;
		coinCoinSprite.Visible = false;

		// CoinPosition now tracks the coin paper sprite, not the prefab transform.
		_coinPosition = coinPaperSprite.Transform;
		
		UpdateTransforms();
		
		SetColor(1);
		
		// Storing the gold in coinNumber makes the first AnimateCoinNumber count from the saved
		// amount, not from zero.
		ForceSetCoinNumber(coinNumber = Services.ProfileManager.ActiveProfile.Gold);
		_clickHandler.Enable();
        ShowPauseIcon();
        ShowMoveControls();
	}
	
	public void Cleanup()
	{
	}

	#endregion

	#region Updating

	/// <summary>
	/// Restarts the auto-hide countdown without re-running the unfold.
	/// </summary>
	public void KeepCoinsVisible()
	{
	    coinTime = CoinTime;
	}

	public void Tick()
	{
		_toolButtons.Tick();
		
		if (BlinkTippsie)
		{
			// The counter rises 1.4 per second, and the icon shows while its whole part is even.
			// Blinking ends once it passes 12, after about 8.6 seconds.
			blinkCounter += Constants.Elapsed * 1.4f;

			Misc.SetActiveRecursively(_tippsieIcon, (int) blinkCounter % 2 == 0);
			
			if (blinkCounter > 12)
				BlinkTippsie = false;
		}
		
		#region Time Based Stuff

		if (Services.Player != null)
		Health = Services.Player.Character.Health;
		
		// A negative coinTime means the counter is idle; crossing below zero triggers the animated
		// fold exactly once.
		if (coinTime >= 0)
		{
			coinTime -= Constants.Elapsed;
			
			if (coinTime < 0)
				HideCoin();
		}
		
		if (coinCoinJump > 0)
		{
			// The jump height falls linearly at CoinCoinFall per second and is floored at zero.
			coinCoinJump -= Constants.Elapsed * CoinCoinFall;
			
			if (coinCoinJump < 0)
				coinCoinJump = 0;
		}

		coinCoinSprite.GameObject.transform.localPosition = CoinCoinOffset.ToVector3(0.05f) + new Vector3(0, coinCoinJump, 0);
		#endregion

		#region Game Start
		// Nulling the prefab afterwards makes this block run at most once, whether or not the
		// touch mode was already chosen.
		if(_controllerSelectScreenPrefab != null && controlSelect == null)
		{
			bool hasHints = Services.ProfileManager.GlobalProfile.HasSetTouchMode;
			if(!hasHints)
			{
				controlSelect = InstantiatePrefab(_controllerSelectScreenPrefab, _controllerSelectParent);
				_controllerSelectScreenPrefab = null;
	
				Transform pauseLocation = _pauseIcon.transform;
				// The pause icon transform is passed to the select screen, and
				// DoneSelectingControls clears the reference when it finishes.
				controlSelect.Show(DoneSelectingControls, pauseLocation);
			}
			else
				_controllerSelectScreenPrefab = null;
		}
		#endregion
	}
	
	void DoneSelectingControls()
	{
		controlSelect = null;
	}
	
	public void LateTick()
	{
		_saving.transform.GetChild(0).renderer.enabled = Services.ProfileManager.IsSaving;
		
		// Spins at 200 degrees per second clockwise; wrapping keeps the angle between -360 and 0
		// so the float never grows without bound.
		savingRotation -= Constants.Elapsed * 200;
		
		if (savingRotation < -360)
			savingRotation += 360;
			
		_saving.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, savingRotation));
	}
	

	void Update()
	{ 
		if ( GlobalProfile.Instance != null )
		{
			// Polls for touch-mode changes made elsewhere; ShowMoveControls updates oldTouchMode,
			// so this fires once per change.
			if ( GlobalProfile.Instance.TouchControlMode != oldTouchMode )
			{
				ShowMoveControls();
			}
		}
    }

	/// <summary>
	/// Re-parenting a fresh instance alters its local transform, so the prefab's local scale and
	/// position are copied back to place it under parent as authored.
	/// </summary>
	private static T InstantiatePrefab<T>(T prefab, Transform parent) where T : Component
	{
		T instance = Instantiate(prefab) as T;
		instance.transform.parent = parent;
		instance.transform.localScale = prefab.transform.localScale;
		instance.transform.localPosition = prefab.transform.localPosition;
		return instance;
	}
	#endregion
	
	#region Actions
	public void MaybeShowToolHint(ETool forTool)
	{                  
		if(Services.ProfileManager.GlobalProfile.TouchControlMode == GlobalProfile.TouchMode.TouchIcons)
		{
             // The hint is created lazily once and reused for later tools.
             if (controlInfoHint == null)
             {
                 controlInfoHint = InstantiatePrefab(_controlInfoHintPrefab, _controlInfoParent);
             }

            controlInfoHint.Show(forTool);
        }
    }

    public void FadeOut(float time)
    {
		Services.CoroutineManager.StartCoroutine(Fade(time, false));
    }

	public void FadeIn(float time)
	{
		Services.CoroutineManager.StartCoroutine(Fade(time, true));
	}

    public void ShowCoinPause()
    {
        // A running fold or unfold owns the coin sprites, so the pause view leaves them alone.
        if (coinPaperCoroutine != null && coinPaperCoroutine.Active)
        {
            // Do nothing
        }
        else
        {
            if ( false == coinPaperSprite.Visible && false == coinCoinSprite.Visible )
            {
                // Show
                coinPaperSprite.Visible = true;
                // Jumps straight to unfold frame 6 with no animation, unlike ShowCoin.
                coinPaperSprite.PlaySingleFrame("Unfold", 6);
                
                coinCoinSprite.Visible = true;
                coinCoinSprite.PlaySingleFrame("Spin", 0);

                for (int i = 0; i < 3; ++i)
                {
                    coinNumberSprites[i].Visible = true;
                }

                shownByCoinPause = true;
            }
        }
    }

    public void HideCoinPause()
    {
        if ( shownByCoinPause )
        {
            coinCoinSprite.Visible = false;
            for (int i = 0; i < 3; ++i)
            {
                coinNumberSprites[i].Visible = false;
            }
            coinPaperSprite.Visible = false;

            shownByCoinPause = false;
        }
    }

	public void ShowCoin()
	{
		// Stop Fading Out
        if (coinPaperCoroutine != null && coinPaperCoroutine.Active)
		{
            coinPaperSprite.Visible = true;
            Coroutines.Extensions.Stop(coinPaperCoroutine);
		}
				
		// Reset Timer
		coinTime = CoinTime;
		
		// The unfold runs only when part of the coin display is hidden; if everything already
		// shows, only the timer is refreshed.
		if (!coinPaperSprite.Visible || !coinCoinSprite.Visible)
		{
			coinPaperCoroutine = Services.CoroutineManager.StartCoroutine(WaitingForPaper(true));
		}
	}
	
	public void HideCoin(bool force = false)
	{
		// Any running fold or unfold is stopped first, so two coroutines never drive the paper at
		// once.
		if (coinPaperCoroutine != null && coinPaperCoroutine.Active)
		{
            Coroutines.Extensions.Stop(coinPaperCoroutine);
		}
		
		if (coinPaperSprite.Visible)
		{
			// The animated fold is the default; force hides everything at once, as HideAll needs.
			if (!force)
				coinPaperCoroutine = Services.CoroutineManager.StartCoroutine(WaitingForPaper(false));
			
			else
			{
				coinCoinSprite.Visible = false;
				for (int i = 0; i < 3; ++i)
				{
					coinNumberSprites[i].Visible = false;
				}
				coinPaperSprite.Visible = false;
			}
		}
	}
	
	public void ShowPaper()
	{
		paperSprite.Visible = true;
		
		foreach (SpriteAnimation sprite in heartSprites)
			sprite.Visible = true;
        
        // Reapplies the paper frame and heart activation, which HidePaper left untouched.
        UpdatePaper();
	}
	
	public void HidePaper()
	{
		paperSprite.Visible = false;
		
		foreach (SpriteAnimation sprite in heartSprites)
			sprite.Visible = false;
	}
	
	public void ShowTools()
	{
		_toolButtons.Show();
	}
	
	public void HideTools()
	{
		_toolButtons.Hide();
	}

	public void ShowMapIcon()
	{
		Misc.SetActiveRecursively(_mapIcon, true);
	}

	public void HideMapIcon()
	{
		Misc.SetActiveRecursively(_mapIcon, false);
	}
	
	public void ShowTippsie()
	{
		Misc.SetActiveRecursively(_tippsieIcon, true);
	}
	
	public void HideTippsie()
	{
		Misc.SetActiveRecursively(_tippsieIcon, false);
	}

	public void ShowMoveControls()
	{
		// The movement cross appears only in TouchIcons mode; the mode is recorded for Update's
		// change check.
		if ( GlobalProfile.Instance.TouchControlMode == GlobalProfile.TouchMode.TouchIcons )
		{
			Misc.SetActiveRecursively(_moveCross, true);
		}
		else
		{
			Misc.SetActiveRecursively(_moveCross, false);
		}
		oldTouchMode = GlobalProfile.Instance.TouchControlMode;
	}

	public void HideMoveControls()
	{
		Misc.SetActiveRecursively(_moveCross, false);
	}

	public void ShowPauseIcon()
	{
		Misc.SetActiveRecursively(_pauseIcon, true);
	}
	
	public void HidePauseIcon()
	{
		Misc.SetActiveRecursively(_pauseIcon, false);
		// Hiding pause also hides the move cross, which is why Show restores both together.
		HideMoveControls();
	}
	
	public struct HUDShowState
	{
		public bool paper;
		public bool tools;
		public bool coins;
		public bool mapIcon;
		public bool tippsie;
		public bool pause;
	}
	
	/// <summary>
	/// Records what was visible, then hides everything at once, including a forced, unanimated coin
	/// hide. Passing the returned state to Show brings back exactly those parts.
	/// </summary>
	public HUDShowState HideAll()
	{
		HUDShowState state = new HUDShowState();
		state.paper = paperSprite.Visible;
		state.tools = _toolButtons.Visible;
        state.coins = coinPaperSprite.Visible;
		state.mapIcon = _mapIcon.active;
		state.tippsie = _tippsieIcon.active;
		state.pause = _pauseIcon.active;
		
		HidePaper();
		HideTools();
        HideCoin(true);
		HideMapIcon();
		HideTippsie();
		HidePauseIcon();
		
		return state;
	}
	
	public void Show(HUDShowState state)
	{
		if (state.paper)
			ShowPaper();
		if (state.tools)
			ShowTools();
        if (state.coins)
            ShowCoin();
		if (state.mapIcon)
			ShowMapIcon();
		if (state.tippsie)
			ShowTippsie();		
		if (state.pause)
		{
			ShowPauseIcon();
            ShowMoveControls();
		}
	}
	#endregion
	#region GUI
	
	#region HUD Icons
	
	private void GUI_Weapon()
	{
		Services.Player.AttackInput(InputAction.Press);
	}
	
	private void GUI_TeleportWand()
	{
		Services.Player.TeleportWandInput(InputAction.Press);
	}
	
	private void GUI_TeleportTarget()
	{
		Services.Player.TeleportTargetInput(InputAction.Press);
	}
	
	private void GUI_IceWand()
	{
		Services.Player.IceWandInput(InputAction.Press);
	}
	
	private void GUI_Tippsie()
	{
		// Input reaches the player only while the HUD layer, or the HUD tap layer, is current.
		if (Manager.CurrentLayer == Layer.HUD || Manager.CurrentLayer == Layer.HUDTap)
			Services.Player.Tippsie(InputAction.Press);
	}
	
	private void GUI_Map()
	{
		if (Manager.CurrentLayer == Layer.HUD || Manager.CurrentLayer == Layer.Menu)
			Services.Player.Map(InputAction.Press);
	}
	
	private void GUI_Pause()
	{
		// Toggles the pause menu depending on whether the HUD or the pause layer is current.
		if (Manager.CurrentLayer == Layer.HUD)
			PauseMenuController.Show();
		
		else if (Manager.CurrentLayer == Layer.Pause)
            PauseMenuController.Hide();
	}
	
	#endregion
	#region Paper

	/// <summary>
	/// Unfolding shows the coin and digits only after the Unfold animation finishes. Folding hides
	/// them first, then folds the paper and hides it at the end. The checks run once per frame.
	/// </summary>
	private IEnumerator WaitingForPaper(bool unwrapping)
	{
		if (unwrapping)
		{
			coinPaperSprite.Visible = true;
			coinPaperSprite.Play("Unfold");
			
			while (!coinPaperSprite.IsDone)
				yield return null;

			coinCoinSprite.Visible = true;
			coinCoinSprite.Play("Spin");

			for (int i = 0; i < 3; ++i)
			{
				coinNumberSprites[i].Visible = true;
			}
		}

		else
		{
			coinCoinSprite.Visible = false;
			
			for (int i = 0; i < 3; ++i)
			{
				coinNumberSprites[i].Visible = false;
			}
			
			coinPaperSprite.Play("Fold");
			
			while (!coinPaperSprite.IsDone)
				yield return null;
			
			coinPaperSprite.Visible = false;
		}
	}
	
	/// <summary>
	/// Tells the paper to display new coin number and animates the transition.
	/// </summary>
	public void GetCoins()
	{
		ShowCoin();
		Services.CoroutineManager.StartCoroutine(AnimateCoinNumber());
	}
	
	/// <summary>
	/// Waits CoinUpdateDelay, then counts the digits from coinNumber to the player's coins. Gains
	/// run at 30 coins per second and losses at 60. For example, going from 45 to 105 gives a diff
	/// of -60, which takes 2 seconds.
	/// </summary>
	private IEnumerator AnimateCoinNumber()
	{
		yield return Core.Utility.Coroutines.WaitForTime(CoinUpdateDelay);
		
		int startCoins = coinNumber;
		int coinDiff = coinNumber - TargetCoinAmount;
		// This local shadows the coinTime field; here it is the animation duration, not the
		// visibility countdown.
		float coinTime = Mathf.Abs(coinDiff);
		
		if (coinDiff < 0)
			coinTime /= 30.0f;
		else
			coinTime /= 60.0f;
		
		Timer timer = new Timer(coinTime);
		
		while (!timer.Done)
		{
			// TargetCoinAmount is read each frame, so coins gained mid-animation move the end
			// value. SetCoinNumber also keeps resetting the field timer so the paper stays open
			// while counting.
			SetCoinNumber((int)Mathf.Lerp(startCoins, TargetCoinAmount, timer.Percent));
			yield return null;
		}
		
		SetCoinNumber(TargetCoinAmount);
		coinNumber = TargetCoinAmount;
		timer.Destroy();
	}
	
	public void ForceSetCoinNumber(int number)
	{
		// Clamps to 0..999 and zero-pads to three characters, so 7 becomes "007". Each digit
		// character names the animation its sprite plays. Unlike SetCoinNumber, it leaves the
		// visibility timer alone.
		if (number > 999)
			number = 999;
		
		if (number < 0)
			number = 0;
		
		string numberString = number.ToString("D3");
		
		int i = 0;
		foreach (char c in numberString)
			coinNumberSprites[i++].Play(c.ToString());
	}
	
	private void SetCoinNumber(int number)
	{
		if (number > 999)
			number = 999;

		if (number < 0)
			number = 0;

		// This is the field timer, so each digit update keeps the coin paper from folding.
		coinTime = CoinTime;
		
		string numberString = number.ToString("D3");
		if (numberString.Length <= numberOfNumbers && numberString.Length > -1)
		{
			int i = 0;
			foreach (char c in numberString)
				coinNumberSprites[i++].Play(c.ToString());
		}
		else
			throw new Exception("Invalid number of coins: " + number);
	}
	
	public void CoinJump()
	{
		coinCoinJump = CoinCoinJump;
	}
	
	#endregion
	#region Helper Methods

	private IEnumerator Fade(float time, bool fadeIn)
	{
        // Alpha follows counter/time: fading in over 2 seconds, counter 1 gives alpha 0.5. The
        // final SetColor snaps to exactly 1 or 0.
        float alpha = fadeIn ? 0 : 1;
		float counter = fadeIn ? 0 : time;
        float step = Constants.Elapsed * (fadeIn ? 1f : -1f);

		while (fadeIn ? counter < time : counter > 0)
		{
			counter += step;

            alpha = counter / time;

			SetColor(alpha);
			
			yield return null;
		}

		SetColor(fadeIn ? 1 : 0);
    }
    
    /// <summary>
    /// Only the health paper and hearts fade; coin sprites keep their alpha.
    /// </summary>
    private void SetColor(float alpha)
    {
        for (int i = 0; i < 4; ++i)
        {
            heartSprites[i].Alpha = alpha;
        }

        paperSprite.Alpha = alpha;
    }

	/// <summary>
	/// Each heart holds four quarters filled in order. Health 10 gives [4, 4, 2, 0], and values
	/// outside 0..16 are clamped per heart.
	/// </summary>
	private void UpdateHealth()
	{
		hearts[0] = Mathf.Clamp(health, 0, 4);
		hearts[1] = Mathf.Clamp(health - 4, 0, 4);
		hearts[2] = Mathf.Clamp(health - 8, 0, 4);
		hearts[3] = Mathf.Clamp(health - 12, 0, 4);
		
		heartSprites[0].PlaySingleFrame("HeartOne", hearts[0]);
		heartSprites[1].PlaySingleFrame("HeartTwo", hearts[1]);
		heartSprites[2].PlaySingleFrame("HeartThree", hearts[2]);
		heartSprites[3].PlaySingleFrame("HeartFour", hearts[3]);
	}
	
	private void UpdatePaper()
	{
		// The paper size sets how many hearts exist: paper 8 activates hearts two and three (8 >
		// 3, 8 > 7) but not four. Heart one is never switched off here.
		paperSprite.PlaySingleFrame("Paper", paper);
		heartSprites[1].GameObject.active = paper > 3;
		heartSprites[2].GameObject.active = paper > 7;
		heartSprites[3].GameObject.active = paper > 11;
	}
	#endregion
	#endregion

	#region Stupid Map Blue Thing

	/// <summary>
	/// Only the map icon's pivot point, carried into world-camera space, is tested against rect,
	/// not its full bounds.
	/// </summary>
	public bool IntersectsHUD(Rect rect)
	{
		if (_mapIcon != null)
		{
			Camera hudCamera = Services.HUDCamera.camera;
			Vector3 viewportPosition = hudCamera.WorldToViewportPoint(_mapIcon.transform.position);
		    Vector3 world = Services.WorldCamera.Camera.ViewportToWorldPoint(viewportPosition);
			if (rect.Contains(new Vector2(world.x, world.y)))
			{
				return true;
			}
		}

		return false;
	}
	#endregion

	#region Apply all of the custom positions
	
	void UpdateTransforms()
	{
        // The z values layer the sprites: paper at 0.5, hearts at 0.05 inside it, coin paper at
        // -0.5 and digits at -0.05 inside that.
        paperSprite.GameObject.transform.localPosition = PaperOffset.ToVector3() + new Vector3(0, 0, 0.5f);
        paperSprite.GameObject.transform.localScale = new Vector3(PaperScale.x, PaperScale.y, 1);
		
		heartSprites[0].GameObject.transform.localPosition = HeartOneOffset.ToVector3(0.05f);
        heartSprites[1].GameObject.transform.localPosition = HeartTwoOffset.ToVector3(0.05f);
        heartSprites[2].GameObject.transform.localPosition = HeartThreeOffset.ToVector3(0.05f);
        heartSprites[3].GameObject.transform.localPosition = HeartFourOffset.ToVector3(0.05f);
		heartSprites[0].GameObject.transform.localScale = new Vector3(HeartOneScale.x, HeartOneScale.y, 1);
		heartSprites[1].GameObject.transform.localScale = new Vector3(HeartTwoScale.x, HeartTwoScale.y, 1);
		heartSprites[2].GameObject.transform.localScale = new Vector3(HeartThreeScale.x, HeartThreeScale.y, 1);
		heartSprites[3].GameObject.transform.localScale = new Vector3(HeartFourScale.x, HeartFourScale.y, 1);
		
        coinPaperSprite.GameObject.transform.localPosition = CoinPaperOffset.ToVector3(-0.5f);
		coinPaperSprite.GameObject.transform.localScale = new Vector3(CoinPaperScale.x, CoinPaperScale.y, 1);

		for (int i = 0; i < 3; ++i)
		{
            coinNumberSprites[i].GameObject.transform.localPosition = new Vector3(GetCoinNumberPosition(i).x, GetCoinNumberPosition(i).y, -0.05f);
			coinNumberSprites[i].GameObject.transform.localScale = new Vector3(GetCoinNumberScale(i).x, GetCoinNumberScale(i).y, 1);
		}
        
		// Only the coin's scale is set here; Tick writes its position every frame, adding the jump
		// height.
		coinCoinSprite.GameObject.transform.localScale = new Vector3(CoinCoinScale.x, CoinCoinScale.y, 1);
	}
	
	#endregion
}
