namespace Coroutines {
    public static class Extensions {
        /// <summary>Ends the routine and runs its finalizer; does nothing for null or a routine already over.</summary>
        public static void Stop(ICoroutineID id) {
            var routine = id as Manager.Routine;
            if (routine != null)
                routine.Stop();
        }
    }
}
