/*
 * Signs in the local user through Unity's Social API and reports the four fastest-run times as
 * leaderboard scores. GameCenterLoggerInner allows one sign-in attempt at a time; callers arriving
 * meanwhile have their callbacks queued and fired by AuthenticateDone. After one failed attempt,
 * later calls fail at once without retrying. LeaderboardsImplIOS sends every action through
 * CheckLogin and reports only the times that changed since its last upload.
 */
using UnityEngine;

public static class GameCenterLoggerInner
{
	public delegate void OnLoginDone();
	
	public static bool IsSignedIn { get { return Social.localUser.authenticated; } }
	
	/// <summary>
	/// Set on a failed sign-in and not cleared in this class, so every later CheckLogin fires
	/// onFail immediately.
	/// </summary>
	private static bool triedAndFailed = false;
	private static OnLoginDone accumOnDone = null;
	private static OnLoginDone accumOnFail = null;
	private static bool isLoggingIn = false;
	
	public static void CheckLogin(OnLoginDone onDone, OnLoginDone onFail)
	{
		// Delegate += queues each waiter, and all of them run once when AuthenticateDone fires.
		if (isLoggingIn)
		{
			if (onDone != null)
				accumOnDone += onDone;
			if (onFail != null)
				accumOnFail += onFail;
			return;
		}
		
		if (triedAndFailed)
		{
			if (onFail != null)
				onFail();
			return;
		}
		
		if (!Social.localUser.authenticated)
		{
			// A fresh attempt replaces any old callbacks, and isLoggingIn is set before
			// Authenticate so calls made while it is pending are queued.
			accumOnDone = onDone;
			accumOnFail = onFail;
			
			isLoggingIn = true;
			Social.localUser.Authenticate(AuthenticateDone);
		}
		else if (onDone != null)
			onDone();
	}
	
	private static void AuthenticateDone(bool success)
	{
		isLoggingIn = false;
		
		if (success)
		{
			// Both fields are cleared before the callback runs, so a callback that calls
			// CheckLogin again starts from clean state.
			accumOnFail = null;
			OnLoginDone func = accumOnDone;
			accumOnDone = null;
			if (func != null)
				func();
		}
		else
		{
			triedAndFailed = true;
			accumOnDone = null;
			OnLoginDone func = accumOnFail;
			if (func != null)
				func();
		}
	}
}

public class LeaderboardsImplIOS : ILeaderboardsImpl
{
	/// <summary>
	/// Last reported value per board, starting at zero, so a time still at 0 is never reported.
	/// </summary>
	private float[] prevTimes = null;
	
	private void DoUploadLeaderboardTimes(SteamLeaderboards.OnDoneUploadingLeaderboard onDone)
	{
		string[] ids = 
		{
			"AllItems",
			"FirePortal",
			"FireIce",
			"PortalIce"
		};
		float[] times = 
		{
			GlobalProfile.Instance.FastestAllItems,
			GlobalProfile.Instance.FastestFirePortal,
			GlobalProfile.Instance.FastestFireIce,
			GlobalProfile.Instance.FastestPortalIce
		};
		
		if (prevTimes == null)
			prevTimes = new float[4];
		
		for (int i = 0; i < 4; ++i)
		{
			if (times[i] != prevTimes[i])
			{
				string id = ids[i];
				// Scores are sent in hundredths: 12.345 becomes 1234 after the long cast
				// truncates.
				Social.ReportScore((long)(times[i]*100f), id, (success) => {
					if (!success) Debug.Log("Error uploading score " + id);
				});
				prevTimes[i] = times[i];
			}
		}
		Debug.Log("Uploaded iOS leaderboards!");
		// onDone runs as soon as the reports are issued, not when their callbacks return.
		if (onDone != null)
			onDone();
	}
	
	public void UploadLeaderboardTimes(SteamLeaderboards.OnDoneUploadingLeaderboard onDone)
	{
		// If sign-in fails, onDone still runs so the caller isn't left waiting.
		GameCenterLoggerInner.CheckLogin(() => { DoUploadLeaderboardTimes(onDone); }, () => { if (onDone != null) onDone(); });
	}
	
	public void ShowLeaderboards()
	{
		GameCenterLoggerInner.CheckLogin(() => { Social.ShowLeaderboardUI(); }, null);
	}
	
	public void ShowAchievements()
	{
		GameCenterLoggerInner.CheckLogin(() => { Social.ShowAchievementsUI(); }, null);
	}
	
	public void Destroy()
	{
	}
}
