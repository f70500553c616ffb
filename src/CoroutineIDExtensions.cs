/// <summary>id.Stop(), null-safe, for every file: several reach ICoroutineID without importing Coroutines.</summary>
public static class CoroutineIDExtensions {
    public static void Stop(this Coroutines.ICoroutineID id) {
        Coroutines.Extensions.Stop(id);
    }
}
