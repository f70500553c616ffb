/*
 * On Steam, with a loaded global profile, unlocks each profile achievement by its enum name and
 * sets the JennysKilled stat.
 */
using Steamworks;

namespace Save {
    /// <summary>Sends the achievements and stats of the global profile to Steam.</summary>
    public static class SteamStats {
        public static void UploadStats() {
            GlobalProfile profile = GlobalProfile.Instance;
            if (!Platform.IsSteam || profile == null) {
                return;
            }
            foreach (Achivement achivement in profile.Achivements) {
                SteamUserStats.SetAchievement(achivement.ToString());
            }
            SteamUserStats.SetStat("JennysKilled", profile.JennysKilled);
            // The Set calls only change local values until StoreStats sends them.
            SteamUserStats.StoreStats();
        }
    }
}
