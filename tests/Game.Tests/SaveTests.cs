/*
 * Round-trips save data through the storage that ProfileManager picks for the current platform,
 * inside a temp folder that the constructor sets as the persistent data path and Dispose deletes.
 * Tests write the Slot document into the folder where the storage saved the global profile, load
 * it with the storage's coroutines run to completion, and check the parsed fields. Other tests
 * cover the slot preview and delete, global settings and the version check, Android achievement
 * reporting, and a door that waits for a purchase. Each test sets Platform.Current before the
 * manager starts.
 */
using System.Linq;
using System;
using System.Collections;
using System.IO;
using Core.Collision;
using UnityEngine;
using World;
using World.Factories;
using World.Interfaces;
using Xunit;

/// <summary>Save slots and the global profile through the desktop storage, and achievements.</summary>
public class SaveTests : IDisposable
{
    /// <summary>
    /// Fixed slot document; AssertSlot checks values taken from it, such as 754.5 seconds, 230
    /// gold, the castle boss at time 700, warp 4, CAVE floor 1 (2, 3), trigger group 5 and the room
    /// point (40, 30).
    /// </summary>
    const string Slot = @"<?xml version=""1.0""?>
<IttleSave>
  <Profile><Version>Version19</Version><DateTime>01/02/2020 10:00:00</DateTime><SecondsPlayed>754.5</SecondsPlayed>
    <Gold>230</Gold><CurrentHealth>6</CurrentHealth><PaperPieces>9</PaperPieces><NumMaps>1</NumMaps><JennysKilled>2</JennysKilled>
    <LostFireSword>False</LostFireSword><LostIceWand>True</LostIceWand><LostPortalWand>False</LostPortalWand>
    <CurrentRoom zone=""CAVE"" floor=""1"" x=""2"" y=""3"">40,30</CurrentRoom></Profile>
  <Progress><FireSwordUnlocked time=""0"">True</FireSwordUnlocked><DefeatedCastleBoss time=""700"">True</DefeatedCastleBoss></Progress>
  <Warps><Warp>4</Warp></Warps>
  <ExploredRooms><Room zone=""CAVE"" floor=""1"" x=""2"" y=""3"" /></ExploredRooms>
  <OpenedChests><Chest zone=""CAVE"" floor=""1"" x=""2"" y=""3"" /></OpenedChests>
  <UnlockedTriggers><Trigger zone=""CAVE"" floor=""1"" x=""2"" y=""3"">5</Trigger></UnlockedTriggers>
</IttleSave>";

    /// <summary>
    /// A GUID in the name gives each test instance its own folder, so tests do not share files.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "savetests-" + Guid.NewGuid());

    public SaveTests()
    {
        EngineHook.PersistentDataPath = folder;
        // Windows is the default; tests that need another platform set it before starting a
        // manager.
        Platform.Current = Platform.Platforms.Windows;
    }

    public void Dispose()
    {
        EngineHook.Reset();
        // Deletes the folder recursively, and only if something created it.
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    /// <summary>The scene's profile manager: it picks the storage of the platform and loads the global profile.</summary>
    static ProfileManager StartProfileManager()
    {
        return new GameObject("Profile Manager").AddComponent<ProfileManager>();
    }

    /// <summary>The folder the platform's storage writes to, found through the global profile it saves.</summary>
    string SaveFolder(ProfileManager manager)
    {
        // Saving first makes sure the global file exists; Single throws unless exactly one match
        // is found in any subfolder.
        manager.SaveGlobal();
        return Path.GetDirectoryName(Directory.GetFiles(folder, manager.GlobalProfile.File, SearchOption.AllDirectories).Single());
    }

    string WriteSlot(ProfileManager manager, int slot)
    {
        // The slot file takes the name a Profile for that slot reports and sits beside the global
        // profile.
        var path = Path.Combine(SaveFolder(manager), new Profile(slot, manager.GlobalProfile).File);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, Slot);
        return path;
    }

    static void Run(IEnumerator routine)
    {
        // Steps the coroutine until Step returns false, so a load or save finishes before the call
        // returns.
        var id = new Coroutines.Manager("test").StartCoroutine(routine);
        while (id.Step()) { }
    }

    static Profile Loaded(IProFileInterface files, int slot, GlobalProfile global)
    {
        // Start runs before Load, and the load must report success.
        var profile = new Profile(slot, global);
        files.Start();
        Run(files.Load(profile));
        Assert.True(files.SuccessfulLoad);
        return profile;
    }

