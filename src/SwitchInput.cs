using UnityEngine;

/// <summary>Shows the hint for the input in use (touch or keys and pads) when refreshed.</summary>
public class SwitchInput : MonoBehaviour
{
	[SerializeField]
	private GameObject _keys;

	[SerializeField]
	private GameObject _touch;

	public void Refresh()
	{
		if (_keys != null)
			_keys.SetActive(!Platform.HasTouch);
		if (_touch != null)
			_touch.SetActive(Platform.HasTouch);
	}
}
