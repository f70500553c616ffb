/*
 * Forwards a click on this object's ClickableObject as a SendMessage call named by _function,
 * passing the clicked GameObject.
 */
using UnityEngine;

public class ClickMessage : MonoBehaviour
{
	[SerializeField]
	private GameObject _target;

	[SerializeField]
	private string _function;

    private ClickableObject click;

    private void Awake()
    {
        // This requires an existing ClickableObject; none is added.
        click = GetComponent<ClickableObject>();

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
		// With no target set, the message goes to this object's own components.
		// DontRequireReceiver makes a missing method silent.
		if(_target != null)
		{
			_target.SendMessage(_function, go, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			SendMessage(_function, go, SendMessageOptions.DontRequireReceiver);
		}
    }
}