    static void AssertSlot(Profile p)
    {
        Assert.Equal(754.5f, p.SecondsPlayed);
        Assert.Equal(230, p.Gold);
        // IceWandUnlocked is false because Slot's Progress has no entry for it.
        Assert.True(p.FireSwordUnlocked.Value && !p.IceWandUnlocked.Value);
        Assert.Equal(700f, p.DefeatedCastleBoss.Time);
        Assert.True(p.LostIceWand && p.IsWarpActive(4));
        // Floor 0 with the same coordinates must not count as explored.
        Assert.True(p.IsRoomExplored("CAVE", 1, 2, 3) && !p.IsRoomExplored("CAVE", 0, 2, 3));
        Assert.True(p.IsChestOpen("CAVE", 1, new Core.Point(2, 3)) && !p.IsChestOpen("CAVE", 1, new Core.Point(3, 3)));
        Assert.Equal(5, Assert.Single(p.CreateListOfUnlockedTriggers()).GroupID);
        Assert.Equal("CAVE", p.CurrentRoom.ZoneID);
        Assert.Equal(3, p.CurrentRoom.RoomY);
        Assert.True(p.CurrentRoom.Value == new Core.Point(40, 30));
    }

    [Fact]
    public void SlotIsSavedAndLoadedBack()
    {
        var manager = StartProfileManager();
        var path = WriteSlot(manager, 2);
        var profile = Loaded(manager.ProFileInterface, 2, manager.GlobalProfile);
        AssertSlot(profile);

        // Saving back adds a Timers element that Slot lacks, and reloading gives the same values.
        Run(manager.ProFileInterface.Save(profile, manager.GlobalProfile));
        Assert.Contains("<Timers", File.ReadAllText(path));
        AssertSlot(Loaded(manager.ProFileInterface, 2, manager.GlobalProfile));
    }

    [Fact]
    public void SlotPreviewAndDelete()
    {
        var manager = StartProfileManager();
        var files = manager.ProFileInterface;
        var global = manager.GlobalProfile;
        WriteSlot(manager, 1);
        SelectSaveLayer.SaveFileCheck check;

        // FastCheck reads the preview without a full load; CurrentHealth 6 is reported as 3
        // hearts.
        files.FastCheck(new Profile(1, global), out check);
        Assert.True(check.Exists && check.Fire && !check.Ice);
        Assert.Equal(3, check.NumHearts);
        // After Delete returns true, the preview reports that no file exists.
        Assert.True(files.Delete(new Profile(1, global)));
        files.FastCheck(new Profile(1, global), out check);
        Assert.False(check.Exists);
    }

    [Fact]
    public void GlobalProfileIsSavedAndLoadedBack()
    {
        var manager = StartProfileManager();
        var global = manager.GlobalProfile;
        global.CurrentLang = "de";
        global.DisplayTime = true;
        global.FastestFireIce = 1234.5f;
        global.UnlockedGallery = true;
        global.UnlockCard(7);
        manager.SaveGlobal();

        // A second manager reads the saved values back from disk.
        var loaded = StartProfileManager().GlobalProfile;
        Assert.Equal("de", loaded.CurrentLang);
        Assert.True(loaded.DisplayTime && loaded.UnlockedGallery);
        Assert.Equal(1234.5f, loaded.FastestFireIce);
        Assert.Equal(7, Assert.Single(loaded.OwnedCards));
    }

    [Fact]
    public void SteamSavesAreEncryptedAndKeepTheirRecordsAfterAPlainOne()
    {
        // On Steam the storage writes the slot in a form with no '<', unlike the plain XML file.
        Platform.Current = Platform.Platforms.Steam;
        var manager = StartProfileManager();
        var global = manager.GlobalProfile;
        var path = WriteSlot(manager, 2);
        var profile = Loaded(manager.ProFileInterface, 2, global);
        global.FastestFireIce = 603.5f;
        global.JennysKilled = 2;
        global.UnlockCard(25);
        global.UnlockAchivement(Achivement.Elementary);
        Run(manager.ProFileInterface.Save(profile, global));
        Assert.DoesNotContain("<", File.ReadAllText(path));
        // The saved file still loads back through the same storage with every field intact.
        AssertSlot(Loaded(manager.ProFileInterface, 2, global));

        // The global records set before the save survive into a new manager.
        var loaded = StartProfileManager().GlobalProfile;
        Assert.Equal(603.5f, loaded.FastestFireIce);
        Assert.Equal(2, loaded.JennysKilled);
        Assert.Contains(25, loaded.OwnedCards);
        Assert.Contains(Achivement.Elementary, loaded.Achivements);
    }

