/*
 * Reports the four fastest-run times through the NerdGPG plugin and opens its leaderboard and
 * achievement views. Each action requires the user to be signed in already; this class never
 * starts a sign-in.
 */
using UnityEngine;
using NerdGPGPlugin;

public class LeaderboardsImplAndroid : ILeaderboardsImpl
{
	private NerdGPG plugin;
	private float[] prevTimes = null;
	
	public LeaderboardsImplAndroid()
	{
		plugin = AndroidGPGPluginGet.Plugin;
	}
	
	public void UploadLeaderboardTimes(SteamLeaderboards.OnDoneUploadingLeaderboard onDone)
	{
		// Returns without calling onDone when signed out.
		if (!AndroidGPGPluginGet.IsSignedIn)
			return;
		
		string[] ids = 
		{
			"LEADERBOARD_ID_ALL_ITEMS", //All items
			"LEADERBOARD_ID_FIRE_PORTAL", //FirePortal
			"LEADERBOARD_ID_FIRE_ICE", //FireIce
			"LEADERBOARD_ID_PORTAL_ICE" //PortalIce
		};
		float[] times = 
		{
			GlobalProfile.Instance.FastestAllItems,
			GlobalProfile.Instance.FastestFirePortal,
			GlobalProfile.Instance.FastestFireIce,
			GlobalProfile.Instance.FastestPortalIce
		};
		
		// Last submitted value per board, starting at zero, so unchanged or zero times are
		// skipped.
		if (prevTimes == null)
			prevTimes = new float[4];
		
		for (int i = 0; i < 4; ++i)
		{
			if (times[i] != prevTimes[i])
			{
				string cId = ids[i];
				// E.g. 12.3456 becomes 12345 after truncation.
				long time = (long)(times[i] * 1000f); //time on Android is specified in millisecs
				plugin.submitScore(cId, time);
				prevTimes[i] = times[i];
			}
		}
		Debug.Log("Uploaded iOS leaderboards!");
		if (onDone != null)
			onDone();
	}
	
	/// <summary>
	/// Availability is checked before sign-in so the log line names the condition that failed.
	/// </summary>
	private static bool CheckPlugin()
	{
		if (!AndroidGPGPluginGet.IsAvailable)
		{
			Debug.Log("GPGPlugin not available.");
			return false;
		}
		else if (!AndroidGPGPluginGet.IsSignedIn)
		{
			Debug.Log("GPGPlugin not signed in.");
			return false;
		}
		
		return true;
	}
	
	public void ShowLeaderboards()
	{
		if (CheckPlugin())
		{
			plugin.showAllLeaderBoards();
		}
	}
	
	public void ShowAchievements()
	{
		if (CheckPlugin())
		{
			plugin.showAchievements();
		}
	}
	
	public void Destroy()
	{
	}
}
