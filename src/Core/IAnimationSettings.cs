namespace Core {
    /// <summary>The playback settings of one named animation.</summary>
    public interface IAnimationSettings {
        float FPS { get; set; }
        bool Loop { get; set; }
        bool PingPong { get; set; }
        int LoopCycles { get; set; }
        int CurrentFrame { get; set; }
        int FrameCount { get; }
        float Length { get; }
    }
}
