/*
 * Copies every Unity log message into a text file after a header describing version, platform,
 * device, graphics and memory. Open creates the file and registers DoLog as the log callback and
 * Close as a quit listener; Close undoes both. EnableLog keeps a single static instance, and
 * SendCurrentLog posts the file's text as a form field to a URL.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class LogHandler
{
	private GameVersionObject gameVersion;
	private string currentFile;
	
	private StreamWriter writer;
	
	public LogHandler(string file, GameVersionObject gameVersion)
	{
		this.gameVersion = gameVersion;
		Open(file);
	}
	
	public void Open(string file)
	{
		// Closing first also unregisters the old callback and quit listener.
		if (writer != null)
			Close();
		
		if (!Directory.Exists(Path.GetDirectoryName(file)))
			Directory.CreateDirectory(Path.GetDirectoryName(file));
		// CreateText overwrites any existing file at this path.
		writer = File.CreateText(file);
		writer.WriteLine("ITTLE DEW DEBUG LOG " + DateTime.Now.ToString());
		if (gameVersion != null)
			writer.WriteLine(gameVersion.DetailVersion);
		writer.WriteLine(Application.platform.ToString() + "; " + Platform.Current.ToString());
		writer.WriteLine(SystemInfo.deviceName + ": " + SystemInfo.deviceType
						 + " (" + SystemInfo.deviceModel + "), " + Application.systemLanguage.ToString());
		writer.WriteLine("Gfx: " + SystemInfo.graphicsDeviceName + " (" + SystemInfo.graphicsDeviceVendor + ")");
		writer.WriteLine("Memory: " + SystemInfo.systemMemorySize + ", " + SystemInfo.graphicsMemorySize
						 + "; texSize: " + SystemInfo.maxTextureSize);
		writer.WriteLine("-----------------------------------\n");
		Application.RegisterLogCallback(DoLog);
		
		QuitListener.AddListener(Close);
		
		currentFile = file;
	}
	
	public void Close()
	{
		if (writer != null)
		{
			QuitListener.RemoveListener(Close);
			// Unregistering before the writer is nulled stops DoLog from writing to a closed
			// stream.
			Application.RegisterLogCallback(null);
			writer.Close();
			writer.Dispose();
			writer = null;
			currentFile = null;
		}
	}
	
	/// <summary>
	/// Each entry is a timestamp line, a "[type]: msg" line, the stack for errors and exceptions
	/// only, and a blank line.
	/// </summary>
	private void DoLog(string msg, string stack, LogType type)
	{
		writer.WriteLine(DateTime.Now.ToString());
		writer.WriteLine("[" + type.ToString() + "]: " + msg);
		if (type == LogType.Error || type == LogType.Exception)
			writer.WriteLine(stack);
		writer.Write('\n');
	}
	
	public string GetCurrentLog()
	{
		// The file must be closed to be read; reopening with CreateText starts it over with a new
		// header, so each read returns text written since the last one.
		if (!string.IsNullOrEmpty(currentFile))
		{
			string filename = currentFile;
			Close();
			string result = File.ReadAllText(filename);
			Open(filename);
			return result;
		}
		return null;
	}
	
	private static LogHandler currentInstance = null;
	
	/// <summary>
	/// Later calls are ignored until CloseLog, even with a different file.
	/// </summary>
	public static void EnableLog(string file, GameVersionObject gameVersion)
	{
		if (currentInstance == null)
		{
			currentInstance = new LogHandler(file, gameVersion);
		}
	}
	
	public static void CloseLog()
	{
		if (currentInstance != null)
		{
			currentInstance.Close();
			currentInstance = null;
		}
	}
	
	public static void SendCurrentLog(string url)
	{
		if (currentInstance != null)
		{
            HttpRequest.HttpRequestData data = new HttpRequest.HttpRequestData();
            data.contentType = "application/x-www-form-urlencoded; charset=UTF-8";
            // The whole log is URL-escaped into one form field named data.
            string str = "data=" + WWW.EscapeURL(currentInstance.GetCurrentLog());
            data.method = "POST";
            data.payload = Encoding.UTF8.GetBytes(str);
            string error;
            if (!HttpRequest.SendHttpRequest(url, data, out error))
            {
				Debug.LogWarning("Error sending log: " + error);
            }
			else
			{
				// On success the same out string is read as the server's reply; only the exact
				// text OK counts as sent successfully.
				string response = error;
				if (response == "OK")
				{
					Debug.Log("Log sent successfully.");
				}
				else
				{
					Debug.Log("Log sent with code: " + response);
				}
			}
		}
		else
		{
			Debug.Log("Log cannot be sent: No logger instance.");
		}
	}
}
