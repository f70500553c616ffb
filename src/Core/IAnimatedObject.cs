namespace Core {
    /// <summary>Something that plays animations; handed to ReachedEnd listeners.</summary>
    public interface IAnimatedObject {
    }
}
