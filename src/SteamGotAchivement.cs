/*
 * Both achievement members have empty bodies: nothing is reported and the callback is never
 * called.
 */
using System.Collections.Generic;

public class SteamGotAchivement : IGotAchivement
{
	public void UnlockNew(Achivement achivement, achivementSystemDone callback)
	{
	}

	public void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback)
	{
	}
}
