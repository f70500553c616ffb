/*
 * Stores save profiles and one global profile as XML files in the app's persistent data folder,
 * and reads them back. To save, the code compiles the profile's XML and writes it out again,
 * indented, through an XmlTextWriter. The document's first node is copied as-is, the root element
 * is rebuilt two levels deep, and the virtual Write stores the text. To load, the virtual Read
 * parses the file and the profile receives the document plus Read's encrypted flag. The
 * per-profile Save and Load are coroutines that yield frames, and SuccessfulLoad holds the outcome
 * of the last Load.
 */
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;

internal class WindowsProFileInterface : IProFileInterface
{
	public WindowsProFileInterface()
	{
	}

	private string savePath
	{
		get
		{
			return Application.persistentDataPath + "/IttleDew/";
		}
	}

	public void Start()
	{
		this.SuccessfulLoad = false;
	}

	public IEnumerator Save(Profile profile, GlobalProfile globalProfile)
	{
		// The global profile is written at once; the per-profile save then runs as a nested
		// coroutine one frame later.
		this.SaveGlobal(globalProfile);
		yield return null;
		yield return this.Saving(profile);
		yield break;
	}

	public void SaveGlobal(GlobalProfile globalProfile)
	{
		if (!Directory.Exists(this.savePath))
		{
			Directory.CreateDirectory(this.savePath);
		}
		globalProfile.CompileXML();
		// If the document has no node after its first one, str stays empty and an empty file is
		// written.
		string str = string.Empty;
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
		xmlTextWriter.Formatting = Formatting.Indented;
		// The node after the document's first node is treated as the root. Only the ChildNodes of
		// its children are copied, so attributes on the root and on its direct children are not
		// written.
		XmlNode firstChild = globalProfile.XML.FirstChild.NextSibling;
		globalProfile.XML.FirstChild.WriteTo(xmlTextWriter);
		if (firstChild != null)
		{
			xmlTextWriter.WriteStartElement(firstChild.Prefix, firstChild.LocalName, firstChild.NamespaceURI);
			foreach (XmlNode xmlNode in firstChild)
			{
				xmlTextWriter.WriteStartElement(xmlNode.Prefix, xmlNode.LocalName, xmlNode.NamespaceURI);
				foreach (XmlNode childNode in xmlNode.ChildNodes)
				{
					childNode.WriteTo(xmlTextWriter);
				}
				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.WriteEndElement();
			str = stringWriter.ToString();
			xmlTextWriter.Flush();
			xmlTextWriter.Close();
		}
		string path = Path.Combine(this.savePath, globalProfile.File);
		this.Write(path, str);
	}

	private IEnumerator Saving(Profile profile)
	{
		yield return null;
		// Waits for the profile's own compile coroutine to finish before reading profile.XML.
		yield return profile.CompileXML();
		string data = string.Empty;
		StringWriter sw = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(sw);
		writer.Formatting = Formatting.Indented;
		XmlNode firstChild = profile.XML.FirstChild.NextSibling;
		profile.XML.FirstChild.WriteTo(writer);
		if (firstChild != null)
		{
			writer.WriteStartElement(firstChild.Prefix, firstChild.LocalName, firstChild.NamespaceURI);
			// The counter runs across all sections. A frame is yielded after every 50 copied
			// nodes, so 120 nodes cause two yields.
			int loopCounter = 0;
			foreach (XmlNode n in firstChild)
			{
				writer.WriteStartElement(n.Prefix, n.LocalName, n.NamespaceURI);
				foreach (XmlNode node in n.ChildNodes)
				{
					node.WriteTo(writer);
					loopCounter++;
					if (loopCounter % 50 == 0)
					{
						yield return null;
					}
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			data = sw.ToString();
			writer.Flush();
			writer.Close();
		}
		string path = Path.Combine(this.savePath, profile.File);
		this.Write(path, data);
		yield break;
	}

	/// <summary>Writes a save file; desktop saves are plain XML.</summary>
	protected virtual void Write(string path, string data)
	{
		File.WriteAllText(path, data);
	}

	/// <summary>Reads a save file into the document; returns whether the file was encrypted.</summary>
	protected virtual bool Read(string path, XmlDocument xml)
	{
		xml.Load(path);
		return false;
	}

	public bool SuccessfulLoad { get; private set; }

	public IEnumerator Load(Profile profile)
	{
		if (!Directory.Exists(this.savePath))
		{
			Directory.CreateDirectory(this.savePath);
		}
		yield return null;
		string path = Path.Combine(this.savePath, profile.File);
		if (File.Exists(path))
		{
			try
			{
				XmlDocument xml = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while parsing.
				xml.XmlResolver = null;
				// Read fills xml and returns whether the file was encrypted, and the profile's
				// loader receives that flag.
				profile.Load(xml, this.Read(path, xml));
				this.SuccessfulLoad = true;
			}
			catch
			{
				// Any read or profile parse exception counts as a failed load.
				this.SuccessfulLoad = false;
			}
		}
		else
		{
			this.SuccessfulLoad = false;
		}
		yield break;
	}

	public void LoadGlobal(GlobalProfile globalProfile)
	{
		string path = Path.Combine(this.savePath, globalProfile.File);
		if (File.Exists(path))
		{
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.XmlResolver = null;
				globalProfile.Load(xml, this.Read(path, xml));
			}
			catch
			{
			}
		}
	}

	public bool Delete(Profile profile)
	{
		if (!Directory.Exists(this.savePath))
		{
			// A missing folder means nothing to delete, so it is reported as success.
			return true;
		}
		string path = Path.Combine(this.savePath, profile.File);
		if (File.Exists(path))
		{
			try
			{
				File.Delete(path);
				return true;
			}
			catch
			{
				return false;
			}
		}
		return true;
	}

	public void FastCheck(Profile profile, out SelectSaveLayer.SaveFileCheck result)
	{
		result = new SelectSaveLayer.SaveFileCheck();
		if (Directory.Exists(this.savePath))
		{
			Debug.Log(1);
			if (File.Exists(Path.Combine(this.savePath, profile.File)))
			{
				try
				{
					XmlDocument xml = new XmlDocument();
					xml.XmlResolver = null;
					// The full profile is loaded into the passed object, so this check also
					// replaces that profile's state.
					profile.Load(xml, this.Read(Path.Combine(this.savePath, profile.File), xml));
					result.Exists = true;
					result.Fire = profile.FireSwordUnlocked.Value;
					result.Portal = profile.PortalWandUnlocked.Value;
					result.Ice = profile.IceWandUnlocked.Value;
					// Integer division gives one heart plus one per four pieces, so 7 pieces gives
					// 2 hearts.
					result.NumHearts = 1 + profile.PaperPieces / 4;
					result.Time = profile.SecondsPlayed;
					result.isLoaded = true;
					result.ownedCards = profile.OwnedCards;
					result.HasGallery = profile.UnlockedGallery;
					return;
				}
				catch
				{
				}
			}
		}
		// Reached when the folder or file is missing or loading threw. isLoaded is still set, so
		// callers see the check as finished.
		result.Exists = false;
		result.Fire = false;
		result.Portal = false;
		result.Ice = false;
		result.NumHearts = 0;
		result.Time = 0f;
		result.isLoaded = true;
	}
}
