/*
 * Runs a dialogue cutscene between a left and a right pair of character sprites. Awake hides
 * everything, switches the pause mode to cutscene, records start poses, derives end poses and
 * sizes the camera; Initialize hides the HUD, starts the Intro fade and moves straight to step 0.
 * Tick, registered with UpdateManager, advances a step on accept, attack or click once no intro,
 * outro or focus animation is running and a short cooldown has passed. Each later step runs
 * FocusChanged, which eases sprites in or out by focus change and then shows the step's text and
 * animations; past the last step Outro fades everything out.
 */
using System.Collections;
using Core;
using Core.Utility;
using UnityEngine;

public class CutsceneController : MonoBehaviour, IUpdatable
{
    [SerializeField]
    private CutsceneSteps _cutsceneSteps;

    [SerializeField]
    private CutsceneText _cutsceneText;

    [SerializeField]
    private GameObject _textBackground;

    [SerializeField]
    private PackedSprite _leftSprite;

    [SerializeField]
    private PackedSprite _leftBackSprite;

    [SerializeField]
    private PackedSprite _rightSprite;

    [SerializeField]
    private PackedSprite _rightBackSprite;

    [SerializeField]
    private GameObject _faderObject;

    [SerializeField]
    private GameObject _pointer;

    /// <summary>
    /// Each coroutine id doubles as a running flag: it is set when the coroutine starts and set
    /// back to null by that coroutine at its end, and Tick ignores input while any of them is
    /// non-null.
    /// </summary>
    private Coroutines.ICoroutineID introCoroutine;

    private Coroutines.ICoroutineID outroCoroutine;

    private Coroutines.ICoroutineID focusCoroutine;

    /// <summary>
    /// -1 until the first Progress; equals Steps.Length once every step has played.
    /// </summary>
    private int _stepIndex;

    /// <summary>
    /// Seconds of input lockout, set to 0.1 at the end of FocusChanged and counted down in Tick.
    /// </summary>
    private float cooldownTime;

    /// <summary>
    /// Start poses are read from the scene in Awake; end poses are the start poses moved 2 units
    /// toward the centre (2.2 for back sprites), so focused characters step inward.
    /// </summary>
    private Vector3 leftBackStartPosition;

    private Vector3 rightBackStartPosition;

    private Vector3 leftStartPosition;

    private Vector3 rightStartPosition;

    private Vector3 leftBackEndPosition;

    private Vector3 rightBackEndPosition;

    private Vector3 leftEndPosition;

    private Vector3 rightEndPosition;

    /// <summary>
    /// Scales come from the left sprites only; the right sprites reuse them with x negated in
    /// FocusChanged, so they are drawn mirrored.
    /// </summary>
    private Vector3 startScale;

    private Vector3 endScale;

    private Vector3 startBackScale;

    private Vector3 endBackScale;

    /// <summary>
    /// What HideAll returned in Initialize, given back to HUD.Show in Cleanup.
    /// </summary>
    private HUD.HUDShowState hudState;

    /// <summary>
    /// 60% grey tint for characters out of focus; focused ones ease to white.
    /// </summary>
    private Color fadeOutColor = new Color(0.6f, 0.6f, 0.6f, 1f);

    /// <summary>
    /// Null once the index passes the last step, which is how Progress knows to end. At -1 the
    /// array index would be out of range, so it is read only after Progress has incremented.
    /// </summary>
    private CutsceneSteps.Step CurrentStep
    {
        get
        {
            if (_stepIndex < _cutsceneSteps.Steps.Length)
            {
                return _cutsceneSteps.Steps[_stepIndex];
            }
            return null;
        }
    }

    /// <summary>
    /// True only on the step where the left side gains focus: the previous step lacked it and this
    /// one has it. Before the first step the previous state counts as focused, so step 0 never
    /// reports a gain. Example: LeftFocused false then true gives true at index 1.
    /// </summary>
    private bool LeftFocused
    {
        get
        {
            int previousIndex = _stepIndex - 1;
            bool wasFocused = (previousIndex < 0) ? true : _cutsceneSteps.Steps[previousIndex].LeftFocused;
            bool isFocused = (_stepIndex < 0) ? false : _cutsceneSteps.Steps[_stepIndex].LeftFocused;
            return !wasFocused && isFocused;
        }
    }