    [Fact]
    public void AWindowsGlobalLoadReuploadsWithoutThrowing()
    {
        var manager = StartProfileManager();
        manager.SaveGlobal();
        var document = new System.Xml.XmlDocument();
        // Loads the saved global file into a fresh GlobalProfile; Record.Exception returns null
        // when nothing throws.
        document.Load(Path.Combine(SaveFolder(manager), manager.GlobalProfile.File));
        Assert.Null(Record.Exception(() => new GlobalProfile().Load(document)));
    }

    [Fact]
    public void GlobalProfileOfAnotherVersionIsNotLoaded()
    {
        var manager = StartProfileManager();
        manager.GlobalProfile.CurrentLang = "de";
        var path = Path.Combine(SaveFolder(manager), manager.GlobalProfile.File);
        // Rewrites the version tag in the saved file.
        File.WriteAllText(path, File.ReadAllText(path).Replace("Version19", "Version18"));

        var loaded = StartProfileManager().GlobalProfile;
        // A null language shows the file from another version was ignored.
        Assert.Null(loaded.CurrentLang);
    }

    [Fact]
    public void AchievementUnlockedTwiceIsRecordedAndReportedOnce()
    {
        Platform.Current = Platform.Platforms.Android;
        var global = new GlobalProfile();
        bool signedIn = false;
        // On Android the sign-in callback must report success.
        PlatformSignIn.SignIn(result => signedIn = result);
        Assert.True(signedIn);
        // Counts the ids reported so far, so only ids added by this test are compared.
        int before = NerdGPG.UnlockedAchievements.Count;

        global.UnlockAchivement(Achivement.Wanderer);
        global.UnlockAchivement(Achivement.Wanderer);

        // Unlocking twice leaves one entry in the profile and one newly reported id.
        Assert.Equal(Achivement.Wanderer, Assert.Single(global.Achivements));
        Assert.Equal("GPG_ACHIEVEMENT_ID_05", Assert.Single(NerdGPG.UnlockedAchievements.GetRange(before, NerdGPG.UnlockedAchievements.Count - before)));
    }
    [Fact]
    public void PurchaseGateRefusesWhileUnpaid()
    {
        Platform.Current = Platform.Platforms.Android;
        int roomChanges = 0;
        // Puts a fake world into Services: zone FIRE, room index (3, 5), and a ChangeRoom that
        // only counts its calls.
        typeof(Services).GetProperty("World").SetValue(null, Fake.Of<IWorld>(("ActiveZone", Fake.Of<IZone>(("Name", "FIRE"))),
            ("ActiveRoomID", Fake.Of<IRoomID>(("Data", new RoomSetupData { Index = new Core.Point(3, 5) }))),
            ("ChangeRoom", (Action<ITransportationObject>)(_ => roomChanges++))));
        // Puts the AnimationManager prefab into Services before the door is built.
        typeof(Services).GetProperty("AnimationManager").SetValue(null, UnityEngine.Object.Instantiate(Resources.Load("Managers/AnimationManager", typeof(AnimationManager))));
        EngineHook.Step();
        var door = (NewDoor)UnityEngine.Object.Instantiate(Resources.Load("World/Prefabs/Door", typeof(NewDoor)));
        // The door gets a fake trigger group with an empty list of portal objects and a door-only
        // transport, and its visuals are created at tile (3, 3).
        door.TriggerGroup = Fake.Of<ITriggerGroup>(("PortalObjects", new System.Collections.Generic.List<GameObject>()));
        door.Me = Fake.Of<ITransportationObject>(("TransportationType", TransportationObjectType.DoorOnly));
        door.CreateVisuals(new Core.Point(3, 3), null);
        door.EnterTransitionEnd();
        // A bare 1×1 collider tagged PlayerBody is registered at the door's position.
        var player = new GameObject("Player").AddComponent<RectCollider>();
        player.transform.position = door.transform.position;
        player.Width = player.Height = 1f;
        player.ChangeTags(CollisionTags.PlayerBody, CollisionTags.None);
        player.Register();

        // 240 steps while nothing is purchased bring no room change.
        for (int i = 0; i < 240; i++) EngineHook.Step();
        Assert.Equal(0, roomChanges);
        // Once "unlock_game" is purchased, 240 more steps bring exactly one room change; the list
        // is cleared before the assert, so the purchase is gone even if the assert fails.
        ZallavoInAppAndroid.Purchased.Add("unlock_game");
        for (int i = 0; i < 240; i++) EngineHook.Step();
        ZallavoInAppAndroid.Purchased.Clear();
        Assert.Equal(1, roomChanges);
    }
}
