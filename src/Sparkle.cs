using Core.Utility;
using UnityEngine;
using World.Interfaces;

/// <summary>
/// A hint sparkle: it flies from its start to an end position, or to a target that may move, in a
/// fixed number of frames, so sparkles started together arrive together; then it ends and goes.
/// </summary>
public class Sparkle : MonoBehaviour {
    [SerializeField]
    private int _flightFrames = 60;

    private Vector3 start;
    private Vector3 end;
    private ISparkleObject target;

    /// <summary>Frames flown so far.</summary>
    public int Life { get; set; }

    public bool HasEnded { get; private set; }

    public void Begin(Vector3 startPosition, Vector3 endPosition) {
        start = startPosition;
        end = endPosition;
        transform.position = start;
    }

    public void Begin(Vector3 startPosition, ISparkleObject endTarget) {
        target = endTarget;
        Begin(startPosition, endTarget.SparklePosition);
    }

    public void Remove() {
        HasEnded = true;
        Destroy(gameObject);
    }

    private void Update() {
        if (HasEnded) {
            return;
        }
        if (target != null) {
            end = target.SparklePosition;
        }
        Life++;
        transform.position = Misc.SmoothStep(start, end, Mathf.Clamp01((float)Life / _flightFrames));
        if (Life >= _flightFrames) {
            Remove();
        }
    }
}
