/*
 * An achievement backend that reports nothing and calls the caller's callback at once for both
 * operations.
 */
using System.Collections.Generic;

public class NoOneGotAchivement : IGotAchivement
{
	public void UnlockNew(Achivement achivement, achivementSystemDone callback)
	{
		callback();
	}

	public void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback)
	{
		callback();
	}
}
