/*
 * iOS sign-in built on the Game Center login check. Its success and failure callbacks map to true
 * and false, and SignOut has an empty body.
 */
using UnityEngine.SocialPlatforms.GameCenter;

namespace SignerInners
{
	public class IOSSignerInner : PlatformSignIn.IPlatformSignIn
	{
		public bool IsSignedIn
		{
			get
			{
				return GameCenterLoggerInner.IsSignedIn;
			}
		}

		public void SignIn(PlatformSignIn.OnDoneFunc onDone)
		{
			GameCenterLoggerInner.CheckLogin(delegate
			{
				onDone(true);
			}, delegate
			{
				onDone(false);
			});
		}

		public void SignOut()
		{
		}
	}
}
