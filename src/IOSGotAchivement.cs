/*
 * Sends achievements to Game Center through Unity's Social API. The constructor turns on the
 * default completion banner and starts a login check; the result is logged, and a success also
 * loads the existing achievements. UnlockNew and ReuploadAchivements each wait on a fresh login
 * check, then report achievements at 100 percent, using each enum value's ToString name as its id.
 */
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using UnityEngine;

public class IOSGotAchivement : IGotAchivement
{
	public IOSGotAchivement()
	{
		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
		GameCenterLoggerInner.CheckLogin(delegate
		{
			Authentication(true);
		}, delegate
		{
			Authentication(false);
		});
	}

	private void Authentication(bool success)
	{
		if (success)
		{
			Debug.Log("Now logged on to Game Center");
			UnityEngine.Social.LoadAchievements(LoadedAchievements);
		}
		else
		{
			Debug.LogWarning("Could not log on to Game Center");
		}
	}

	private void LoadedAchievements(IAchievement[] achievements)
	{
		Debug.Log("got " + achievements.Length + " achievements");
	}

	public void DoUnlockNew(Achivement achivement)
	{
		UnityEngine.Social.ReportProgress(achivement.ToString(), 100.0, delegate(bool success)
		{
			if (success)
			{
				Debug.LogError("Uploaded achievement " + achivement);
			}
			else
			{
				Debug.LogError("Error uploading achievement " + achivement);
			}
		});
	}

	public void UnlockNew(Achivement achivement, achivementSystemDone callback)
	{
		// The unlock is only attempted from the login-success callback.
		GameCenterLoggerInner.CheckLogin(delegate
		{
			DoUnlockNew(achivement);
		}, null);
	}

	public void DoReuloadAchivements(List<Achivement> achivements)
	{
		foreach (Achivement achivement in achivements)
		{
			string theId = achivement.ToString();
			// Each report's callback logs the id of its own achievement.
			UnityEngine.Social.ReportProgress(theId, 100.0, delegate(bool success)
			{
				if (!success)
				{
					Debug.LogError("Error uploading achievement " + theId);
				}
			});
		}
		Debug.Log("Uploading all achievements");
	}

	public void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback)
	{
		GameCenterLoggerInner.CheckLogin(delegate
		{
			DoReuloadAchivements(achivements);
		}, null);
	}
}
