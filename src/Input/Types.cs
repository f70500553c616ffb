using UnityEngine;

namespace Input {
    public delegate void InputCallback(InputAction action);
    /// <summary>Returns true to take the event from the handlers of lower priority.</summary>
    public delegate bool MouseInputCallback(MouseMode mode, Vector2 screenPos);
    /// <summary>The direction is in world space (y down).</summary>
    public delegate void MovementInputCallback(Vector2 direction, float strength);

    /// <summary>
    /// Only handlers bound to Manager.CurrentLayer, or to GUI, get input. The game layer is also the
    /// overworld's and the HUD's.
    /// </summary>
    public enum Layer { None, Game, Overworld = Game, HUD = Game, HUDTap, GUI, Menu, Pause, Chest, Tippsie, Void }

    /// <summary>A press (the button going down), a move while held, a release.</summary>
    public enum MouseMode { Down, Press = Down, Status_Changing = Down, Move, Moving = Move, Up, Release = Up }

    /// <summary>What a bound button did: it was pressed.</summary>
    public enum InputAction { ButtonPress, ButtonDown = ButtonPress, Press = ButtonPress, Interact = ButtonPress }
}