    /// <summary>
    /// Same edge test as LeftFocused, on the right-side flags.
    /// </summary>
    private bool RightFocused
    {
        get
        {
            int previousIndex = _stepIndex - 1;
            bool wasFocused = (previousIndex < 0) ? true : _cutsceneSteps.Steps[previousIndex].RightFocused;
            bool isFocused = (_stepIndex < 0) ? false : _cutsceneSteps.Steps[_stepIndex].RightFocused;
            return !wasFocused && isFocused;
        }
    }

    /// <summary>
    /// True when the previous step had the left focused and this one does not. At step 0 a step
    /// without left focus counts as a loss, since the missing previous step is treated as focused.
    /// </summary>
    private bool LeftUnfocused
    {
        get
        {
            int previousIndex = _stepIndex - 1;
            bool wasFocused = (previousIndex < 0) ? true : _cutsceneSteps.Steps[previousIndex].LeftFocused;
            bool isFocused = (_stepIndex < 0) ? false : _cutsceneSteps.Steps[_stepIndex].LeftFocused;
            return wasFocused && !isFocused;
        }
    }

    /// <summary>
    /// Same loss test as LeftUnfocused, on the right-side flags.
    /// </summary>
    private bool RightUnfocused
    {
        get
        {
            int previousIndex = _stepIndex - 1;
            bool wasFocused = (previousIndex < 0) ? true : _cutsceneSteps.Steps[previousIndex].RightFocused;
            bool isFocused = (_stepIndex < 0) ? false : _cutsceneSteps.Steps[_stepIndex].RightFocused;
            return wasFocused && !isFocused;
        }
    }

    public int UpdateOrder
    {
        get
        {
            return 0;
        }
    }

    public int StartOrder
    {
        get
        {
            return 0;
        }
    }

    private bool IsIntroing
    {
        get
        {
            return introCoroutine != null;
        }
    }

    private bool IsOutroing
    {
        get
        {
            return outroCoroutine != null;
        }
    }

    /// <summary>
    /// Everything starts fully transparent so Intro can fade it in; registration for GameUpdate and
    /// the cutscene pause mode happen here, before Initialize.
    /// </summary>
    private void Awake()
    {
        _stepIndex = -1;
        UpdateManager.Add(this, UpdateLayer.GameUpdate);
        Pauser.Cutscene();
        _faderObject.renderer.material.color = new Color(0, 0, 0, 0);
        _textBackground.renderer.material.color = new Color(0, 0, 0, 0);
        _leftSprite.renderer.material.color = new Color(0, 0, 0, 0);
        _leftBackSprite.renderer.material.color = new Color(0, 0, 0, 0);
        _rightSprite.renderer.material.color = new Color(0, 0, 0, 0);
        _rightBackSprite.renderer.material.color = new Color(0, 0, 0, 0);
        _pointer.renderer.material.color = new Color(0, 0, 0, 0);
        leftBackStartPosition = _leftBackSprite.transform.position;
        rightBackStartPosition = _rightBackSprite.transform.position;
        leftStartPosition = _leftSprite.transform.position;
        rightStartPosition = _rightSprite.transform.position;
        Vector3 offset = new Vector3(2, 0, 0);
        leftEndPosition = leftStartPosition + offset;
        rightEndPosition = rightStartPosition - offset;
        leftBackEndPosition = leftBackStartPosition + offset * 1.1f;
        rightBackEndPosition = rightBackStartPosition - offset * 1.1f;
        startScale = _leftSprite.transform.localScale;
        // Focused sprites become 0.05 narrower in x and 0.05 larger in y and z.
        float scaleOffset = 0.05f;
        endScale = startScale + new Vector3(-scaleOffset, scaleOffset, scaleOffset);
        startBackScale = _leftBackSprite.transform.localScale;
        endBackScale = startBackScale + new Vector3(-scaleOffset, scaleOffset, scaleOffset);
        // orthographicSize = 14 * (4/3) / aspect, so 4:3 gives 14 and 16:9 gives 10.5. When the
        // screen is narrower than 16:9 the camera is raised by 16/aspect - 9 (4:3 gives 12 - 9 =
        // 3); otherwise y is 0.
        float targetAspect = 16f / 9f;
        float aspect = (float)Screen.width / (float)Screen.height;
        camera.orthographicSize = 14f * (4f / 3f / aspect);
        float targetHeight = 16f / targetAspect;
        float cameraOffset = Mathf.Max(0f, 16f / aspect - targetHeight);
        Vector3 localPosition = camera.transform.localPosition;
        localPosition.y = cameraOffset;
        camera.transform.localPosition = localPosition;
    }

