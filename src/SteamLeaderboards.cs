/// <summary>
/// The leaderboards of the platform: best times are uploaded to, and the leaderboard and achievement
/// screens shown by, Google Play on Android and Game Center on iOS; other platforms have none.
/// </summary>
public static class SteamLeaderboards {
    public delegate void OnDoneUploadingLeaderboard();

    private static ILeaderboardsImpl impl;
    private static Platform.Platforms implPlatform;

    private static ILeaderboardsImpl Impl {
        get {
            if (impl == null || implPlatform != Platform.Current) {
                if (impl != null) {
                    impl.Destroy();
                }
                implPlatform = Platform.Current;
                if (Platform.Current == Platform.Platforms.Android) {
                    impl = new LeaderboardsImplAndroid();
                }
                else if (Platform.Current == Platform.Platforms.IOS) {
                    impl = new LeaderboardsImplIOS();
                }
                else {
                    impl = null;
                }
            }
            return impl;
        }
    }

    public static void UploadLeaderboardTimes(OnDoneUploadingLeaderboard onDone = null) {
        if (Impl != null) {
            Impl.UploadLeaderboardTimes(onDone);
        }
        else if (onDone != null) {
            onDone();
        }
    }

    public static void ShowLeaderboards() {
        if (Impl != null) {
            Impl.ShowLeaderboards();
        }
    }

    public static void ShowAchievements() {
        if (Impl != null) {
            Impl.ShowAchievements();
        }
    }
}

public interface ILeaderboardsImpl {
    void UploadLeaderboardTimes(SteamLeaderboards.OnDoneUploadingLeaderboard onDone);
    void ShowLeaderboards();
    void ShowAchievements();
    void Destroy();
}
