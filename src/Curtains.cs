/*
 * Draws screen curtains as two halves whose x scale is their width: 0 is open and targetWidth is
 * shut. SetPosition fits them to a camera and computes targetWidth; every other method gives both
 * halves the same scale, keeping y and zeroing z.
 */
using Core;
using UnityEngine;

public class Curtains : MonoBehaviour
{
    [SerializeField]
    private Transform _left;

    [SerializeField]
    private Transform _right;

    private float targetWidth;
    public Transform Left
    {
        get
        {
            return _left;
        }
    }

    public Transform Right
    {
        get
        {
            return _right;
        }
    }

    /// <summary>
    /// Runs before any SetPosition, while targetWidth is still 0, so the halves start at zero
    /// width.
    /// </summary>
    private void Awake()
    {
        ForceClose();
    }

    /// <summary>
    /// Mathf.SmoothStep clamps stage to 0..1 and eases it; stage 0.5 gives half of targetWidth.
    /// </summary>
    public void SetCurtainStage(float stage)
    {
        Vector3 newScale = new Vector3(Mathf.SmoothStep(0f, targetWidth, stage), Left.localScale.y, 0f);
        Left.localScale = newScale;
        Right.localScale = newScale;
    }

    public void ForceClose()
    {
        Vector3 newScale = new Vector3(targetWidth, Left.localScale.y, 0f);
        Left.localScale = newScale;
        Right.localScale = newScale;
    }

    public void ForceOpen()
    {
        Vector3 newScale = new Vector3(0f, Left.localScale.y, 0f);
        Left.localScale = newScale;
        Right.localScale = newScale;
    }

    /// <summary>
    /// Depth sits past the near clip plane by the configured offset plus 1; y comes from the
    /// viewport middle while x is overwritten with fixed values. targetWidth is the view height
    /// times 16/9 with 0.1% extra, e.g. orthographicSize 5 gives 10 * 16/9 * 1.001, about 17.80.
    /// </summary>
    public void SetPosition(Camera parentCamera)
    {
        float z = parentCamera.nearClipPlane + Constants.Camera.FloorCurtainsCameraOffset + 1f;
        Vector3 leftPosition = parentCamera.ViewportToWorldPoint(new Vector3(0f, 0.5f, z));
        leftPosition.x = -6.666667f;
        Left.position = leftPosition;
        Vector3 rightPosition = parentCamera.ViewportToWorldPoint(new Vector3(1f, 0.5f, z));
        rightPosition.x = 6.659963f;
        Right.position = rightPosition;
        targetWidth = parentCamera.orthographicSize * 2f * 1.7777778f;
        targetWidth *= 1.001f;
    }
}
