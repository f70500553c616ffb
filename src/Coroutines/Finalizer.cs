namespace Coroutines {
    /// <summary>Called once when a routine ends, whether it finished or was stopped.</summary>
    public delegate void Finalizer(ICoroutineID id);
}
