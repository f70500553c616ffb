/*
 * Both achievement operations throw NotImplementedException back to the caller.
 */
using System;
using System.Collections.Generic;

public class XboxGotAchivement : IGotAchivement
{
	public void UnlockNew(Achivement achivement, achivementSystemDone callback)
	{
		throw new NotImplementedException();
	}

	public void ReuploadAchivements(List<Achivement> achivements, achivementSystemDone callback)
	{
		throw new NotImplementedException();
	}
}
