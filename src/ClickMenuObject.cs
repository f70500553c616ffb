/*
 * Runs a menu entry's Function when its object is clicked, adding a ClickableObject if none is
 * present.
 */
using UnityEngine;

public class ClickMenuObject : MonoBehaviour
{
    private IMenuSelectable menuObj;
    private ClickableObject click;

    private void Awake()
    {
        // Looks for a main-menu entry first, then a pause-menu entry.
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

        // Subscribing in Awake pairs with the unsubscribe in OnDestroy.
        click.OnClick += GotClick;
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
        menuObj.Function();
    }
}
