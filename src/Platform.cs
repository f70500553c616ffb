using UnityEngine;

/// <summary>
/// The platform the game runs as, from the start's setting (the host's --platform option), and what
/// that platform offers. Ouya runs the demo until the full game is bought.
/// </summary>
public class Platform : MonoBehaviour {
    public enum Platforms {
        Windows,
        Steam,
        Ouya,
        Android,
        ANDROID = Android,
        ANDROID_AMAZON,
        IOS,
        iPad = IOS,
        PS3,
        PS4
    }

    public static Platforms Current { get; set; }

    public static bool IsOuya { get { return Current == Platforms.Ouya; } }
    public static bool IsSteam { get { return Current == Platforms.Steam; } }
    public static bool HasTouch { get { return Current == Platforms.Android || Current == Platforms.ANDROID_AMAZON || Current == Platforms.IOS; } }
    public static bool HasLeaderboards { get { return Current == Platforms.Android || Current == Platforms.IOS; } }
    /// <summary>Nothing sells the full game here, so the Ouya demo stays a demo.</summary>
    public static bool BoughtFullgame { get; private set; }
}
