namespace Core {
    /// <summary>
    /// The groups UpdateManager ticks; Pauser pauses some of them (see Pauser). Always, Global, Main,
    /// Menu, UI and OutsideTime are never paused, and they and the Unscaled ones ignore Time.timeScale.
    /// The value of Unscaled doubles as a Unity layer (Ghost puts a sprite on it).
    /// </summary>
    public enum UpdateLayer {
        Default,
        Always,
        Camera,
        FinalizerWithTimeScale,
        GameUpdate,
        Gameplay,
        Global,
        Main,
        Menu,
        OutsideTime,
        Pause,
        Player,
        UI,
        Unscaled,
        World,
        WorldUnscaled,
    }
}
