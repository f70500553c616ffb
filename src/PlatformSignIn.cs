/*
 * Static front for platform sign-in. SignerInner chooses an Android or iOS implementation on first
 * use, and SignIn and SignOut forward to it. The outcome is kept as the auto-login preference: one
 * boolean in a small binary file under the persistent data path, loaded on first read and written
 * on every change.
 */
using System;
using System.IO;
using UnityEngine;

public static class PlatformSignIn
{
	public interface IPlatformSignIn
	{
		bool IsSignedIn { get; }

		void SignIn(OnDoneFunc onDone);

		void SignOut();
	}

	private class PrefsData
	{
		public bool autoLogin;

		/// <summary>
		/// The directory is created only when the file does not exist yet. File.Create then
		/// overwrites any existing file with the single boolean byte.
		/// </summary>
		public void Save(string path)
		{
			if (!File.Exists(path))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			}
			using (FileStream stream = File.Create(path))
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(autoLogin);
				}
			}
		}

		public void Load(string path)
		{
			using (FileStream stream = File.OpenRead(path))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					autoLogin = reader.ReadBoolean();
				}
			}
		}
	}

	public delegate void OnDoneFunc(bool didSignIn);

	private static PrefsData prefsData;

	private static IPlatformSignIn signerInner;

	private static IPlatformSignIn SignerInner
	{
		get
		{
			// On platforms other than Android and iOS this stays null and is checked again on each
			// access. Callers treat null as no sign-in being available.
			if (PlatformSignIn.signerInner == null)
			{
				if (Platform.Current == Platform.Platforms.ANDROID)
				{
					PlatformSignIn.signerInner = new SignerInners.AndroidSignerInner();
				}
				else if (Platform.Current == Platform.Platforms.IOS)
				{
					PlatformSignIn.signerInner = new SignerInners.IOSSignerInner();
				}
			}
			return PlatformSignIn.signerInner;
		}
	}

	private static string PrefFile
	{
		get
		{
			return Path.Combine(Application.persistentDataPath, "Prefs/login");
		}
	}

	private static PrefsData Preferences
	{
		get
		{
			if (PlatformSignIn.prefsData == null)
			{
				LoadPrefs();
			}
			return PlatformSignIn.prefsData;
		}
	}

	public static bool AutoLogin
	{
		get
		{
			return Preferences.autoLogin;
		}
		private set
		{
			Preferences.autoLogin = value;
			SavePrefs();
		}
	}

	public static bool IsSignedIn
	{
		get
		{
			IPlatformSignIn signerInner = PlatformSignIn.SignerInner;
			if (signerInner == null)
			{
				return false;
			}
			return signerInner.IsSignedIn;
		}
	}

	private static void SavePrefs()
	{
		if (PlatformSignIn.prefsData != null)
		{
			try
			{
				PlatformSignIn.prefsData.Save(PrefFile);
			}
			catch (Exception reason)
			{
				Debug.LogError("Error saving preferences: " + reason.Message);
			}
		}
	}

	/// <summary>
	/// A missing or unreadable file is logged and replaced by defaults (autoLogin false), so
	/// Preferences never returns null.
	/// </summary>
	private static void LoadPrefs()
	{
		try
		{
			PrefsData prefsData = new PrefsData();
			prefsData.Load(PrefFile);
			PlatformSignIn.prefsData = prefsData;
		}
		catch (Exception reason)
		{
			Debug.LogError("Error loading preferences: " + reason.Message);
			if (PlatformSignIn.prefsData == null)
			{
				PlatformSignIn.prefsData = new PrefsData();
			}
		}
	}

	public static void SignIn(OnDoneFunc onDone)
	{
		IPlatformSignIn signerInner = PlatformSignIn.SignerInner;
		if (signerInner != null)
		{
			signerInner.SignIn(delegate(bool result)
			{
				// The setter saves to disk, so the result is stored before onDone runs.
				AutoLogin = result;
				onDone(result);
			});
		}
		else
		{
			// With no signer, failure is reported synchronously and auto-login is cleared.
			AutoLogin = false;
			onDone(false);
		}
	}

	public static void SignOut()
	{
		IPlatformSignIn signerInner = PlatformSignIn.SignerInner;
		if (signerInner != null)
		{
			signerInner.SignOut();
		}
		AutoLogin = false;
	}
}
