/*
 * Each frame, shows or hides this pause-menu checkmark from the global profile setting that _type
 * selects.
 */
using UnityEngine;

public class PauseMenuCheckmark : PauseMenuObject
{
    public enum Type
    {
        DisplayText,
        MoveControls,
    }

    [SerializeField] private Type _type;

    public bool value
    {
        get
        {
            switch (_type)
            {
                case Type.DisplayText:
                    return GlobalProfile.Instance.DisplayTime;
                case Type.MoveControls:
                    // MoveControls reads as checked for any touch mode other than TouchIcons; any
                    // other type reads as unchecked.
                    return GlobalProfile.Instance.TouchControlMode != GlobalProfile.TouchMode.TouchIcons;
                default: return false;
            }
        }
    }

    private void Awake()
    { }

    private void Update()
    {
        gameObject.renderer.enabled = value;
    }
}
