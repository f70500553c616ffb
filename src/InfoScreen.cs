/*
 * Shows the pop-up that follows opening a chest. Begin locks pausing, hides the HUD coin and
 * paper, registers End as the back action and starts the Show coroutine. Show animates the item
 * rising out of the chest, then either fills the text panel from a message key or hands a card to
 * the card info screen, and waits for a full press and release. End tears the screen down and
 * unlocks pausing. For paper, End also starts the Paper coroutine, which flies the item to the HUD
 * paper counter and increments the stored piece count; Show waits while that flight is still
 * running because both move the same item sprite.
 */
using System.Collections;
using UnityEngine;
using Coroutines;
using Constants = Core.Constants;
using Core.Utility;

public class InfoScreen : MonoBehaviour
{
    public enum Screen
    {
        IceWand,
        PortalWand,
        FireSword,
        Paper,
        Map,
        Card
    }
	
    [SerializeField]
    private PackedSprite _screen;
    [SerializeField]
    private PackedSprite _tippsie;
    [SerializeField]
    private PackedSprite _item;
    [SerializeField]
    private PackedSprite _title;
    [SerializeField]
    private TextMesh _textMesh;
	
    [SerializeField]
    private ConfigText _configText;
    [SerializeField]
    private TippsiesTips _tippsiesTips;

    [SerializeField]
    private CardInfoScreen _cardInfoScreen;

    [SerializeField]
    private AudioSource _paperFlyingSound;

    [SerializeField]
    private AudioSource _paperInstructionsPopUpSound;

    [SerializeField]
    private AudioSource _paperFuseSound;

    [SerializeField]
    private AudioSource _paperFromChestSound;

    [SerializeField]
    private AudioSource _mapFromChestSound;

    [SerializeField]
    private AudioSource _fireSwordFromChestSound;

    [SerializeField]
    private AudioSource _iceWandFromChestSound;

    [SerializeField]
    private AudioSource _portalWandFromChestSound;

    [SerializeField]
    private AudioSource _cardFromChestSound;

    /// <summary>
    /// Captured in Start from the scene layout; Show restores both before the text panel appears
    /// and reuses the z so the item keeps the screen's depth while rising from the chest.
    /// </summary>
    private Vector3 startItemPosition;
    private Vector3 startItemScale;

    /// <summary>
    /// Handle End uses to stop Show, so an End from the back button doesn't leave Show still
    /// waiting for input.
    /// </summary>
    private ICoroutineID showCoroutine;
    /// <summary>
    /// Non-null while Paper runs; Paper clears it when done and Show polls it before touching the
    /// item.
    /// </summary>
    private ICoroutineID paperCoroutine;

    /// <summary>
    /// Set to 3 by Begin and reduced by Constants.Elapsed each fixed step while positive.
    /// </summary>
    private float cooldown;

    private AudioSource loopSound;
    /// <summary>
    /// Show first reads this only after its first yield, so setting it in Begin after
    /// StartCoroutine is in time; End uses it to choose the fly-to-HUD path.
    /// </summary>
    private bool isPaper;

    /// <summary>
    /// Kept so End, which takes no arguments, knows which tool hint to offer.
    /// </summary>
    private Screen screenType;

    /// <summary>
    /// True only when all six parts are active; setting it switches all six together, including the
    /// item, so the item must be re-activated separately when it has to stay visible.
    /// </summary>
    public bool Visible
    {
        get { return _title.gameObject.active && _screen.gameObject.active && _item.gameObject.active && _tippsie.gameObject.active && _textMesh.gameObject.active && _cardInfoScreen.gameObject.active; }
        set
        {
            _title.gameObject.active = _screen.gameObject.active = _item.gameObject.active = _tippsie.gameObject.active = _textMesh.gameObject.active = _cardInfoScreen.gameObject.active = value;
        }
    }

    public TippsiesTips TippsiesTips
    {
        get
        {
            return _tippsiesTips;
        }
    }

