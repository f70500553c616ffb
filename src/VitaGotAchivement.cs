/*
 * Unlocking does nothing and never calls the callback, while reuploading throws
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;

public class VitaGotAchivement : IGotAchivement
{
	public void UnlockNew(Achivement achivement, achivementSystemDone callback)
	{
	}

	public void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback)
	{
		throw new NotImplementedException();
	}
}
