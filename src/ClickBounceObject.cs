/*
 * Makes a clicked object pulse: a click on its ClickableObject enables the component, and Update
 * grows and shrinks the target's scale over _bounceTime, then disables itself again.
 */
using UnityEngine;

public class ClickBounceObject : MonoBehaviour
{
    [SerializeField]
    private Transform _target;

    [SerializeField]
    private float _targetScale = 1.35f;

    [SerializeField]
    private float _bounceTime = 0.15f; // one ease in, one ease out

    private ClickableObject click;
    private float timer = 0;
    private Vector3 startScale = Vector3.one;

    private void Start()
    {
        // A ClickableObject on the same object is required here, since none is added.
        click = GetComponent<ClickableObject>();
        click.OnClick += GotClick;

        if (_target == null)
        {
            _target = transform;
        }

        // don't run on start
        enabled = false;

        // The resting scale is captured once at start; every later bounce is scaled from this
        // value.
        startScale = _target.localScale;
    }

    private void OnDestroy()
    {
        if (click != null)
        {
            click.OnClick -= GotClick;
        }
    }

    private void GotClick(GameObject go)
    {
        // A click during a bounce restarts the timer from zero rather than stacking a second
        // bounce.
        this.enabled = true;

        timer = 0f;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        // When timeScale is zero, Time.deltaTime is zero too, so Constants.Elapsed keeps the
        // bounce running while the game is paused.
        if (Time.timeScale == 0)
        {
            timer += Core.Constants.Elapsed;
        }
        float percent = Mathf.Clamp01(timer / _bounceTime);
        // Peaks at 1 halfway through. For example, with a _bounceTime of 0.15 at 0.075 s, percent
        // is 0.5 and gives 1, so the scale is 1.35 times the start. At 0.15 s it is back to 1.
        percent = percent * (1f - percent) * 4; // y = m * x * (1 - x)

        _target.localScale = startScale * Mathf.Lerp(1f, _targetScale, percent);

        if (timer >= _bounceTime)
        {
            this.enabled = false;
        }
    }
}