    /// <summary>
    /// Hides everything and records the item's scene position and scale before any Begin call moves
    /// it.
    /// </summary>
    public void Start()
    {
        _cardInfoScreen.Deactivate();
        Visible = false;
        startItemPosition = _item.transform.localPosition;
        startItemScale = _item.transform.localScale;
    }

    /// <summary>
    /// Removes End from the back-button stack so a destroyed screen is not called back.
    /// </summary>
    void OnDestroy()
    {
        BackButton.PopBackAction(End);
    }

    public void FixedUpdate()
    {
        if (cooldown > 0f)
        {
            cooldown -= Constants.Elapsed;
        }
    }

    /// <summary>
    /// Pausing is locked under the key "info" and only End unlocks it with the same key. End is
    /// pushed as the back action after Show starts, so pressing back at any point runs End.
    /// </summary>
    public void Begin(Screen screen, Chest chest)
    {
        PauseMenuController.LockPausing("info");

        Services.HUD.HideCoin(false);
        Services.HUD.HidePaper();
        showCoroutine = Services.CoroutineManager.StartCoroutine(Show(screen, chest), null, CoroutineLayer.Top);

        isPaper = screen == Screen.Paper;
        cooldown = 3f;

        BackButton.PushBackAction(End);
    }

    IEnumerator Show(Screen screen, Chest chest)
    {
        screenType = screen;

        // Waits for a previous paper flight to finish, since Paper still drives the item sprite's
        // position, scale and visibility.
        while (paperCoroutine != null)
            yield return null;

        _item.PlayAnim("IceWand");
        switch (screen)
        {
            case Screen.IceWand:
                _item.PlayAnim("IceWand");
                Services.AudioManager.PlayOneShot(_iceWandFromChestSound, AudioManager.AudioLayer.Chest);
                break;
            case Screen.PortalWand:
                _item.PlayAnim("PortalWand");
                Services.AudioManager.PlayOneShot(_portalWandFromChestSound, AudioManager.AudioLayer.Chest);
                break;

            case Screen.FireSword:
                _item.PlayAnim("FireSword");
                Services.AudioManager.PlayOneShot(_fireSwordFromChestSound, AudioManager.AudioLayer.Chest);
                break;

            case Screen.Paper:
                _item.PlayAnim("PaperCrumple");
                Services.AudioManager.PlayOneShot(_paperFromChestSound, AudioManager.AudioLayer.Chest);
                break;

            case Screen.Map:
                _item.PlayAnim("Map");
                Services.AudioManager.PlayOneShot(_mapFromChestSound, AudioManager.AudioLayer.Chest);
                break;

            case Screen.Card:
                _item.PlayAnim("Card");
                Services.AudioManager.PlayOneShot(_cardFromChestSound, AudioManager.AudioLayer.Chest);
                break;
        }
        // Places the item at the chest in world space, nudges it +0.5 x and -0.5 y in local space,
        // and restores the start z; scale starts at zero so it grows in.
        _item.transform.position = chest.transform.position;
        var pos = _item.transform.localPosition;
        pos.x += 0.5f;
        pos.y -= 0.5f;
        pos.z = startItemPosition.z;
        _item.transform.localPosition = pos;
        _item.transform.localScale = Vector3.zero;
        _item.gameObject.active = true;

        yield return null;

        float counter = 0f;
        float time = 0.5f;
        Vector3 startPos = _item.transform.localPosition;
        // Rise and grow over 0.5: position moves 1.25 units up and scale goes from 0 to 1, both
        // smoothstepped; e.g. at counter 0.25, f is 0.5. Paper switches from the crumple clip to
        // its idle loop once the crumple stops.
        while ((counter += Constants.Elapsed) < time)
        {
            float f = counter / time;
            _item.transform.localPosition = Misc.SmoothStep(startPos, startPos + new Vector3(0f, 1.25f, 0f), f);
            float scale = Misc.SmoothStep(0f, 1f, f);
            _item.transform.localScale = new Vector3(scale, scale, scale);
            if (isPaper && !_item.IsAnimating())
            {
                _item.PlayAnim("PaperIdle");
            }
            yield return null;
        }

        counter = 0f;
        time = 1f;
        // Pulses for 1: scale = 1 + 0.05·sin(3·counter), peaking near 1.05 at counter 0.52 and
        // back to about 1.007 at counter 1.
        while ((counter += Constants.Elapsed) < time)
        {
            float scale = 1f + Mathf.Sin(counter * 3f) * 0.05f;
            _item.transform.localScale = new Vector3(scale, scale, scale);

            yield return null;
        }

        // Paper opens the text panel only when the stored piece count is 0 or 3; otherwise End
        // runs at once, stops this coroutine and the paper flies to the HUD.
        if (isPaper && Services.ProfileManager.ActiveProfile.PaperPieces != 0 && Services.ProfileManager.ActiveProfile.PaperPieces != 3)
        {
            End();
            yield break;
        }

        Services.AudioManager.Play(_paperInstructionsPopUpSound, AudioManager.AudioLayer.Chest);

        // Non-card items go back to the stored position and scale and wait one frame before the
        // panel appears.
        if (screen != Screen.Card)
        {
            _item.transform.localPosition = startItemPosition;
            _item.transform.localScale = startItemScale;

            yield return null;

            Visible = true;
            _cardInfoScreen.Deactivate();
            _title.PlayAnim("Title");
            _screen.PlayAnim("Screen");
            _tippsie.PlayAnim("Drunk");

            // Builds the text key: paper with 11 pieces uses InfoScreenPaper4, other paper counts
            // use the count mod 4 (3 gives InfoScreenPaper3), maps append NumMaps, and the rest
            // append the enum name, e.g. InfoScreenFireSword.
            string msg;
            if (isPaper)
            {
                if (Services.ProfileManager.ActiveProfile.PaperPieces == 11)
                {
                    msg = "InfoScreenPaper4";
                }
                else
                {
                    msg = "InfoScreenPaper" + (Services.ProfileManager.ActiveProfile.PaperPieces % 4);
                }
            }
            else if (screen == Screen.Map)
            {
                msg = "InfoScreenMap" + Services.ProfileManager.ActiveProfile.NumMaps;
            }
            else
            {
                msg = "InfoScreen" + screen;
            }
            _configText.String = msg;
			
			Debug.LogError("InfoScreen: ---->" + _configText.String);
			
			
            _textMesh.font.material.color = Color.black;
        }
        else
        {
            // Cards hide the item sprite and let the card info screen show the card at
            // chest.CardIndex instead of the text panel.
            _item.gameObject.active = false;
            _cardInfoScreen.Activate(Services.CardHolder, Services.CardHolder.GetCardForIndex(chest.CardIndex), null, null);
        }

        //While we haven't pressed any button we will wait
        while (true)
        {
            // Either the attack axis or the left mouse button counts, and End waits for release so
            // the same press is not still held as the screen closes.
            if (UnityEngine.Input.GetAxisRaw("Attack") > 0f || UnityEngine.Input.GetMouseButton(0))
            {
                //Wait until we release the input
                while (UnityEngine.Input.GetAxisRaw("Attack") > 0f || UnityEngine.Input.GetMouseButton(0))
                    yield return null;

                //Then end
                End();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Can run from the back button or from Show, so it removes its own back action and stops Show
    /// first to avoid running twice.
    /// </summary>
    public void End()
    {
        BackButton.PopBackAction(End);
        showCoroutine.Stop();

        Services.Player.EndGainItemAnimation();
        // Paper keeps the item active after Visible hides the rest, because Paper flies that
        // sprite to the HUD. Other items hide everything, show the HUD paper again, and offer a
        // hint for the three tools only.
        if (isPaper)
        {
            Visible = false;
            _item.gameObject.active = true;
            paperCoroutine = Services.CoroutineManager.StartCoroutine(Paper(), null, CoroutineLayer.Top);
        }
        else
        {
            _cardInfoScreen.Deactivate();
            Visible = false;
            Services.HUD.ShowPaper();

            if (screenType == Screen.FireSword)
            {
                Services.HUD.MaybeShowToolHint(ETool.FireSword);
            }
            else if (screenType == Screen.IceWand)
            {
                Services.HUD.MaybeShowToolHint(ETool.IceWand);
            }
            else if (screenType == Screen.PortalWand)
            {
                Services.HUD.MaybeShowToolHint(ETool.TeleportWand);
            }
        }

        // Balances the LockPausing call made in Begin.
        PauseMenuController.UnlockPausing("info");
    }

    IEnumerator Paper()
    {
        Services.HUD.ShowPaper();
        _item.PlayAnim("PaperFlop");
        // The flying sound is parented here so it follows this object, and it is destroyed when
        // the flight ends.
        loopSound = Services.AudioManager.Play(_paperFlyingSound, (Vector2)transform.position);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;

        float counter = 0f;
        // Start and end stay in viewport space and are converted back to world points each frame,
        // so the path follows the camera. The target steps 0.052 right per pair of pieces and
        // 0.0555 down for odd counts: 3 pieces give (0.195, -0.077).
        Vector2 startSP = Services.WorldCamera.Camera.WorldToViewportPoint(_item.transform.position);
        Vector2 numPaperOffset = new Vector2(0.143f, -0.0215f) + new Vector2(0.052f, 0f) * (Services.ProfileManager.ActiveProfile.PaperPieces / 2);
        if (Services.ProfileManager.ActiveProfile.PaperPieces % 2 == 1)
            numPaperOffset.y -= 0.0555f;

        // Aspect ratio relative to 16:9, so the end scale shrinks on narrower screens; e.g.
        // 1920×1200 gives 1.6 / 1.778 = 0.9 and an end scale of 0.585.
        float scale = (float)UnityEngine.Screen.width / UnityEngine.Screen.height / (16f / 9f);
        Vector2 endSP = Services.WorldCamera.Camera.WorldToViewportPoint(Services.HUD.PaperPosition(numPaperOffset));
        // Flies for 2.5 along a quadratic Bézier whose control point has the start's x and the
        // end's y, so it leaves vertically and arrives horizontally; scale runs linearly from 1.5
        // to the end scale, and z is pinned at -300.5.
        while ((counter += Constants.Elapsed) < 2.5f)
        {
            Vector2 startPosition = Services.WorldCamera.Camera.ViewportToWorldPoint(startSP);
            Vector2 endPosition = Services.WorldCamera.Camera.ViewportToWorldPoint(endSP);
            Vector2 midPosition = new Vector2(startPosition.x, endPosition.y);

            float f = counter / 2.5f;
            Vector3 newPos = Misc.QuadraticBezierCurve(startPosition, midPosition, endPosition, f);
            newPos.z = -300.5f;
            _item.transform.localScale = Misc.LinearStep(new Vector3(1.5f, 1.5f, 1.5f), new Vector3(0.65f, 0.65f, 0.65f) * scale, f);
            _item.transform.position = newPos;

            yield return null;
        }

        // Snaps to the exact end point because the loop stops before f reaches 1.
        Vector2 finalPosition = Services.WorldCamera.Camera.ViewportToWorldPoint(endSP);
        _item.transform.position = finalPosition;
        _item.gameObject.active = false;
        // The HUD counter is incremented first and the stored count is set to that result, so both
        // match.
        Services.ProfileManager.ActiveProfile.PaperPieces = ++Services.HUD.Paper;

        Services.Player.SetHealth(999);

        // Clearing this lets a waiting Show continue.
        paperCoroutine = null;
        Destroy(loopSound);
        Services.AudioManager.PlayOneShot(_paperFuseSound);
    }
}
