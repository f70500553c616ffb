/*
 * Turns a click's horizontal position on a menu entry's collider into a 0–1 value and passes it to
 * the entry's SetPercent.
 */
using UnityEngine;

public class ClickMenuPercentObject : MonoBehaviour
{
    private IMenuSelectable menuObj;
    private ClickableObject click;

    private Collider realCollider;

    private void Awake()
    {
        menuObj = GetComponent<MainMenuSelectable>() as IMenuSelectable;
        if (menuObj == null)
        {
            menuObj = GetComponent<PauseMenuSelectable>() as IMenuSelectable;
        }

        click = GetComponent<ClickableObject>();
        if (click == null)
        {
            click = gameObject.AddComponent<ClickableObject>();
        }

        realCollider = GetComponent<Collider>();

        // This uses the click event that carries the hit position, not the plain click event.
        click.OnPosClick += GotPosClick;
    }

    private void OnDestroy()
    {
        if (click != null)
        {
            click.OnPosClick -= GotPosClick;
        }
    }

    private void GotPosClick(Vector3 P, GameObject go)
    {
        Vector3 hit = P;

        Vector3 size = realCollider.bounds.size;
        Vector3 origin = realCollider.bounds.center;

        float x = hit.x - origin.x;
        // The offset from the collider's centre is expressed as a fraction of its width. For
        // example, with the centre at x 0, a width of 4 and a hit at x 1, p is 0.25, and adding
        // 0.5 gives 0.75.
        float p = x / size.x;

        p = 0.5f + p; // -0.5 to 0.5 => 0 to 1
        menuObj.SetPercent(p);
    }
}
