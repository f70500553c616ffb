/*
 * Both achievement members have empty bodies, so nothing is reported and no callback is called.
 */
using System;
using System.Collections.Generic;

public class WindowsGotAchivement : IGotAchivement
{
	public void UnlockNew(Achivement achivement, achivementSystemDone callback)
	{
	}

	public void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback)
	{
	}
}
