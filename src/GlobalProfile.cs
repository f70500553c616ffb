/*
 * Holds the game-wide save data (settings, record times, owned cards and achievements) as a
 * singleton and converts it to and from XML. CompileXML builds a fresh document with
 * GlobalProfile, Cards and Achivements sections under an IttleSave root. Load reads such a
 * document back, rejects any other save version, and then re-sends achievements and leaderboard
 * times. Achievements are recorded locally and reported through a platform-specific interface
 * chosen in the constructor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;
using Core.Utility;

public class GlobalProfile
{
    /// <summary>
    /// A time in seconds converted from milliseconds, about 1111.111; on Steam, Load compares the
    /// record times against it to decide which to keep.
    /// </summary>
    public static readonly float lowestUnencryptedTime = (float)TimeSpan.FromMilliseconds(1111111).TotalSeconds;

    /// <summary>
    /// Owning this many distinct cards unlocks NumberOneFan in UnlockCard.
    /// </summary>
    public const int NUM_CARDS = 26;


    public string File { get { return "global.ittlesave"; } }

    /// <summary>
    /// CompileXML writes this name, and Load refuses any document whose Version element differs.
    /// </summary>
    public SaveVersion Version { get { return SaveVersion.Version19; } }

    public DateTime DateTime { get; set; }

    public float TotalPlayed { get; private set; }

    public int NumCompletions { get; set; }

    public List<int> OwnedCards { get; private set; }

    public List<Achivement> Achivements { get; private set; }

    public IGotAchivement AchivementInterface { get; private set; }

    public bool DisplayTime { get; set; }

    public bool UnlockedGallery { get; set; }

    public float FastestAllItems { get; set; }

    public float FastestFirePortal { get; set; }

    public float FastestFireIce { get; set; }

    public float FastestPortalIce { get; set; }

    public float FastestGuns { get; set; }

    public int JennysKilled { get; set; }

    public float DPadScale { get; set; }

    public TouchMode TouchControlMode { get; set; }

    public bool HasSetTouchMode { get; set; }

    public string CurrentLang { get; set; }

    public bool EnableDebug { get; set; }

    /// <summary>
    /// Only positive times count, and FastestGuns is left out.
    /// </summary>
    public bool HasTimes { get { return FastestAllItems > 0 || FastestFirePortal > 0 || FastestFireIce > 0 || FastestPortalIce > 0; } }

    public Achivement MostRecentUnlockedAchivement { get; private set; }

    
    public enum TouchMode { TouchScreen, TouchIcons };

    public static GlobalProfile Instance { get; private set; }

    private CultureInfo saveFileCultureInfo = Core.Utility.Parsing.Culture;

    /// <summary>
    /// Construction sets Instance, so a second profile replaces the first as Instance.
    /// </summary>
    public GlobalProfile()
    {
        Instance = this;

        OwnedCards = new List<int>();
        Achivements = new List<Achivement>();

        // Each platform reports achievements to its own service.
        switch (Platform.Current)
        {
            case Platform.Platforms.Android: AchivementInterface = new AndroidGotAchivement(); break;
            case Platform.Platforms.IOS: AchivementInterface = new IOSGotAchivement(); break;
            case Platform.Platforms.Steam: AchivementInterface = new SteamGotAchivement(); break;
            case Platform.Platforms.Windows: AchivementInterface = new WindowsGotAchivement(); break;
            default: AchivementInterface = new NoOneGotAchivement(); break;
        }
    }

    /// <summary>
    /// Duplicates are ignored, and the count check runs only when a new card is added; adding the
    /// 26th distinct card triggers the achievement.
    /// </summary>
    public void UnlockCard(int card)
    {
        if (!OwnedCards.Contains(card))
        {
            OwnedCards.Add(card);

            if (OwnedCards.Count >= NUM_CARDS)
            {
                UnlockAchivement(Achivement.NumberOneFan);
            }
        }
    }

    /// <summary>
    /// Each achievement is added and reported at most once; repeats do nothing.
    /// </summary>
    public void UnlockAchivement(Achivement achivement)
    {
        if (!Achivements.Contains(achivement))
        {
            Debug.Log("Unlocked achivement: " + achivement);

            Achivements.Add(achivement);
            
            // Notify the Gamecontrol system, which in turn will display the "Achivement unlocked" display
            AchivementInterface.UnlockNew(achivement, (achivementSystemDone)SystemAchivementUnlockedCallback);
        }
    }

    private void SystemAchivementUnlockedCallback()
    {
        Debug.Log("SystemAchivementUnlockedCallback");
    }

    public static ProfileManager ProfileManager { get; private set; }

    /// <summary>
    /// Reads through Services, not through the ProfileManager property above.
    /// </summary>
    public static Profile ActiveProfile { get { return Services.ProfileManager.ActiveProfile; } }


    #region XML

    /// <summary>
    /// Null until CompileXML has run.
    /// </summary>
    public XmlDocument XML { get { return document; } }
    public XmlDeclaration XMLDeclaration { get { return declaration; } }
            
    public void CompileXML()
    {
        // Each call builds a new document, replacing the one XML returns.
        document = new XmlDocument();
        declaration = document.CreateXmlDeclaration("1.0", null, null);
        document.AppendChild(declaration);

        XmlElement save = document.CreateElement("IttleSave");
        XmlElement profile = document.CreateElement("GlobalProfile");

        CreateElement(profile, "Version", Version.ToString());

        // Saving stamps the current local time, so DateTime changes as a side effect.
        DateTime = DateTime.Now;
        CreateElement(profile, "DateTime", DateTime.ToString(saveFileCultureInfo));

        CreateElement(profile, "Lang", CurrentLang);

        // The element is written only when debug is enabled, because Load treats its mere presence
        // as true.
        if (EnableDebug)
            CreateElement(profile, "Debug", "true");

        CreateElement(profile, "NumCompletions", NumCompletions.ToString(saveFileCultureInfo));
        CreateElement(profile, "TotalPlayed", TotalPlayed.ToString(saveFileCultureInfo));
        
        // The volume settings live in MusicPlayer and AudioManager statics, not in this profile.
        CreateElement(profile, "MusicVolume", MusicPlayer.MusicMultiplier.ToString(saveFileCultureInfo));
        CreateElement(profile, "SoundVolume", AudioManager.SoundMultiplier.ToString(saveFileCultureInfo));

        CreateElement(profile, "DisplayTime", DisplayTime.ToString(saveFileCultureInfo));

        // DPadScale is written only when Services exists; without it, Load falls back to -1.
        if (Services.Instance != null)
        {
            CreateElement(profile, "DPadScale", DPadScale.ToString(saveFileCultureInfo));
        }

        CreateElement(profile, "UnlockedGallery", UnlockedGallery.ToString(saveFileCultureInfo));

        CreateElement(profile, "FastestAllItems", FastestAllItems.ToString(saveFileCultureInfo));
        CreateElement(profile, "FastestFirePortal", FastestFirePortal.ToString(saveFileCultureInfo));
        CreateElement(profile, "FastestFireIce", FastestFireIce.ToString(saveFileCultureInfo));
        CreateElement(profile, "FastestPortalIce", FastestPortalIce.ToString(saveFileCultureInfo));
        CreateElement(profile, "JennysKilled", JennysKilled.ToString(saveFileCultureInfo));

        // The mode is stored as its integer value, with HasSetTouchMode as an isSet attribute.
        XmlElement touchMode = CreateElement(profile, "TouchMode", ((int)TouchControlMode).ToString(saveFileCultureInfo));
        touchMode.SetAttribute("isSet", HasSetTouchMode.ToString(saveFileCultureInfo));
        // Not saved since unused: FastestGuns

        save.AppendChild(profile);

        // Cards and Achivements are siblings of GlobalProfile under the IttleSave root.
        XmlElement cardRoot = document.CreateElement("Cards");
        foreach (var card in OwnedCards)
        {
            CreateElement(cardRoot, "Card", card.ToString(saveFileCultureInfo));
        }

        save.AppendChild(cardRoot);

        XmlElement achivementRoot = document.CreateElement("Achivements");
        foreach (var achivement in Achivements)
        {
            // Achievements are written by enum name and parsed back by name in Load.
            CreateElement(achivementRoot, "Achivement", achivement.ToString());
        }

        save.AppendChild(achivementRoot);

        document.AppendChild(save);
    }

    /// <summary>
    /// Uses the document field, so it works only after CompileXML has created the document.
    /// </summary>
    private XmlElement CreateElement(XmlElement parent, string tag, string value)
    {
        XmlElement element = document.CreateElement(tag);
        element.InnerText = value;
        parent.AppendChild(element);

        return element;
    }

    /// <summary>
    /// Required elements are read with [0] and a missing one throws, while Lang, Debug, TouchMode
    /// and DPadScale are optional. Cards and achievements are merged into the current lists rather
    /// than replacing them.
    /// </summary>
    public void Load(XmlDocument document, bool wasEncrypted = false)
    {
        XmlElement root = document.GetElementsByTagName("IttleSave")[0] as XmlElement;
        XmlElement profileRoot = root.GetElementsByTagName("GlobalProfile")[0] as XmlElement;

        // Parsing ignores case and throws on an unknown name; a different version returns before
        // any field is changed.
        if ((SaveVersion)Enum.Parse(typeof(SaveVersion), profileRoot.GetElementsByTagName("Version")[0].InnerText, true) != Version)
        {
            Debug.Log("Tried to load old save file format. This isn't allowed during development.");
            return;
        }

        // The same culture is used for writing and reading, so numbers and dates round-trip.
        DateTime = DateTime.Parse(profileRoot.GetElementsByTagName("DateTime")[0].InnerText, saveFileCultureInfo);
        XmlElement langElement = profileRoot.GetElementsByTagName("Lang").Item(0) as XmlElement;
        if (langElement != null)
        {
            CurrentLang = langElement.InnerText;
        }
        else {
            CurrentLang = string.Empty;
        }

        // A Debug element of any text enables debug.
        EnableDebug = profileRoot.GetElementsByTagName("Debug").Item(0) as XmlElement != null;

        NumCompletions = int.Parse(profileRoot.GetElementsByTagName("NumCompletions")[0].InnerText, saveFileCultureInfo);
        TotalPlayed = float.Parse(profileRoot.GetElementsByTagName("TotalPlayed")[0].InnerText, saveFileCultureInfo);

        MusicPlayer.MusicMultiplier = float.Parse(profileRoot.GetElementsByTagName("MusicVolume")[0].InnerText, saveFileCultureInfo);
        AudioManager.SoundMultiplier = float.Parse(profileRoot.GetElementsByTagName("SoundVolume")[0].InnerText, saveFileCultureInfo);

        DisplayTime = bool.Parse(profileRoot.GetElementsByTagName("DisplayTime")[0].InnerText);

        UnlockedGallery = bool.Parse(profileRoot.GetElementsByTagName("UnlockedGallery")[0].InnerText);

        FastestAllItems = float.Parse(profileRoot.GetElementsByTagName("FastestAllItems")[0].InnerText, saveFileCultureInfo);
        FastestFirePortal = float.Parse(profileRoot.GetElementsByTagName("FastestFirePortal")[0].InnerText, saveFileCultureInfo);
        FastestFireIce = float.Parse(profileRoot.GetElementsByTagName("FastestFireIce")[0].InnerText, saveFileCultureInfo);
        FastestPortalIce = float.Parse(profileRoot.GetElementsByTagName("FastestPortalIce")[0].InnerText, saveFileCultureInfo);
        JennysKilled = int.Parse(profileRoot.GetElementsByTagName("JennysKilled")[0].InnerText, saveFileCultureInfo);

        // If TouchMode is absent, TouchControlMode and HasSetTouchMode keep their current values.
        XmlElement touchMode = profileRoot.GetElementsByTagName("TouchMode").Item(0) as XmlElement;
        if (touchMode != null)
        {
            TouchControlMode = (TouchMode)int.Parse(touchMode.InnerText, saveFileCultureInfo);
            if (touchMode.HasAttribute("isSet"))
                HasSetTouchMode = bool.Parse(touchMode.GetAttribute("isSet"));
            else
                HasSetTouchMode = false;
        }

        XmlElement dPadScale = profileRoot.GetElementsByTagName("DPadScale").Item(0) as XmlElement;
        if (dPadScale != null)
        {
            DPadScale = float.Parse(dPadScale.InnerText, saveFileCultureInfo);
        }
        else
        {
            // -1 is used when the element is absent.
            DPadScale = -1;
        }



        // Example: on Steam, an unencrypted save with FastestFireIce 900 has it reset to 0 because
        // 900 is below about 1111.1, while an encrypted save clears only a time exactly equal to
        // the threshold.
        if (Platform.IsSteam)
        {
            // Setting the default value to see if the save was encrypted or not.
            // We're doing it this way because previously, I didn't encrypt the
            // save on the PC, so loading unencrypted saves is allowed (and essential!).
            if (!wasEncrypted)
            {
                if (FastestAllItems < lowestUnencryptedTime)
                {
                    FastestAllItems = 0;
                }

                if (FastestFirePortal < lowestUnencryptedTime)
                {
                    FastestFirePortal = 0;
                }

                if (FastestFireIce < lowestUnencryptedTime)
                {
                    FastestFireIce = 0;
                }

                if (FastestPortalIce < lowestUnencryptedTime)
                {
                    FastestPortalIce = 0;
                }

                // Cleared for every unencrypted Steam save, whatever its value.
                JennysKilled = 0;
            }
            else
			{
				if (FastestAllItems == lowestUnencryptedTime)
                {
                    FastestAllItems = 0;
                }

                if (FastestFirePortal == lowestUnencryptedTime)
                {
                    FastestFirePortal = 0;
                }

                if (FastestFireIce == lowestUnencryptedTime)
                {
                    FastestFireIce = 0;
                }

                if (FastestPortalIce == lowestUnencryptedTime)
                {
                    FastestPortalIce = 0;
                }
			}
        }

        #region Unlocked cards
        XmlNodeList cardRootList = root.GetElementsByTagName("Cards");
        // Every Cards section is merged and cards already owned are skipped; this bypasses
        // UnlockCard, so loading never triggers NumberOneFan.
        foreach (XmlElement cardRoot in cardRootList)
        {
            XmlNodeList cardList = cardRoot.GetElementsByTagName("Card");
            foreach (XmlElement card in cardList)
            {
                int value = int.Parse(card.InnerText, saveFileCultureInfo);
                if (!OwnedCards.Contains(value))
                {
                    OwnedCards.Add(value);
                }
            }
        }

        // Removal happens after merging, so card 25 is gone even if it was owned before Load.
        if (Platform.IsSteam && !wasEncrypted)
        {
            // Bug no.9689: Remove parachute card due to code change. 
            OwnedCards.Remove(25);
        }

        #endregion

        #region Achivements

        // Achievements are read only from encrypted saves; otherwise the list keeps what it
        // already held.
        if (wasEncrypted)
        {
            XmlNodeList achivementRoot = root.GetElementsByTagName("Achivements");
            foreach (XmlElement achivement in achivementRoot)
            {
                XmlNodeList locals = achivement.GetElementsByTagName("Achivement");
                foreach (XmlElement local in locals)
                {
                    // Parsing is by name and case-sensitive, and an unknown name throws.
                    Achivement value = (Achivement)(int)Enum.Parse(typeof(Achivement), local.InnerText);
                    if (!Achivements.Contains(value))
                    {
                        Achivements.Add(value);
                    }
                }
            }
        }

        // Runs at the end of every Load that passes the version check, even when nothing new was
        // read.
        ReuploadAll();
        #endregion

    }

    /// <summary>
    /// Sends the whole achievement list and the leaderboard times with empty completion callbacks,
    /// so their outcome is not observed here.
    /// </summary>
    public void ReuploadAll()
    {
        AchivementInterface.ReuploadAchivements(Achivements, new achivementSystemDone(() => { }));
        SteamLeaderboards.UploadLeaderboardTimes(new SteamLeaderboards.OnDoneUploadingLeaderboard(() => { }));
    }

    private XmlDocument document;
    private XmlDeclaration declaration;

    #endregion
}
