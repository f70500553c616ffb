/*
 * Turns mouse or touch input on a directional pad into player movement. GotMouseInput maps the hit
 * point inside _zeroCol to a direction, and LateUpdate re-sends that direction every frame while
 * the pointer holds the pad. ParentInterpolation blends the pad's position and scale between its
 * own placement and one derived from _alternateParent, driven by screen height and the profile's
 * DPadScale.
 */
using Input;

using UnityEngine;

public class ClickDirectionObject : MonoBehaviour
{
    [SerializeField]
    private int _prio;

    [SerializeField]
    private Camera _hudCamera;

    [SerializeField]
    private Collider _upCol;

    [SerializeField]
    private Collider _rightCol;

    [SerializeField]
    private Collider _downCol;

    [SerializeField]
    private Collider _leftCol;

    [SerializeField]
    private Collider _zeroCol;

	[SerializeField]
	private Input.Layer _layer = Input.Layer.Menu;

    [SerializeField]
    private Transform _alternateParent;

    [SerializeField]
    private float _parentMu;

    /// <summary>
    /// True while a press on the pad is producing a direction; LateUpdate keeps sending lastDir
    /// only while this is set.
    /// </summary>
    private bool hasMouse;
    private Vector2 lastDir;

    private Vector3 startPosition;
    private Vector3 endPosition;
    private Vector3 startScale;
    private Vector3 endScale;

    private static bool IsOverCollider(Collider col, Ray ray)
    {
        RaycastHit info;
        if (col.Raycast(ray, out info, 10000))
        {
            return true;
        }
        return false;
    }

    private static bool IsOverCollider(Collider col, Ray ray, out Vector3 P)
    {
        RaycastHit info;
        if (col.Raycast(ray, out info, 10000))
        {
            P = info.point;
            return true;
        }
        // On a miss, P falls back to the ray origin so the out value is always set.
        P = ray.origin;
        return false;
    }

    private bool GotMouseInput(Input.MouseMode mode, Vector2 P)
    {
        if (mode == MouseMode.Status_Changing || mode == MouseMode.Moving)
        {
            Ray ray = _hudCamera.ScreenPointToRay(P);
            Vector2 dir = Vector2.zero;

            Vector3 hitPos;
            // The hit point's offset from the pad's centre is divided by the pad's size, with y
            // flipped.
            if (IsOverCollider(_zeroCol, ray, out hitPos))
            {
                Vector3 size = _zeroCol.bounds.size;
                Vector3 origin = _zeroCol.bounds.center;

                Vector3 v = hitPos - origin;

                float x = v.x / size.x;
                float y = -v.y / size.y;

                // The 0.75 ratio allows diagonals. For example, x of 0.4 and y of 0.35 give (1,1),
                // since each exceeds 0.75 times the other, while x of 0.4 and y of 0.1 give (1,0).
                if (Mathf.Abs(x) > Mathf.Abs(y) * 0.75f)
                {
                    dir.x = Mathf.Sign(x);
                }

                if (Mathf.Abs(y) > Mathf.Abs(x) * 0.75f)
                {
                    dir.y = Mathf.Sign(y);
                }
            }

            if (dir.sqrMagnitude > 0.001f)
            {
                // True is returned whenever a direction is found; false is returned for any other
                // mode or position, apart from the blocking case below.
                SendMove(dir);

                lastDir = dir;
                hasMouse = true;

                return true;
            }
            else
            {
                if (mode == MouseMode.Status_Changing && IsOverCollider(_zeroCol, ray))
                {
                    // allow blocking
                    return true;
                }
                else
                {
                    // left the d-pad
                    hasMouse = false;
                }
            }
        }
        else
        {
            SendStop();
        }

        return false;
    }

    private void SendMove(Vector2 dir)
    {
        Services.Player.SendMoveInput(dir);

         // hack to keep Itle moving in the same direction
        if (Services.World.ItansShoppe != null && Services.World.ItansShoppe.IsInItan)
        {
            // The cast skips the extra call when ItansShoppe is not this type.
            ItansShoppe itansShoppe = Services.World.ItansShoppe as ItansShoppe;
            if (itansShoppe != null)
            {
                itansShoppe.Ittle.SetMoveDirection(dir);
            }
        }
    }

    private void SendStop()
    {
        // doesn't operate like keyboard:
        // - we zero velocity when mouse isn't clicking
        // - we don't assume something else is moving it
        hasMouse = false;
    }
	
	void Start () 
    {
        if (_alternateParent == null)
        {
            startPosition = endPosition = transform.localPosition;
            startScale = endScale = transform.localScale;
        }
        else
        {
            // End placement maps the local position and scale as if the pad were a child of
            // _alternateParent. Its x and y are scaled by the parent's scale, and the parent's
            // local position is added.
            startPosition = transform.localPosition;
            startScale = transform.localScale;

            Vector3 scaleMultiplier = _alternateParent.transform.localScale;

            endPosition = startPosition;
            endPosition.x *= scaleMultiplier.x;
            endPosition.y *= scaleMultiplier.y;
            endPosition += _alternateParent.transform.localPosition;

            endScale = startScale;
            endScale.x *= scaleMultiplier.x;
            endScale.y *= scaleMultiplier.y;
        }

        if (Screen.height <= 650)
        {
            // The setter moves the pad immediately; LateUpdate may replace this with the profile's
            // DPadScale.
            ParentInterpolation = 1f; // collapse smallest for 480 resolution
        }

        // Input arrives only on _layer, at priority _prio; OnDestroy unbinds it.
        Input.Manager.BindMouse(GotMouseInput, _layer, _prio);
    }

    private void OnDestroy()
    {
        if (Input.Manager.IsValid)
        {
            Input.Manager.UnbindMouse(GotMouseInput);
        }
    }

    public float ParentInterpolation
    {
        get
        {
            return _parentMu;
        }
        set
        {
            _parentMu = value;

            // The blend is not clamped, and a value of 2/3 reaches the end placement. For example,
            // with start x of 10 and end x of 40, a value of 0.5 gives a factor of 0.75 and x of
            // 32.5, while a value of 1 overshoots to 55.
            float lerp = _parentMu * 1.5f;

            transform.localPosition = startPosition + (endPosition - startPosition) * lerp;
            transform.localScale = startScale + (endScale - startScale) * lerp;
        }
    }

	void LateUpdate ()
    {
        if (Services.Instance != null && Services.ProfileManager != null)
        {
            float nextMu = Services.ProfileManager.GlobalProfile.DPadScale;
            // A negative DPadScale leaves the current value in place.
            if (nextMu >= 0 && nextMu != ParentInterpolation)
            {
                ParentInterpolation = nextMu; // user set value
            }
        }

        // Mouse events arrive only on press or movement, so the last direction is re-sent each
        // frame to keep a held press moving.
        if (hasMouse)
        {
            // ensure we din't enter the log console
            if (Input.Manager.CurrentLayer != _layer)
            {
                SendStop();
            }
            else
            {
                SendMove(lastDir);
            }
        }
	}
}
