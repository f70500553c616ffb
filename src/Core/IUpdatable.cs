namespace Core {
    /// <summary>An object driven by UpdateManager: Initialize once, then Tick and LateTick each step, Cleanup on removal.</summary>
    public interface IUpdatable {
        int UpdateOrder { get; }
        int StartOrder { get; }
        void Initialize();
        void Cleanup();
        void Tick();
        void LateTick();
    }
}
