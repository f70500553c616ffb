// Stand-in for Steam's user stats (the Steamworks API: SteamUserStats): achievements and stats are
// kept in memory, stored (and logged) by StoreStats, and readable by tests.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        /// <summary>Achievements and stats set since the last StoreStats.</summary>
        static readonly HashSet<string> pendingAchievements = new HashSet<string>();
        static readonly Dictionary<string, int> pendingStats = new Dictionary<string, int>();

        /// <summary>What Steam holds after StoreStats: the unlocked achievements and the stats.</summary>
        public static readonly HashSet<string> Achievements = new HashSet<string>();
        public static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
        public static int StoreCount;

        public static bool SetAchievement(string name) { pendingAchievements.Add(name); return true; }
        public static bool SetStat(string name, int value) { pendingStats[name] = value; return true; }

        public static bool StoreStats()
        {
            Achievements.UnionWith(pendingAchievements);
            foreach (var stat in pendingStats) Stats[stat.Key] = stat.Value;
            pendingAchievements.Clear();
            pendingStats.Clear();
            StoreCount++;
            UnityEngine.Debug.Log("Steam: stats stored (" + Achievements.Count + " achievements, " + Stats.Count + " stats)");
            return true;
        }
    }
}
