using UnityEngine;

/// <summary>
/// A speech bubble showing a text by its id (through its ConfigText, in the current language), with
/// its tail towards whoever speaks. It opens by growing and closes by shrinking (or at once when
/// quick), reports Ended once closed, and may destroy itself then. Itan's bubble, in the shop, keeps
/// time on the real clock, as the shop runs outside the game's time.
/// </summary>
public class SpeechBubble : MonoBehaviour {
    [SerializeField]
    private ConfigText _text;

    [SerializeField]
    private Transform _tail;

    [SerializeField]
    private float _openTime = 0.2f;

    [SerializeField]
    private Vector3 _openScale = Vector3.one;

    private float openness;
    private bool opening;
    private bool destroyWhenClosed;
    private float lastTime;

    public bool IsItan { get; set; }

    /// <summary>Shown, or opening.</summary>
    public bool IsActivated { get { return opening; } }

    /// <summary>Closed: nothing is shown any more.</summary>
    public bool Ended { get { return !opening && openness <= 0f; } }

    public void Activate(string textId, Vector3 position, Transform owner, bool quick = false) {
        transform.position = position;
        Activate(textId, quick);
        SetTail(owner);
    }

    public void Activate(string textId, bool quick) {
        _text.String = textId;
        opening = true;
        destroyWhenClosed = false;
        openness = quick ? 1f : openness;
        lastTime = Now;
        gameObject.SetActive(true);
        Show();
    }

    public void Deactivate(bool quickRemove, bool autoDestroy) {
        opening = false;
        destroyWhenClosed = autoDestroy;
        if (quickRemove) {
            openness = 0f;
        }
        Show();
    }

    /// <summary>Puts the tail under the speaker.</summary>
    public void SetTail(Transform owner) {
        _tail.position = new Vector3(owner.position.x, _tail.position.y, _tail.position.z);
    }

    private float Now { get { return IsItan ? Time.realtimeSinceStartup : Time.time; } }

    private void Update() {
        float step = (Now - lastTime) / _openTime;
        lastTime = Now;
        if (opening ? openness < 1f : openness > 0f) {
            openness = Mathf.Clamp01(openness + (opening ? step : -step));
            Show();
        }
    }

    private void Show() {
        transform.localScale = _openScale * openness;
        if (Ended) {
            if (destroyWhenClosed) {
                Destroy(gameObject);
            }
            else {
                gameObject.SetActive(false);
            }
        }
    }
}
