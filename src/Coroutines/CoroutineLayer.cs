namespace Coroutines {
    /// <summary>
    /// The groups a Manager runs routines in; Core.Pauser holds some of them. Global and Menu always
    /// run. FinalizerWithTimeScale follows Time.timeScale (no step while it is 0).
    /// </summary>
    public enum CoroutineLayer {
        Default,
        Global,
        Menu,
        Top,
        Cutscene,
        FinalizerWithTimeScale,
        World,
        Gameplay,
        Field,
        Dependent,

        GamePlay = Gameplay,
    }
}