    /// <summary>
    /// Progress runs while IsIntroing is already true, so step 0 takes the branch that plays its
    /// animations and places the pointer at once, without FocusChanged.
    /// </summary>
    public void Initialize()
    {
        hudState = Services.HUD.HideAll();
        introCoroutine = Services.CoroutineManager.StartCoroutine(Intro());
        Progress();
    }

    /// <summary>
    /// Fades the black overlay to 40% over 0.3 s, waits 0.15 s on the Always layer, fades the text
    /// background to white over 0.2 s, then fades all four sprites in to the grey tint over 0.2 s.
    /// One Timer is reused through Restart and destroyed at the end.
    /// </summary>
    private IEnumerator Intro()
    {
        Timer timer = new Timer(0.3f);
        while (!timer.Done)
        {
            float percent = timer.Percent;
            _faderObject.renderer.material.color = Misc.SmoothStep(new Color(0, 0, 0, 0), new Color(0, 0, 0, 0.4f), percent);
            yield return null;
        }
        _faderObject.renderer.material.color = new Color(0, 0, 0, 0.4f);
        yield return Core.Utility.Coroutines.WaitForTime(0.15f, UpdateLayer.Always);
        timer.Restart(0.2f);
        while (!timer.Done)
        {
            yield return null;
            float percent = timer.Percent;
            _textBackground.renderer.material.color = Misc.SmoothStep(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), percent);
        }
        timer.Restart(0.2f);
        while (!timer.Done)
        {
            yield return null;
            float percent = timer.Percent;
            _leftSprite.renderer.material.color = Misc.SmoothStep(new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0f), fadeOutColor, percent);
            _leftBackSprite.renderer.material.color = Misc.SmoothStep(new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0f), fadeOutColor, percent);
            _rightSprite.renderer.material.color = Misc.SmoothStep(new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0f), fadeOutColor, percent);
            _rightBackSprite.renderer.material.color = Misc.SmoothStep(new Color(fadeOutColor.r, fadeOutColor.g, fadeOutColor.b, 0f), fadeOutColor, percent);
        }
        // Cleared before Progress so that call sees IsIntroing false and advances to the next step
        // through FocusChanged.
        introCoroutine = null;
        timer.Destroy();
        Progress();
    }

    /// <summary>
    /// Clears the text, hides the pointer and over 0.3 s eases the overlay, text background and
    /// sprites to full transparency; back sprites fade from their front sprite's colour, not their
    /// own. After one more frame it removes the controller from GameUpdate, so Tick stops; Cleanup
    /// is not run from here.
    /// </summary>
    private IEnumerator Outro()
    {
        _cutsceneText.SetText(string.Empty);
        Color finalColor = new Color(0, 0, 0, 0.4f);
        Color leftStartColor = _leftSprite.renderer.material.color;
        Color rightStartColor = _rightSprite.renderer.material.color;
        _pointer.renderer.material.color = new Color(0, 0, 0, 0);
        // The first pass skips the yield so the fade starts in the same frame End was called.
        bool first = true;
        Timer timer = new Timer(0.3f);
        while (!timer.Done)
        {
            if (!first)
            {
                yield return null;
            }
            first = false;
            float percent = timer.Percent;
            _faderObject.renderer.material.color = Misc.SmoothStep(finalColor, new Color(0, 0, 0, 0), percent);
            _textBackground.renderer.material.color = Misc.SmoothStep(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), percent);
            _leftSprite.renderer.material.color = Misc.SmoothStep(leftStartColor, new Color(leftStartColor.r, leftStartColor.g, leftStartColor.b, 0f), percent);
            _leftBackSprite.renderer.material.color = Misc.SmoothStep(leftStartColor, new Color(leftStartColor.r, leftStartColor.g, leftStartColor.b, 0f), percent);
            _rightSprite.renderer.material.color = Misc.SmoothStep(rightStartColor, new Color(rightStartColor.r, rightStartColor.g, rightStartColor.b, 0f), percent);
            _rightBackSprite.renderer.material.color = Misc.SmoothStep(rightStartColor, new Color(rightStartColor.r, rightStartColor.g, rightStartColor.b, 0f), percent);
        }
        yield return null;
        timer.Destroy();
        UpdateManager.Remove(this, UpdateLayer.GameUpdate);
        outroCoroutine = null;
    }

    /// <summary>
    /// Destroys the material instances and objects, including any object named Steps found by name,
    /// then asks the world camera to return with a value of 2 and a callback that restores the
    /// saved HUD state and switches the pause mode back to game.
    /// </summary>
    public void Cleanup()
    {
        Object.Destroy(_faderObject.renderer.material);
        Object.Destroy(_leftSprite.renderer.material);
        Object.Destroy(_rightSprite.renderer.material);
        Object.Destroy(_textBackground.renderer.material);
        Object.Destroy(_faderObject.gameObject);
        Object.Destroy(_leftSprite.gameObject);
        Object.Destroy(_leftBackSprite.gameObject);
        Object.Destroy(_rightSprite.gameObject);
        Object.Destroy(_rightBackSprite.gameObject);
        Object.Destroy(_cutsceneText.gameObject);
        Object.Destroy(base.gameObject);
        Object.Destroy(GameObject.Find("Steps"));
        Services.WorldCamera.ReturnFromCutscene(2f, delegate
        {
            Services.HUD.Show(hudState);
            Pauser.Game();
        });
    }

    /// <summary>
    /// Input is ignored during intro, outro, a focus change or the cooldown. The tick that takes
    /// the cooldown to zero or below still returns, so input is read from the next tick. Accept,
    /// Attack or left mouse each advance one step.
    /// </summary>
    public void Tick()
    {
        if (IsIntroing || IsOutroing)
        {
            return;
        }
        if (focusCoroutine != null)
        {
            return;
        }
        if (cooldownTime > 0f)
        {
            cooldownTime -= Constants.Elapsed;
            return;
        }
        if (UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetButtonDown("Attack") || UnityEngine.Input.GetMouseButtonDown(0))
        {
            Progress();
        }
    }

    public void LateTick()
    {
    }

    /// <summary>
    /// Advances to the next step, or starts the outro once past the last. Outside the intro the
    /// step runs FocusChanged, which sets its text and animations when it finishes; doFlerp is
    /// handed to StartCoroutine with it rather than called here. During the intro, animations play
    /// at once and no text is set.
    /// </summary>
    public void Progress()
    {
        _stepIndex++;
        if (CurrentStep != null)
        {
            if (!IsIntroing)
            {
                focusCoroutine = Services.CoroutineManager.StartCoroutine(FocusChanged(), doFlerp);
            }
            else
            {
                _leftSprite.PlayAnim(CurrentStep.LeftAnimation);
                _leftBackSprite.PlayAnim(CurrentStep.LeftBackAnimation);
                _rightSprite.PlayAnim(CurrentStep.RightAnimation);
                _rightBackSprite.PlayAnim(CurrentStep.RightBackAnimation);
                doFlerp();
            }
        }
        else
        {
            End();
        }
    }

    /// <summary>
    /// Places the pointer on the left when only the left is focused, on the right whenever the
    /// right is focused (even if the left is too), and hides it with zero alpha when neither is.
    /// With BackCharacterFocused it sits further out and higher (x ±75, y 20, z scale 2); otherwise
    /// x ±50, y 16.3, z scale 1. The id parameter is not read.
    /// </summary>
    private void doFlerp(Coroutines.ICoroutineID id = null)
    {
        if (CurrentStep.LeftFocused && !CurrentStep.RightFocused)
        {
            _pointer.renderer.material.color = new Color(1, 1, 1, 1);
            Vector3 localPosition = _pointer.gameObject.transform.localPosition;
            Vector3 localScale = _pointer.gameObject.transform.localScale;
            if (CurrentStep.BackCharacterFocused)
            {
                localPosition.x = -75f;
                localPosition.y = 20f;
                localScale.z = 2f;
            }
            else
            {
                localPosition.x = -50f;
                localPosition.y = 16.3f;
                localScale.z = 1f;
            }
            _pointer.gameObject.transform.localPosition = localPosition;
            _pointer.gameObject.transform.localScale = localScale;
        }
        else if (CurrentStep.RightFocused)
        {
            _pointer.renderer.material.color = new Color(1, 1, 1, 1);
            Vector3 localPosition = _pointer.gameObject.transform.localPosition;
            Vector3 localScale = _pointer.gameObject.transform.localScale;
            if (CurrentStep.BackCharacterFocused)
            {
                localPosition.x = 75f;
                localPosition.y = 20f;
                localScale.z = 2f;
            }
            else
            {
                localPosition.x = 50f;
                localPosition.y = 16.3f;
                localScale.z = 1f;
            }
            _pointer.gameObject.transform.localPosition = localPosition;
            _pointer.gameObject.transform.localScale = localScale;
        }
        else
        {
            _pointer.renderer.material.color = new Color(0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Over 0.45 s, eases each side that gained focus toward its end pose and white, and each side
    /// that lost it back to its start pose and grey. If neither side changed, the loop breaks on
    /// its first pass. Afterwards it sets the step's text and animations, clears focusCoroutine and
    /// starts the 0.1 s input cooldown.
    /// </summary>
    private IEnumerator FocusChanged()
    {
        float time = 0.45f;
        // The first pass runs without yielding, so the first eased values are applied in the same
        // call as Progress.
        bool first = true;
        Timer timer = new Timer(time);
        while (!timer.Done)
        {
            if (!first)
            {
                yield return null;
            }
            first = false;
            bool shouldWeSkip = false;
            float percent = timer.Percent;
            if (LeftFocused)
            {
                _leftSprite.transform.localScale = Misc.SmoothStep(startScale, endScale, percent);
                _leftSprite.transform.position = Misc.SmoothStep(leftStartPosition, leftEndPosition, percent);
                _leftSprite.renderer.material.color = Misc.SmoothStep(fadeOutColor, Color.white, percent);
                _leftBackSprite.transform.localScale = Misc.SmoothStep(startBackScale, endBackScale, percent);
                _leftBackSprite.transform.position = Misc.SmoothStep(leftBackStartPosition, leftBackEndPosition, percent);
                _leftBackSprite.renderer.material.color = Misc.SmoothStep(fadeOutColor, Color.white, percent);
            }
            else if (LeftUnfocused)
            {
                _leftSprite.transform.localScale = Misc.SmoothStep(endScale, startScale, percent);
                _leftSprite.transform.position = Misc.SmoothStep(leftEndPosition, leftStartPosition, percent);
                _leftSprite.renderer.material.color = Misc.SmoothStep(Color.white, fadeOutColor, percent);
                _leftBackSprite.transform.localScale = Misc.SmoothStep(endBackScale, startBackScale, percent);
                _leftBackSprite.transform.position = Misc.SmoothStep(leftBackEndPosition, leftBackStartPosition, percent);
                _leftBackSprite.renderer.material.color = Misc.SmoothStep(Color.white, fadeOutColor, percent);
            }
            else
            {
                shouldWeSkip = true;
            }
            if (RightFocused)
            {
                Vector3 scale = Misc.SmoothStep(startScale, endScale, percent);
                _rightSprite.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
                _rightSprite.transform.position = Misc.SmoothStep(rightStartPosition, rightEndPosition, percent);
                _rightSprite.renderer.material.color = Misc.SmoothStep(fadeOutColor, Color.white, percent);
                scale = Misc.SmoothStep(startBackScale, endBackScale, percent);
                _rightBackSprite.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
                _rightBackSprite.transform.position = Misc.SmoothStep(rightBackStartPosition, rightBackEndPosition, percent);
                _rightBackSprite.renderer.material.color = Misc.SmoothStep(fadeOutColor, Color.white, percent);
            }
            else if (RightUnfocused)
            {
                Vector3 scale = Misc.SmoothStep(endScale, startScale, percent);
                _rightSprite.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
                _rightSprite.transform.position = Misc.SmoothStep(rightEndPosition, rightStartPosition, percent);
                _rightSprite.renderer.material.color = Misc.SmoothStep(Color.white, fadeOutColor, percent);
                scale = Misc.SmoothStep(endBackScale, startBackScale, percent);
                _rightBackSprite.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
                _rightBackSprite.transform.position = Misc.SmoothStep(rightBackEndPosition, rightBackStartPosition, percent);
                _rightBackSprite.renderer.material.color = Misc.SmoothStep(Color.white, fadeOutColor, percent);
            }
            else if (shouldWeSkip)
            {
                break;
            }
        }
        _cutsceneText.SetText(CurrentStep.Text);
        _leftSprite.PlayAnim(CurrentStep.LeftAnimation);
        _leftBackSprite.PlayAnim(CurrentStep.LeftBackAnimation);
        _rightSprite.PlayAnim(CurrentStep.RightAnimation);
        _rightBackSprite.PlayAnim(CurrentStep.RightBackAnimation);
        timer.Destroy();
        focusCoroutine = null;
        cooldownTime = 0.1f;
    }

    /// <summary>
    /// Only starts Outro; the stored id makes IsOutroing true, so Tick ignores further input.
    /// </summary>
    private void End()
    {
        outroCoroutine = Services.CoroutineManager.StartCoroutine(Outro());
    }
}
