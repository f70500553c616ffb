// Stand-in for the Google Play Games plug-in for Android (NerdGPG): a local service. init answers
// at once, sign-in succeeds at once, and unlocks and scores (sent only while signed in) are kept in
// memory for tests to read, and logged. Shown screens are counted.
using System.Collections.Generic;
using NerdGPGPlugin;
using UnityEngine;

namespace NerdGPGPlugin
{
    public delegate void OnLoggedInHandler(bool success, string data);
    public delegate void OnSignedOutHandler();
}

public class NerdGPG
{
    static NerdGPG instance;

    /// <summary>Every achievement id unlocked, in order, and every score submitted as (board, score).</summary>
    public static readonly List<string> UnlockedAchievements = new List<string>();
    public static readonly List<KeyValuePair<string, long>> Scores = new List<KeyValuePair<string, long>>();
    public static int AchievementsShown, LeaderboardsShown;

    bool signedIn;

    public event OnLoggedInHandler OnLoggedIn;
    public event OnSignedOutHandler OnSignedOut;

    public static NerdGPG Instance() { return instance ?? (instance = new NerdGPG()); }

    public bool init(string clientId, string scopes) { return true; }
    public bool isSignedIn() { return signedIn; }

    public void signIn()
    {
        signedIn = true;
        if (OnLoggedIn != null) OnLoggedIn(true, string.Empty);
    }

    public void signOut()
    {
        signedIn = false;
        if (OnSignedOut != null) OnSignedOut();
    }

    public void unlockAchievement(string id) { if (signedIn) { UnlockedAchievements.Add(id); Debug.Log("GPG: achievement " + id + " unlocked"); } }
    public void submitScore(string leaderboardId, long score) { if (signedIn) { Scores.Add(new KeyValuePair<string, long>(leaderboardId, score)); Debug.Log("GPG: score " + score + " on " + leaderboardId); } }
    public void showAchievements() { AchievementsShown++; Debug.Log("GPG: achievements shown"); }
    public void showAllLeaderBoards() { LeaderboardsShown++; Debug.Log("GPG: leaderboards shown"); }
}
