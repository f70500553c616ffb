// Stand-in for the Unity engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms, the Game Center platform): a local in-memory platform that logs what it is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>Social calls, passed to the active platform (by default a Local one).</summary>
    public static class Social
    {
        static ISocialPlatform _active;

        public static ISocialPlatform Active { get { return _active ?? (_active = new Local()); } set { _active = value; } }
        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string userName { get; }
        string id { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    /// <summary>The local platform: the user authenticates at once, reports are kept in the static records below (for tests to read),
    /// and every callback is called at once with success.</summary>
    public class Local : ISocialPlatform
    {
        /// <summary>Achievement id to the highest progress reported (percent).</summary>
        public static readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        /// <summary>Every score reported, in order, as (board, score).</summary>
        public static readonly List<KeyValuePair<string, long>> Scores = new List<KeyValuePair<string, long>>();
        public static int AchievementsUIShown, LeaderboardUIShown;

        readonly LocalUser _user = new LocalUser();

        public ILocalUser localUser { get { return _user; } }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            double before;
            if (!Achievements.TryGetValue(achievementID, out before) || progress > before) Achievements[achievementID] = progress;
            Debug.Log("Game Center: achievement " + achievementID + " at " + progress + "%");
            callback?.Invoke(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Scores.Add(new KeyValuePair<string, long>(board, score));
            Debug.Log("Game Center: score " + score + " on " + board);
            callback?.Invoke(true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(Achievements.Select(p => (IAchievement)new Achievement { id = p.Key, percentCompleted = p.Value }).ToArray());
        }

        /// <summary>
        /// Only counts the call and logs it, with no screen shown, whereas Unity's Game Center
        /// platform opens the native achievements view on iOS.
        /// </summary>
        public void ShowAchievementsUI() { AchievementsUIShown++; Debug.Log("Game Center: achievements shown"); }
        public void ShowLeaderboardUI() { LeaderboardUIShown++; Debug.Log("Game Center: leaderboards shown"); }

        sealed class LocalUser : ILocalUser
        {
            public string userName { get { return "Local User"; } }
            public string id { get { return "0"; } }
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback) { authenticated = true; Debug.Log("Game Center: " + userName + " signed in"); callback?.Invoke(true); }
        }

        sealed class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100.0; } }
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>
    /// Inherits all of Local, so nothing reaches Apple's Game Center; Unity's class sends reports
    /// to the signed-in Game Center account.
    /// </summary>
    public class GameCenterPlatform : Local
    {
        /// <summary>The last value passed to ShowDefaultAchievementCompletionBanner.</summary>
        public static bool DefaultAchievementCompletionBanner { get; private set; }

        /// <summary>
        /// Only records the flag; in Unity it sets whether iOS shows its own banner when an
        /// achievement completes.
        /// </summary>
        public static void ShowDefaultAchievementCompletionBanner(bool value) { DefaultAchievementCompletionBanner = value; }
    }
}
