namespace Coroutines {
    /// <summary>The handle of a routine run by a Manager. Stop is the null-safe extension id.Stop() (CoroutineIDExtensions).</summary>
    public interface ICoroutineID {
        /// <summary>The routine has been started and has neither finished nor been stopped.</summary>
        bool Active { get; }

        /// <summary>Holds the routine where it is until Resume.</summary>
        void Pause();

        void Resume();

        /// <summary>Runs the routine on to its next yield now, whatever holds it; false once it is done.</summary>
        bool Step();
    }
}
