/*
 * Boots the host's title menu into a temporary data folder and drives it frame by frame with axis,
 * key, button and mouse input. Screens are read by finding children of the Main Menu object: a
 * selected item has an x scale of 1.25, and a shown one is active in the hierarchy. Engine log
 * lines are collected so platform calls, opened URLs and text warnings can be checked. The
 * constructor sets English, Windows and full volumes, and Dispose signs out, closes the log,
 * restores the platform and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using static WorldTests;

/// <summary>
/// The title menu as the host's scene joins it: its screens, the save slots, the options, the extras,
/// the card collection and gallery, and the texts in each language.
/// </summary>
public class MenuTests : IDisposable
{
    /// <summary>
    /// A new folder per test object, so saves and logs from one test are never seen by another.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "menutests-" + Guid.NewGuid());
    readonly List<string> log = new List<string>();

    public MenuTests()
    {
        EngineHook.Reset();
        // Saves, the global profile and logs are written under this folder.
        EngineHook.PersistentDataPath = folder;
        EngineHook.Language = SystemLanguage.English;
        // Unhooked in Dispose so later tests stop appending to this log.
        EngineHook.Logged += Logged;
        Platform.Current = Platform.Platforms.Windows;
        AudioManager.SoundMultiplier = 1f;
        MusicPlayer.MusicMultiplier = 1f;
    }

    public void Dispose()
    {
        EngineHook.Logged -= Logged;
        // The log is closed before the folder holding its file is deleted.
        LogHandler.CloseLog();
        PlatformSignIn.SignOut();
        EngineHook.Reset();
        Platform.Current = Platform.Platforms.Windows;
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    void Logged(string text, LogType type) { log.Add(text); }

    /// <summary>The title menu from the start, past its intro frame.</summary>
    static void Boot()
    {
        EngineHook.Reset();
        // Resets first, so booting twice in one test restarts the menu with whatever the data
        // folder then holds.
        Host.Boot();
        Run(30);
    }

    /// <summary>
    /// One frame held and one released, which the menu counts as a single move.
    /// </summary>
    static void Move(string axis, float value)
    {
        EngineHook.SetAxis(axis, value);
        EngineHook.Step();
        EngineHook.SetAxis(axis, 0f);
        EngineHook.Step();
    }

    static void Escape()
    {
        // Escape is held for one frame, then thirty frames pass for the screen change.
        EngineHook.SetKey(KeyCode.Escape, true);
        EngineHook.Step();
        EngineHook.SetKey(KeyCode.Escape, false);
        Run(30);
    }

    /// <summary>Accepts the selected item and waits out the screen's fade.</summary>
    static void Accept()
    {
        Press("MenuAccept");
        Run(30);
    }

    /// <summary>
    /// Every item is found by its path under the Main Menu object.
    /// </summary>
    static Transform Item(string path) { return GameObject.Find("Main Menu").transform.Find(path); }
    static bool Shown(string path) { return Item(path).gameObject.activeInHierarchy; }
    static bool Selected(string path) { return Item(path).localScale.x == 1.25f; }
    static string Text(string path) { return Item(path).GetComponent<TextMesh>().text; }
    /// <summary>
    /// Names of the layer's active children, in hierarchy order.
    /// </summary>
    static string[] ShownItems(string layer) { return Item(layer).Cast<Transform>().Where(t => t.gameObject.active).Select(t => t.name).ToArray(); }

    /// <summary>Goes from the Start screen to Extras.</summary>
    static void GotoExtras()
    {
        // Two moves down from Start select Extras.
        Move("Vertical", -1f);
        Move("Vertical", -1f);
        Accept();
    }

    [Fact]
    public void TheMenuStartsInTheSystemLanguageThenInTheSavedOne()
    {
        EngineHook.Language = SystemLanguage.French;
        Boot();
        // With no saved language, the French system language is used.
        Assert.Equal("Jouer", Text("Start/Start"));
        Assert.True(Shown("Start") && !Shown("Options") && !Shown("Select") && Selected("Start/Start"));

        // Saving "de" globally makes the next boot start in German despite the French system
        // language.
        Global.CurrentLang = "de";
        GameObject.Find("Profile Manager").GetComponent<ProfileManager>().SaveGlobal();
        Boot();
        Assert.Equal("Optionen", Text("Start/Options"));
    }

    [Fact]
    public void ScreensAreReachedByTheirItemsAndLeftByEscapeOrTheBackItem()
    {
        Boot();
        Move("Vertical", -1f);
        Accept();
        // The Options screen opens with Sound selected.
        Assert.True(Shown("Options") && !Shown("Start") && Selected("Options/Sound"));

        Escape();
        // Escape returns to Start with the item that opened the screen still selected.
        Assert.True(Shown("Start") && !Shown("Options") && Selected("Start/Options"));

        Move("Vertical", -1f);
        Accept();
        // With only two items shown, one move down from the first reaches Back.
        Move("Vertical", -1f);
        Assert.True(Selected("Extras/Back"));
        Accept();
        Assert.True(Shown("Start") && !Shown("Extras"));
    }

    [Fact]
    public void TheSlotScreenShowsEachSavesToolsHeartsAndTimeAndDeletesOne()
    {
        Boot();
        var manager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
        // Slot 2 with the fire sword, nine paper pieces and 3723 s on MAINPATH.
        var profile = new Profile(2, manager.GlobalProfile) { PaperPieces = 9 };
        profile.FireSwordUnlocked = new Profile.Progress(true);
        profile.AddTimer("MAINPATH", 3723f);
        // Saved through a separate coroutine manager stepped by hand until the routine ends, so
        // the file exists before the slot screen opens.
        var save = new Coroutines.Manager("test").StartCoroutine(manager.ProFileInterface.Save(profile, manager.GlobalProfile));
        while (save.Step()) { }

        Accept();
        Assert.True(Shown("Select/Slot2Info/Ittle") && Shown("Select/Slot2Info/Fire") && !Shown("Select/Slot2Info/Ice"));
        // With nine paper pieces the slot shows Heart3 but not Heart4.
        Assert.True(Shown("Select/Slot2Info/Heart3") && !Shown("Select/Slot2Info/Heart4"));
        // 3723 s is 1 h 2 min 3 s.
        Assert.Equal("01:02:03", Text("Select/Slot2Info/Time"));
        // Slot 1 has no save, so it shows neither character nor hearts.
        Assert.False(Shown("Select/Slot1Info/Ittle") || Shown("Select/Slot1Info/Heart1"));

        Move("Vertical", -1f);
        Move("Horizontal", 1f);
        Assert.True(Selected("Select/Delete2"));
        // Accepting Delete2 clears the slot's display and removes its file from anywhere under the
        // folder.
        Press("MenuAccept");
        Assert.False(Shown("Select/Slot2Info/Ittle") || Shown("Select/Slot2Info/Fire"));
        Assert.Empty(Directory.GetFiles(folder, profile.File, SearchOption.AllDirectories));
    }

    [Fact]
    public void TheCursorMovesToTheNearestItemOnceForAHeldStick()
    {
        Boot();
        Accept();
        // Held down for ten frames, the stick moves the selection only once, from Slot1 to Slot2.
        EngineHook.SetAxis("Vertical", -1f);
        Run(10);
        EngineHook.SetAxis("Vertical", 0f);
        Run(2);
        Assert.True(Selected("Select/Slot2") && !Selected("Select/Slot1"));

        Move("Horizontal", 1f);
        // Right goes to the nearest item, Delete2, and up from there to Delete1.
        Assert.True(Selected("Select/Delete2"));
        Move("Vertical", 1f);
        Assert.True(Selected("Select/Delete1"));
        Move("Horizontal", 1f);
        // Nothing lies further right, so the selection stays.
        Assert.True(Selected("Select/Delete1"));
        Move("Vertical", -1f);
        Move("Vertical", -1f);
        Move("Vertical", -1f);
        // Three moves down from Delete1 reach Back.
        Assert.True(Selected("Select/Back"));
    }

    [Fact]
    public void OptionsChangeTheVolumesThePlayTimeDisplayAndTheLanguage()
    {
        Boot();
        Move("Vertical", -1f);
        Accept();
        Move("Horizontal", -1f);
        Move("Horizontal", -1f);
        Move("Horizontal", -1f);
        // Three presses left take sound from 1.0 to 0.7, 0.1 each.
        Assert.Equal(0.7f, AudioManager.SoundMultiplier, 3);
        Move("Vertical", -1f);
        for (int i = 0; i < 12; i++)
            Move("Horizontal", -1f);
        Move("Horizontal", 1f);
        // Twelve presses left hold music at 0, and one right raises it to 0.1.
        Assert.Equal(0.1f, MusicPlayer.MusicMultiplier, 3);
        Assert.Equal(1.7f, Item("Options/Sound/Slider").position.x, 3);
        Assert.Equal(1.1f, Item("Options/Music/Slider").localPosition.x, 3);

        Move("Vertical", -1f);
        Move("Vertical", -1f);
        // Two down from Music reach Time, whose check starts hidden.
        Assert.False(Item("Options/Time/Check").renderer.enabled);
        Press("MenuAccept");
        Run(1);
        // One frame after accepting, the option is on and the check is visible.
        Assert.True(Global.DisplayTime && Item("Options/Time/Check").renderer.enabled);

        Move("Vertical", 1f);
        // One up from Time is Language, showing the English flag.
        Assert.Equal("en", Item("Options/Language/Flag").renderer.sharedMaterial.mainTexture.name);
        Press("MenuAccept");
        Assert.Equal("Langue : Francais", Text("Options/Language"));
        Assert.Equal("Retour", Text("Options/Back"));
        Assert.Equal("fr", Item("Options/Language/Flag").renderer.sharedMaterial.mainTexture.name);
        // The choice is written to the global file, which must be the only one under the folder.
        Assert.Contains("<Lang>fr</Lang>", File.ReadAllText(Directory.GetFiles(folder, Global.File, SearchOption.AllDirectories).Single()));
        Press("MenuAccept");
        Press("MenuAccept");
        // Two further accepts cycle back round to English.
        Assert.Equal("Language: English", Text("Options/Language"));
    }

    [Fact]
    public void ExtrasShowOnlyWhatTheGlobalProfileHoldsAndTheBestTimes()
    {
        Boot();
        GotoExtras();
        // A fresh global profile shows only MoreGames and Back.
        Assert.Equal(new[] { "MoreGames", "Back" }, ShownItems("Extras"));
        Escape();

        Global.FastestAllItems = 3723.45f;
        Global.FastestFireIce = 90061f;
        Global.OwnedCards.Add(1);
        Global.UnlockedGallery = true;
        // Escape left Extras selected on Start, so Accept reopens it, now listing every item the
        // set fields unlock.
        Accept();
        Assert.Equal(new[] { "Times", "Cards", "Gallery", "MoreGames", "Back" }, ShownItems("Extras"));

        Move("Vertical", 1f);
        Move("Vertical", 1f);
        Move("Vertical", 1f);
        Accept();
        // 3723.45 is held as a float just below .45, so the hundredths show 44; 3723 s is
        // 01:02:03.
        Assert.Equal("01:02:03.44", Text("Times/All/Time"));
        // A record with no time shows dashes.
        Assert.Equal("--:--:--.--", Text("Times/FirePortal/Time"));
        // 90061 s is one day, one hour, one minute and one second, written with a day field.
        Assert.Equal("01d:01:01:01.00", Text("Times/FireIce/Time"));
    }

    [Fact]
    public void ItemsHideByPlatformAndSignInAndTheLeaderboardsOpen()
    {
        Platform.Current = Platform.Platforms.Android;
        PlatformSignIn.SignOut();
        Boot();
        // On Android while signed out, Start adds the sign-in item.
        Assert.Equal(new[] { "Start", "Options", "Extras", "SignInGoogle" }, ShownItems("Start"));
        Move("Vertical", -1f);
        Move("Vertical", -1f);
        Move("Vertical", -1f);
        // The fourth item is sign-in; accepting it signs in and swaps it for SignOut.
        Accept();
        Assert.Equal(new[] { "Start", "Options", "Extras", "SignOut" }, ShownItems("Start"));

        Move("Vertical", 1f);
        Accept();
        Assert.Equal(new[] { "Leaderboards", "Achievements", "MoreGames", "Back" }, ShownItems("Extras"));
        Move("Vertical", 1f);
        Move("Vertical", 1f);
        Press("MenuAccept");
        // The engine hook logs platform calls and opened URLs, which the assertions read from log.
        Assert.Contains("GPG: leaderboards shown", log);
        Move("Vertical", -1f);
        Move("Vertical", -1f);
        Press("MenuAccept");
        Assert.Contains("OpenURL http://studio.example/m/more/?android=1&game=id", log);
        // No logged line may mention an exception.
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    [Fact]
    public void MoreGamesLinksTheStudioQuitEndsAndTheVersionIsShown()
    {
        Boot();
        // The version label lies outside Main Menu, so it is found by its own name.
        Assert.Equal("v1.0", GameObject.Find("Version").GetComponent<TextMesh>().text);
        GotoExtras();
        // On Windows with a fresh profile, MoreGames is the selected Extras item.
        Press("MenuAccept");
        Assert.Contains("OpenURL http://www.studio.example/", log);
        Escape();
        // After Escape, Extras is selected; one move down reaches the quit item, and accepting it
        // asks the engine to quit.
        Move("Vertical", -1f);
        Press("MenuAccept");
        Assert.True(EngineHook.QuitRequested);
    }

    [Fact]
    public void TheDebugCornerTogglesDebugModeOnTouch()
    {
        Platform.Current = Platform.Platforms.Android;
        Boot();
        Action tap = () =>
        {
            // The Debug item's world position, converted to screen coordinates, is pressed and
            // released as a touch.
            var corner = Camera.main.WorldToScreenPoint(Item("Debug").position);
            EngineHook.SetMouse(corner, true);
            EngineHook.Step();
            EngineHook.SetMouse(corner, false);
            Run(10);
        };
        tap();
        Assert.True(Global.EnableDebug);
        GotoExtras();
        // With debug on, Extras gains the SendLog item.
        Assert.Contains("SendLog", ShownItems("Extras"));

        tap();
        Assert.False(Global.EnableDebug || ShownItems("Extras").Contains("SendLog"));
        // After debug is turned off, the debug log file under the folder's logs directory holds
        // its header.
        Assert.Contains("ITTLE DEW DEBUG LOG", File.ReadAllText(Path.Combine(folder, "logs", "mainlog.txt")));
    }

    [Fact]
    public void TheCardCollectionBrowsesTheOwnedCardsInOrderAndCloses()
    {
        Boot();
        // Owned cards 3 and 0, added out of order.
        Global.OwnedCards.AddRange(new[] { 3, 0 });
        GotoExtras();
        Move("Vertical", 1f);
        Move("Vertical", 1f);
        Press("MenuAccept");
        Run(2);
        Assert.True(Shown("Card Screen") && !Shown("Extras"));
        // Browsing starts at the lowest owned card, 0, shown as 1 of 26.
        Assert.Equal("Worm", Text("Card Screen/Info/Title"));
        Assert.Equal("1/26", Text("Card Screen/Info/Num"));

        Move("Horizontal", 1f);
        Assert.Equal("Turnip", Text("Card Screen/Info/Title"));
        // Right skips unowned cards to card 3, shown as 4/26, and one more wraps back to the
        // first.
        Assert.Equal("4/26", Text("Card Screen/Info/Num"));
        Move("Horizontal", 1f);
        Assert.Equal("Worm", Text("Card Screen/Info/Title"));

        Press("MenuBack");
        // MenuBack returns to Extras with Cards selected.
        Assert.True(!Shown("Card Screen") && Shown("Extras") && Selected("Extras/Cards"));
    }

    [Fact]
    public void TheGalleryShowsItsPicturesAndClosesWithEscape()
    {
        Boot();
        // Found before the gallery hides it, since GameObject.Find does not return inactive
        // objects.
        var background = GameObject.Find("All");
        Global.UnlockedGallery = true;
        GotoExtras();
        Move("Vertical", 1f);
        Press("MenuAccept");
        Run(2);
        Assert.True(Shown("Gallery Screen") && !Shown("Extras") && !background.active);
        // Pictures are identified by their texture names.
        Assert.Equal("castle", Item("Gallery Screen/Picture").renderer.sharedMaterial.mainTexture.name);
        Move("Horizontal", -1f);
        Assert.Equal("jenny", Item("Gallery Screen/Picture").renderer.sharedMaterial.mainTexture.name);

        Escape();
        // Escape restores Extras and the background.
        Assert.True(!Shown("Gallery Screen") && Shown("Extras") && background.active);
    }

    [Fact]
    public void TextsTakeTheirFilesVariablesAndWrapToTheirWidth()
    {
        Boot();
        Global.OwnedCards.Add(0);
        GotoExtras();
        Move("Vertical", 1f);
        Press("MenuAccept");
        Run(2);
        var lines = Text("Card Screen/Info/Text").Split('\n');
        // Each line's length times 0.8 must fit in 24, so at most 30 characters per line.
        Assert.True(lines.Length > 1 && lines.All(l => l.Length * 0.8f <= 24f));
        // Joined with single spaces, the lines give back the whole card text, so wrapping breaks
        // only at spaces.
        Assert.Equal("Worm: card 1 of Ittle's collection, found in a chest somewhere in the world.", string.Join(" ", lines));
    }

    [Fact]
    public void AKeyMissingFromALanguageFileShowsTheKeyAndWarns()
    {
        var fetcher = new TextFetcher(Encoding.UTF8.GetBytes("MenuStart: Start\n"), "menu_xx");
        // A missing key returns the key itself and logs a warning naming it.
        Assert.Equal("MenuQuit", fetcher.Fetch("MenuQuit"));
        Assert.Contains("No string id: MenuQuit", log);
        Assert.False(fetcher.HasString("MenuQuit"));
    }
}
