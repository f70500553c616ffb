/*
 * Wraps a Google Play Games plugin on Android: a static accessor creates and initialises the
 * plugin on first use and tracks whether it is available and signed in. A reporter class then
 * sends unlocked achievements to it, mapping each Achivement to its Google id string. Availability
 * and sign-in state live in the static accessor. Plugin must have been read once, as the
 * reporter's constructor does, before SignIn or SignOut can act.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteamAchivementManager : MonoBehaviour, IAchivementManager {
    #region IAchivementManager implementation
    public void UnlockAchivement(int id) {
    }
    #endregion
}

public static class AndroidGPGPluginGet {
    public delegate void OnSignInFunc(bool success);

    public static bool IsAvailable { get; private set; }
    public static bool IsSignedIn { get; private set; }
    /// <summary>
    /// Initialises on first read. After a failed init the plugin reference is still kept and
    /// IsAvailable stays false, so init is not retried.
    /// </summary>
    public static NerdGPG Plugin {
        get {
            if (plugin == null) {
                plugin = NerdGPG.Instance();
                if (!plugin.init(clientId, string.Empty)) {
                    IsAvailable = false;
                }
                else {
                    plugin.OnLoggedIn += SignInResult;
                    plugin.OnSignedOut += SignedOut;
                    IsAvailable = true;
                    IsSignedIn = plugin.isSignedIn();
                    // Starts sign-in right away when the user is not signed in and
                    // PlatformSignIn.AutoLogin is set.
                    if (!IsSignedIn && PlatformSignIn.AutoLogin) {
                        SignIn();
                    }
                }
            }
            return plugin;
        }
    }
    private static NerdGPG plugin;

    private static void SignInResult(bool success, string data) {
        IsSignedIn = success;
        Debug.Log("Now signed in to GPG: " + IsSignedIn);
        // The callback is taken and cleared before being invoked, so it fires once and can
        // register a new sign-in from inside itself.
        OnSignInFunc onDoneTemp = onSignInDone;
        onSignInDone = null;
        if (onDoneTemp != null) {
            onDoneTemp(success);
        }
    }
    private static void SignedOut() {
        IsSignedIn = false;
    }

    /// <summary>
    /// Before Plugin is first read, IsAvailable is false, so onDone gets false. A second call while
    /// one is pending replaces the earlier callback.
    /// </summary>
    public static void SignIn(OnSignInFunc onDone = null) {
        if (IsAvailable && !IsSignedIn) {
            onSignInDone = onDone;
            plugin.signIn();
        }
        else if (!IsAvailable) {
            if (onDone != null) {
                onDone(false);
            }
        }
        else if (IsSignedIn && onDone != null) {
            // Already signed in: reports success at once without calling the plugin.
            onDone(true);
        }
    }
    public static void SignOut() {
        if (IsAvailable && IsSignedIn) {
            plugin.signOut();
            IsSignedIn = false;
        }
    }

    private static OnSignInFunc onSignInDone;
    private static string clientId = "YOUR_GPG_CLIENT_ID.apps.googleusercontent.com";
}


public class AndroidGotAchivement : IGotAchivement {
    private NerdGPG plugin;
    #region IGotAchivement implementation
    public void UnlockNew(Achivement achivement, achivementSystemDone callback) {
        if (!AndroidGPGPluginGet.IsAvailable)
            return;
        plugin.unlockAchievement(IdForAchievement(achivement));
    }
    public void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback) {
        if (!AndroidGPGPluginGet.IsAvailable)
            return;
        foreach (Achivement achivement in achivements) {
            plugin.unlockAchievement(IdForAchievement(achivement));
        }
    }
    #endregion

    public AndroidGotAchivement() {
        // Reading Plugin here triggers the plugin's lazy initialisation.
        plugin = AndroidGPGPluginGet.Plugin;
    }


    private static Dictionary<int, string> achievementLookup;
    /// <summary>
    /// Builds the table on first use, keyed by the enum's int value. An achievement with no entry
    /// logs a warning and returns its enum name instead of an id.
    /// </summary>
    private static string IdForAchievement(Achivement a) {
        if (achievementLookup == null) {
            achievementLookup = new Dictionary<int, string>();
            achievementLookup.Add((int)Achivement.JustDewIt, "GPG_ACHIEVEMENT_ID_00");
            achievementLookup.Add((int)Achivement.ThreeHoursDungeon, "GPG_ACHIEVEMENT_ID_01");
            achievementLookup.Add((int)Achivement.KeepinItJenny, "GPG_ACHIEVEMENT_ID_02");
            achievementLookup.Add((int)Achivement.KeepYourCool, "GPG_ACHIEVEMENT_ID_03");
            achievementLookup.Add((int)Achivement.Elementary, "GPG_ACHIEVEMENT_ID_04");
            achievementLookup.Add((int)Achivement.Wanderer, "GPG_ACHIEVEMENT_ID_05");
            achievementLookup.Add((int)Achivement.ToolAssisted, "GPG_ACHIEVEMENT_ID_06");
            achievementLookup.Add((int)Achivement.SpeedwayRecord, "GPG_ACHIEVEMENT_ID_07");
            achievementLookup.Add((int)Achivement.SpeedTribes, "GPG_ACHIEVEMENT_ID_08");
            achievementLookup.Add((int)Achivement.ALittleCloser, "GPG_ACHIEVEMENT_ID_09");
            achievementLookup.Add((int)Achivement.FullyLoaded, "GPG_ACHIEVEMENT_ID_10");
            achievementLookup.Add((int)Achivement.StrangeObject, "GPG_ACHIEVEMENT_ID_11");
            achievementLookup.Add((int)Achivement.ZoneComplete, "GPG_ACHIEVEMENT_ID_12");
            achievementLookup.Add((int)Achivement.EverythingOk, "GPG_ACHIEVEMENT_ID_13");
            achievementLookup.Add((int)Achivement.MovingOn, "GPG_ACHIEVEMENT_ID_14");
        }

        string id;
        if (achievementLookup.TryGetValue((int)a, out id)) {
            return id;
        }
        Debug.LogWarning("No Google id for Achievement " + a.ToString());
        return a.ToString();
    }
}
