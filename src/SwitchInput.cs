using UnityEngine;

/// <summary>A control prompt with a variant for touch screens and one for buttons; Refresh shows the one for the platform.</summary>
public class SwitchInput : MonoBehaviour {
    [SerializeField]
    private GameObject _touch;
    [SerializeField]
    private GameObject _buttons;

    public void Refresh() {
        if (_touch != null) _touch.SetActive(Platform.HasTouch);
        if (_buttons != null) _buttons.SetActive(!Platform.HasTouch);
    }
}
