/*
 * Holds one save slot's state in memory and turns it into XML and back. Progress steps live in a
 * dictionary keyed by the name of the property that reads or writes them. Room-bound facts
 * (explored rooms, opened chests, unlocked trigger groups) are lists of RoomVariable, matched on
 * zone, floor, x and y. CompileXML is a coroutine that must run to its end before XML holds the
 * whole save, and Load reads the same layout back. Cards and the gallery are passed through to the
 * shared global profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using Core;
using World.Factories;
using World.Interfaces;

/// <summary>
/// One save slot: progress, gold, health, the explored rooms, opened chests, unlocked trigger groups,
/// active warps, watched cutscenes, time per zone and the room to start in. Saved as XML in the same
/// form as the global profile, which holds the cards and the gallery for every slot.
/// </summary>
public class Profile {
    /// <summary>A step of the game's progress, with the play time it was reached at where that counts.</summary>
    public class Progress {
        /// <summary>
        /// A step created without a time counts as reached at second zero.
        /// </summary>
        public Progress(bool value) : this(value, 0f) {
        }
        public Progress(bool value, float time) {
            Value = value;
            Time = time;
        }
        public bool Value { get; private set; }
        public float Time { get; private set; }
    }

    /// <summary>
    /// ExploreFillRooms marks a MAP_ROOMS by MAP_ROOMS grid, so 7 gives 49 rooms per floor.
    /// </summary>
    private const int MAP_ROOMS = 7;

    /// <summary>
    /// The slot number names the save file; slot 2 gives "slot2.ittlesave".
    /// </summary>
    private readonly int slot;
    private readonly GlobalProfile globalProfile;
    /// <summary>
    /// Keys are property names such as "EnteredCastle", supplied through CallerMemberName; a
    /// missing key reads as not reached.
    /// </summary>
    private readonly Dictionary<string, Progress> progress = new Dictionary<string, Progress>();
    /// <summary>
    /// Explored rooms and opened chests keep at most one entry per room through their add methods,
    /// while unlockedTriggers can hold several per room, one per group ID.
    /// </summary>
    private readonly List<RoomVariable<bool>> exploredRooms = new List<RoomVariable<bool>>();
    private readonly List<RoomVariable<bool>> openedChests = new List<RoomVariable<bool>>();
    private readonly List<RoomVariable<int>> unlockedTriggers = new List<RoomVariable<int>>();
    private readonly List<int> activeWarps = new List<int>();
    private readonly List<int> watchedCutscenes = new List<int>();
    private readonly Dictionary<string, float> zoneTimers = new Dictionary<string, float>();
    /// <summary>
    /// Every number and date is written and parsed with this one culture, so a save reads back the
    /// same on machines with different locales.
    /// </summary>
    private CultureInfo saveFileCultureInfo = Core.Utility.Parsing.Culture;
    /// <summary>
    /// Null until CompileXML first runs; a new document replaces it on each run.
    /// </summary>
    private XmlDocument document;

    public Profile(int slot, GlobalProfile globalProfile) {
        this.slot = slot;
        this.globalProfile = globalProfile;
    }

    public static Profile ActiveProfile { get { return Services.ProfileManager.ActiveProfile; } }

    /// <summary>Runs every frame while the world runs.</summary>
    public static void Tick() {
        // The tracker compares the active zone with the last one it saw and stamps progress steps
        // on this profile.
        ProgressionTracker.Tick(ActiveProfile);
    }

    public string File { get { return "slot" + slot + ".ittlesave"; } }
    /// <summary>
    /// Written into every save and compared on Load, which refuses any save whose version differs.
    /// </summary>
    public SaveVersion Version { get { return SaveVersion.Version19; } }
    public XmlDocument XML { get { return document; } }

    public DateTime DateTime { get; set; }
    public float SecondsPlayed { get; private set; }
    public int Gold { get; set; }
    public int CurrentHealth { get; set; }
    public int PaperPieces { get; set; }
    public int NumMaps { get; set; }
    public int JennysKilled { get; set; }
    public RoomVariable<Point> CurrentRoom { get; set; }
    public bool LostFireSword { get; set; }
    public bool LostIceWand { get; set; }
    public bool LostPortalWand { get; set; }
    public string LatestBoughtTool { get; private set; }

    /// <summary>
    /// Each step property reads and writes the dictionary under its own name, and that name is also
    /// its XML tag, so renaming a property changes the saved tag and the step is no longer read
    /// back from existing saves.
    /// </summary>
    public Progress DefeatedCastleBoss { get { return Get(); } set { Set(value); } }
    public Progress EasternGateOpen { get { return Get(); } set { Set(value); } }
    public Progress WesternGateOpen { get { return Get(); } set { Set(value); } }
    public Progress SwampGateOpen { get { return Get(); } set { Set(value); } }
    /// <summary>
    /// LatestBoughtTool changes on every assignment, including one whose Value is false.
    /// </summary>
    public Progress FireSwordBought { get { return Get(); } set { Set(value); LatestBoughtTool = "FIRE"; } }
    public Progress PortalWandBought { get { return Get(); } set { Set(value); LatestBoughtTool = "PORTAL"; } }
    public Progress IceWandBought { get { return Get(); } set { Set(value); LatestBoughtTool = "ICE"; } }
    public Progress FireSwordUnlocked { get { return Get(); } set { Set(value); } }
    public Progress PortalWandUnlocked { get { return Get(); } set { Set(value); } }
    public Progress IceWandUnlocked { get { return Get(); } set { Set(value); } }
    public Progress GotArtifact { get { return Get(); } set { Set(value); } }
    public Progress UsedWarp { get { return Get(); } set { Set(value); } }
    public Progress VisitedItan { get { return Get(); } set { Set(value); } }
    public Progress EnteredTutorial { get { return Get(); } set { Set(value); } }
    public Progress CompletedTutorial { get { return Get(); } set { Set(value); } }
    public Progress EnteredCastle { get { return Get(); } set { Set(value); } }
    public Progress ClearedFireTemple { get { return Get(); } set { Set(value); } }
    public Progress ClearedPortalTemple { get { return Get(); } set { Set(value); } }
    public Progress ClearedIceTemple { get { return Get(); } set { Set(value); } }
    public Progress ReturnedFromFireTemple { get { return Get(); } set { Set(value); } }
    public Progress ReturnedFromPortalTemple { get { return Get(); } set { Set(value); } }
    public Progress ReturnedFromIceTemple { get { return Get(); } set { Set(value); } }
    public Progress CompletedMaster { get { return Get(); } set { Set(value); } }

    /// <summary>
    /// An absent step returns a fresh unreached Progress that is not stored, so reading never adds
    /// keys.
    /// </summary>
    private Progress Get([CallerMemberName] string name = null) {
        Progress value;
        return progress.TryGetValue(name, out value) ? value : new Progress(false);
    }
    private void Set(Progress value, [CallerMemberName] string name = null) {
        progress[name] = value;
    }

    /// <summary>
    /// Counts bought weapons from 0 to 3; AllWeaponsBought compares against that 3.
    /// </summary>
    public int NumWeapons { get { return (FireSwordBought.Value ? 1 : 0) + (PortalWandBought.Value ? 1 : 0) + (IceWandBought.Value ? 1 : 0); } }
    public bool AnyWeaponBought { get { return NumWeapons > 0; } }
    public bool AllWeaponsBought { get { return NumWeapons == 3; } }
    /// <summary>Enough gold for the cheapest weapon not yet bought: fire 200, portal 300, ice 400.</summary>
    public bool MoneyForAnotherWeapon {
        get {
            // With 250 gold and the fire sword not bought the result is true; once it is bought,
            // portal needs 300 and ice 400, so it turns false.
            return (!FireSwordBought.Value && Gold >= 200) || (!PortalWandBought.Value && Gold >= 300)
                || (!IceWandBought.Value && Gold >= 400);
        }
    }
    public bool AnyChestOpen { get { return openedChests.Count > 0; } }
    public bool AnyActiveWarp { get { return activeWarps.Count > 0; } }

    /// <summary>
    /// The card list belongs to the global profile, so every slot sees and changes the same list.
    /// </summary>
    public List<int> OwnedCards { get { return globalProfile.OwnedCards; } }
    public bool UnlockedGallery { get { return globalProfile.UnlockedGallery; } }

    public void UnlockCard(int card) {
        globalProfile.UnlockCard(card);
    }

    /// <summary>Adds a step of play time, in seconds, to the zone's time and to the time played.</summary>
    public void AddTimer(string zone, float time) {
        // For a zone not yet timed, TryGetValue leaves zoneTime at 0, so the first call starts the
        // zone at time.
        float zoneTime;
        zoneTimers.TryGetValue(zone, out zoneTime);
        zoneTimers[zone] = zoneTime + time;
        SecondsPlayed += time;
    }

    #region Rooms
    /// <summary>
    /// Linear search matching all four coordinates; returns null when nothing matches, which the Is
    /// methods test for.
    /// </summary>
    private static RoomVariable<T> Find<T>(List<RoomVariable<T>> list, string zone, int floor, int x, int y) {
        return list.Find(v => v.ZoneID == zone && v.FloorIndex == floor && v.RoomX == x && v.RoomY == y);
    }

    public bool IsRoomExplored(string zone, int floor, int roomX, int roomY) {
        return Find(exploredRooms, zone, floor, roomX, roomY) != null;
    }

    /// <summary>Marks every screen the room covers as explored.</summary>
    public void ExploreRoom(RoomSetupData room) {
        // Integer division counts whole screens: Width 34 and Height 26 mark four rooms, from
        // room.Index to room.Index plus (1, 1); a width below 17 marks nothing.
        for (int x = 0; x < room.Width / 17; x++) {
            for (int y = 0; y < room.Height / 13; y++) {
                Explore(room.Floor.Zone.Name, room.Floor.Index, room.Index.X + x, room.Index.Y + y);
            }
        }
    }

    /// <summary>Marks every room of the active floor as explored, as a second map shows them all.</summary>
    public void ExploreFillRooms() {
        for (int x = 0; x < MAP_ROOMS; x++) {
            for (int y = 0; y < MAP_ROOMS; y++) {
                // Uses the world's active zone and floor, not the zone the tracker may have
                // forced.
                Explore(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index, x, y);
            }
        }
    }

    private void Explore(string zone, int floor, int x, int y) {
        // The check keeps one entry per room, so exploring twice adds nothing.
        if (!IsRoomExplored(zone, floor, x, y)) {
            exploredRooms.Add(new RoomVariable<bool>(zone, floor, x, y, true));
        }
    }

    public bool IsChestOpen(string zone, int floor, Point room) {
        return Find(openedChests, zone, floor, room.X, room.Y) != null;
    }

    public bool IsChestOpen(IRoom room) {
        // Resolves the room's zone, floor and index from its ID, so chests are recorded per room,
        // not per chest.
        RoomSetupData data = room.RoomID.Data;
        return IsChestOpen(data.Floor.Zone.Name, data.Floor.Index, data.Index);
    }

    public void OpenChestInCurrentRoom() {
        RoomSetupData data = Services.World.ActiveRoomID.Data;
        // Opening an already recorded chest still reaches the master check below.
        if (!IsChestOpen(data.Floor.Zone.Name, data.Floor.Index, data.Index)) {
            openedChests.Add(new RoomVariable<bool>(data.Floor.Zone.Name, data.Floor.Index, data.Index.X, data.Index.Y, true));
        }
        // The master cave's chest holds its reward.
        if (data.Floor.Zone.Name == "MASTER" && !CompletedMaster.Value) {
            // The guard keeps the time of the first opening; later openings leave the step alone.
            CompletedMaster = new Progress(true, SecondsPlayed);
        }
    }

    public void UnlockTriggerInCurrentRoom(int groupID) {
        RoomSetupData data = Services.World.ActiveRoomID.Data;
        // A group counts as unlocked once per room; the same group in another room is a separate
        // entry.
        if (!unlockedTriggers.Exists(v => v.Value == groupID && v.ZoneID == data.Floor.Zone.Name
            && v.FloorIndex == data.Floor.Index && v.RoomX == data.Index.X && v.RoomY == data.Index.Y)) {
            unlockedTriggers.Add(new RoomVariable<int>(data.Floor.Zone.Name, data.Floor.Index, data.Index.X, data.Index.Y, groupID));
        }
    }

    public List<ITriggerUnlocked> CreateListOfUnlockedTriggers() {
        // Returns a new list each call, so callers can change it without touching the profile.
        return unlockedTriggers.ConvertAll(v => (ITriggerUnlocked)new TriggerUnlocked(v));
    }

    public void ActivateWarp(int warpID) {
        if (!activeWarps.Contains(warpID)) {
            activeWarps.Add(warpID);
        }
    }

    public bool IsWarpActive(int warpID) {
        return activeWarps.Contains(warpID);
    }

    public bool IsCutsceneWatched(int index) {
        return watchedCutscenes.Contains(index);
    }

    public void SetCutsceneWatched(int index, bool watched) {
        // Removing first keeps at most one entry per index; watched true adds it again, false
        // leaves it out.
        watchedCutscenes.Remove(index);
        if (watched) {
            watchedCutscenes.Add(index);
        }
    }
    #endregion

    #region XML
    /// <summary>Builds XML over a few frames: the lists of rooms are the long part.</summary>
    public IEnumerator CompileXML() {
        // XML returns this document from here on, so until the coroutine passes its last section
        // the document lacks the room lists.
        document = new XmlDocument();
        document.AppendChild(document.CreateXmlDeclaration("1.0", null, null));
        XmlElement save = document.CreateElement("IttleSave");
        document.AppendChild(save);

        XmlElement profile = Section(save, "Profile");
        CreateElement(profile, "Version", Version.ToString());
        // DateTime is parsed back with DateTime.Parse under the same culture in Load.
        CreateElement(profile, "DateTime", DateTime.ToString(saveFileCultureInfo));
        CreateElement(profile, "SecondsPlayed", SecondsPlayed.ToString(saveFileCultureInfo));
        CreateElement(profile, "Gold", Gold.ToString(saveFileCultureInfo));
        CreateElement(profile, "CurrentHealth", CurrentHealth.ToString(saveFileCultureInfo));
        CreateElement(profile, "PaperPieces", PaperPieces.ToString(saveFileCultureInfo));
        CreateElement(profile, "NumMaps", NumMaps.ToString(saveFileCultureInfo));
        CreateElement(profile, "JennysKilled", JennysKilled.ToString(saveFileCultureInfo));
        // Booleans are written as "True" or "False", the form bool.Parse reads back.
        CreateElement(profile, "LostFireSword", LostFireSword.ToString());
        CreateElement(profile, "LostIceWand", LostIceWand.ToString());
        CreateElement(profile, "LostPortalWand", LostPortalWand.ToString());
        // Optional tags: Load reads an absent LatestBoughtTool as null and leaves CurrentRoom
        // unchanged when it is absent.
        if (LatestBoughtTool != null)
            CreateElement(profile, "LatestBoughtTool", LatestBoughtTool);
        if (CurrentRoom != null)
            CreateRoomElement(profile, "CurrentRoom", CurrentRoom, CurrentRoom.Value.X + "," + CurrentRoom.Value.Y);

        XmlElement progressRoot = Section(save, "Progress");
        foreach (var step in progress) {
            // Each step becomes an element named after its key, for example EnteredCastle with
            // text True and a time attribute.
            CreateElement(progressRoot, step.Key, step.Value.Value.ToString()).SetAttribute("time", step.Value.Time.ToString(saveFileCultureInfo));
        }
        XmlElement timers = Section(save, "Timers");
        foreach (var timer in zoneTimers) {
            CreateElement(timers, "Timer", timer.Value.ToString(saveFileCultureInfo)).SetAttribute("zone", timer.Key);
        }
        XmlElement warps = Section(save, "Warps");
        foreach (int warp in activeWarps) {
            CreateElement(warps, "Warp", warp.ToString(saveFileCultureInfo));
        }
        XmlElement cutscenes = Section(save, "Cutscenes");
        foreach (int cutscene in watchedCutscenes) {
            CreateElement(cutscenes, "Cutscene", cutscene.ToString(saveFileCultureInfo));
        }
        // Splits the work over two frames: the short sections first, the room lists on the next
        // resume.
        yield return null;

        XmlElement rooms = Section(save, "ExploredRooms");
        foreach (var room in exploredRooms) {
            // Explored rooms and chests carry empty text; only triggers store a value, their group
            // ID.
            CreateRoomElement(rooms, "Room", room, string.Empty);
        }
        XmlElement chests = Section(save, "OpenedChests");
        foreach (var chest in openedChests) {
            CreateRoomElement(chests, "Chest", chest, string.Empty);
        }
        XmlElement triggers = Section(save, "UnlockedTriggers");
        foreach (var trigger in unlockedTriggers) {
            CreateRoomElement(triggers, "Trigger", trigger, trigger.Value.ToString(saveFileCultureInfo));
        }
    }

    private XmlElement Section(XmlElement save, string name) {
        // New sections are appended in call order, which fixes the order of sections in the file.
        return (XmlElement)save.AppendChild(document.CreateElement(name));
    }

    private XmlElement CreateElement(XmlElement parent, string tag, string value) {
        XmlElement element = document.CreateElement(tag);
        element.InnerText = value;
        parent.AppendChild(element);
        return element;
    }

    /// <summary>
    /// Zone, floor and coordinates go into attributes so ReadRoom can rebuild the RoomVariable
    /// whatever its value type.
    /// </summary>
    private void CreateRoomElement<T>(XmlElement parent, string tag, RoomVariable<T> room, string value) {
        XmlElement element = CreateElement(parent, tag, value);
        element.SetAttribute("zone", room.ZoneID);
        element.SetAttribute("floor", room.FloorIndex.ToString(saveFileCultureInfo));
        element.SetAttribute("x", room.RoomX.ToString(saveFileCultureInfo));
        element.SetAttribute("y", room.RoomY.ToString(saveFileCultureInfo));
    }

    /// <summary>Throws on a save of another version or a missing tag, so the slot counts as not loaded.</summary>
    public void Load(XmlDocument document, bool wasEncrypted = false) {
        // Required tags are read through Text, whose first-match lookup throws when a tag is
        // absent, so a damaged save stops loading there.
        XmlElement root = document.GetElementsByTagName("IttleSave")[0] as XmlElement;
        XmlElement profile = root.GetElementsByTagName("Profile")[0] as XmlElement;
        // Enum.Parse ignores case and throws on a name it does not know.
        if ((SaveVersion)Enum.Parse(typeof(SaveVersion), Text(profile, "Version"), true) != Version) {
            throw new FormatException("Tried to load old save file format.");
        }

        DateTime = DateTime.Parse(Text(profile, "DateTime"), saveFileCultureInfo);
        SecondsPlayed = float.Parse(Text(profile, "SecondsPlayed"), saveFileCultureInfo);
        Gold = int.Parse(Text(profile, "Gold"), saveFileCultureInfo);
        CurrentHealth = int.Parse(Text(profile, "CurrentHealth"), saveFileCultureInfo);
        PaperPieces = int.Parse(Text(profile, "PaperPieces"), saveFileCultureInfo);
        NumMaps = int.Parse(Text(profile, "NumMaps"), saveFileCultureInfo);
        JennysKilled = int.Parse(Text(profile, "JennysKilled"), saveFileCultureInfo);
        LostFireSword = bool.Parse(Text(profile, "LostFireSword"));
        LostIceWand = bool.Parse(Text(profile, "LostIceWand"));
        LostPortalWand = bool.Parse(Text(profile, "LostPortalWand"));
        // Item(0) gives null for an absent optional tag, so these two never throw.
        XmlElement latest = profile.GetElementsByTagName("LatestBoughtTool").Item(0) as XmlElement;
        LatestBoughtTool = latest != null ? latest.InnerText : null;
        XmlElement room = profile.GetElementsByTagName("CurrentRoom").Item(0) as XmlElement;
        if (room != null) {
            // Splits the "x,y" text written by CompileXML back into the two coordinates.
            string[] position = room.InnerText.Split(',');
            CurrentRoom = ReadRoom(room, new Point(int.Parse(position[0], saveFileCultureInfo), int.Parse(position[1], saveFileCultureInfo)));
        }

        foreach (XmlElement step in Children(root, "Progress")) {
            // The element name becomes the key again, so the step maps back onto the property of
            // the same name.
            progress[step.Name] = new Progress(bool.Parse(step.InnerText), float.Parse(step.GetAttribute("time"), saveFileCultureInfo));
        }
        foreach (XmlElement timer in Children(root, "Timers")) {
            zoneTimers[timer.GetAttribute("zone")] = float.Parse(timer.InnerText, saveFileCultureInfo);
        }
        // Goes through ActivateWarp and SetCutsceneWatched, which keep one entry per ID even if
        // the file repeats one.
        foreach (XmlElement warp in Children(root, "Warps")) {
            ActivateWarp(int.Parse(warp.InnerText, saveFileCultureInfo));
        }
        foreach (XmlElement cutscene in Children(root, "Cutscenes")) {
            SetCutsceneWatched(int.Parse(cutscene.InnerText, saveFileCultureInfo), true);
        }
        foreach (XmlElement explored in Children(root, "ExploredRooms")) {
            // Rooms and chests are added as read, with true as their value.
            exploredRooms.Add(ReadRoom(explored, true));
        }
        foreach (XmlElement chest in Children(root, "OpenedChests")) {
            openedChests.Add(ReadRoom(chest, true));
        }
        foreach (XmlElement trigger in Children(root, "UnlockedTriggers")) {
            // The trigger's group ID comes from the element text; its room comes from the
            // attributes.
            unlockedTriggers.Add(ReadRoom(trigger, int.Parse(trigger.InnerText, saveFileCultureInfo)));
        }
    }

    private static string Text(XmlElement parent, string tag) {
        // Takes the first element with that tag anywhere below parent.
        return parent.GetElementsByTagName(tag)[0].InnerText;
    }

    private static IEnumerable<XmlElement> Children(XmlElement root, string section) {
        // A missing section yields nothing, so it loads as an empty list.
        XmlElement element = root.GetElementsByTagName(section).Item(0) as XmlElement;
        if (element != null) {
            foreach (XmlNode child in element.ChildNodes) {
                // Skips non-element nodes such as whitespace or comments between entries.
                if (child is XmlElement)
                    yield return (XmlElement)child;
            }
        }
    }

    private RoomVariable<T> ReadRoom<T>(XmlElement element, T value) {
        // Attributes are parsed with the save culture; the caller supplies the value, since its
        // type differs per list.
        return new RoomVariable<T>(element.GetAttribute("zone"), int.Parse(element.GetAttribute("floor"), saveFileCultureInfo),
            int.Parse(element.GetAttribute("x"), saveFileCultureInfo), int.Parse(element.GetAttribute("y"), saveFileCultureInfo), value);
    }
    #endregion
}
