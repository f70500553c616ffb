/*
 * Android sign-in that forwards the signed-in check, sign-in and sign-out to AndroidGPGPluginGet,
 * passing its result straight to the caller.
 */
namespace SignerInners
{
	public class AndroidSignerInner : PlatformSignIn.IPlatformSignIn
	{
		public bool IsSignedIn
		{
			get
			{
				return AndroidGPGPluginGet.IsSignedIn;
			}
		}

		public void SignIn(PlatformSignIn.OnDoneFunc onDone)
		{
			AndroidGPGPluginGet.SignIn(delegate(bool result)
			{
				onDone(result);
			});
		}

		public void SignOut()
		{
			AndroidGPGPluginGet.SignOut();
		}
	}
}
