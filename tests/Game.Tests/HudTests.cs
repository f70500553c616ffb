using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;
using static WorldTests;

/// <summary>
/// The HUD, the pause menu, the map, Tippsie's tips and the item pop-up, played from a save
/// continued in the title menu.
/// </summary>
public class HudTests : IDisposable
{
    readonly WorldTests world = new WorldTests();
    readonly List<string> errors = new List<string>();

    public HudTests()
    {
        EngineHook.Logged += Errors;
    }

    public void Dispose()
    {
        EngineHook.Logged -= Errors;
        MusicPlayer.MusicMultiplier = 1f;
        world.Dispose();
    }

    void Errors(string text, LogType type)
    {
        if (type == LogType.Exception)
            errors.Add(text);
    }

    static Transform Hud(string path) { return Services.HUD.transform.Find(path); }

    /// <summary>Active, and drawn if it draws.</summary>
    static bool Shown(Transform t) { return t.gameObject.activeInHierarchy && (t.renderer == null || t.renderer.enabled); }

    static bool Shown(string hudPath) { return Shown(Hud(hudPath)); }

    static string Text(string hudPath) { return Hud(hudPath).GetComponent<TextMesh>().text; }

    static void PressKey(KeyCode key)
    {
        EngineHook.SetKey(key, true);
        EngineHook.Step();
        EngineHook.SetKey(key, false);
        EngineHook.Step();
    }

    static Player PlayAt(int roomX, int roomY, int x, int y, Action<Profile> edit = null, string zone = "MAINPATH")
    {
        SaveSlot(zone, 0, roomX, roomY, new Point(x, y), edit);
        return Play();
    }

    [Fact]
    public void PauseOpensTheMenuWithThePlayTimeAndEscapeResumes()
    {
        PlayAt(0, 0, 4, 6);
        Assert.False(Shown("PauseMenu/Start/Title"));
        Press("Pause");
        Assert.True(PauseMenuController.IsShowing);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shown("PauseMenu/Start/Resume"));
        Assert.Matches(@"^00:00:\d\d$", Text("PauseMenu/Start/Title"));
        PressKey(KeyCode.Escape);
        Assert.False(PauseMenuController.IsShowing);
        Assert.False(Shown("PauseMenu/Start/Resume"));
        Assert.Equal(Input.Layer.Game, Input.Manager.CurrentLayer);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PausingStaysLockedWhileAnyIdHoldsItAndEachIdCountsOnce()
    {
        PlayAt(0, 0, 4, 6);
        PauseMenuController.LockPausing("map");
        PauseMenuController.LockPausing("map");
        PauseMenuController.LockPausing("info");
        PauseMenuController.UnlockPausing("tippsie");
        PauseMenuController.UnlockPausing("map");
        Press("Pause");
        Assert.False(Shown("PauseMenu/Start/Resume"));
        PauseMenuController.UnlockPausing("info");
        Press("Pause");
        Assert.True(Shown("PauseMenu/Start/Resume"));
    }

    [Fact]
    public void RestartRoomPutsThePlayerBackAtTheRoomsEntry()
    {
        PlayAt(0, 0, 4, 6);
        float x = Feet.x;
        Hold("Horizontal", 1f, 30);
        Assert.True(Feet.x > x + 1f);
        Press("Pause");
        PauseMenuController.RunCommand("reset");
        Assert.False(PauseMenuController.IsShowing);
        Assert.True(RunUntil(() => Mathf.Abs(Feet.x - x) < 0.1f, 120));
    }

    [Fact]
    public void SaveAndQuitWritesTheSlotAndTheTitleMenuHasOneProfileManager()
    {
        PlayAt(0, 0, 4, 6);
        Run(60);
        Press("Pause");
        PauseMenuController.RunCommand("quit");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Intro05"));
        Run(10);
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(ProfileManager)));
        Assert.Empty(errors);
        var slot = Directory.GetFiles(EngineHook.PersistentDataPath, "slot1.ittlesave", SearchOption.AllDirectories).Single();
        float played = float.Parse(System.Xml.Linq.XDocument.Load(slot).Descendants("SecondsPlayed").Single().Value, System.Globalization.CultureInfo.InvariantCulture);
        Assert.True(played > 1f);
    }

    [Fact]
    public void CardsShowsTheLowestOwnedCardFirst()
    {
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6), p => { p.UnlockCard(4); p.UnlockCard(1); });
        Play();
        Press("Pause");
        PauseMenuController.RunCommand("showcards");
        Assert.False(Shown("PauseMenu/Start/Resume"));
        Assert.Equal("2/26", Text("PauseMenu/CardInfoScreen/Num"));
    }

    [Fact]
    public void ControlHelpShowsTheUnlockedToolsAndEscapeGoesBackToTheMenu()
    {
        PlayAt(0, 0, 4, 6, p => p.IceWandUnlocked = new Profile.Progress(true));
        Press("Pause");
        PauseMenuController.RunCommand("controlhelp");
        Assert.True(Shown("PauseMenu/ControlHelp/Stick"));
        Assert.True(Shown("PauseMenu/ControlHelp/IceWand"));
        Assert.False(Shown("PauseMenu/ControlHelp/FireSword"));
        Assert.False(Shown("PauseMenu/Start/Resume"));
        PressKey(KeyCode.Escape);
        Assert.False(Shown("PauseMenu/ControlHelp"));
        Assert.True(Shown("PauseMenu/Start/Resume"));
    }

    [Fact]
    public void OptionsLowerTheMusicAndShowThePlayTime()
    {
        PlayAt(0, 0, 4, 6);
        Run(70);
        Press("Pause");
        PauseMenuController.RunCommand("goto Options");
        Hold("Vertical", -1f, 1);
        Run(1);
        Hold("Horizontal", -1f, 1);
        Run(1);
        Assert.Equal(0.9f, MusicPlayer.MusicMultiplier, 3);
        Assert.Equal(2.8f, Hud("PauseMenu/Options/Music/Slider").localPosition.x, 3);

        Assert.False(Shown(Services.HUDCamera.transform.Find("Time/Text")));
        PauseMenuController.RunCommand("time");
        Run(2);
        Assert.True(GlobalProfile.Instance.DisplayTime);
        Assert.True(Shown(Hud("PauseMenu/Options/Time/Check")));
        Assert.Matches(@"^00:00:\d\d$", Services.HUDCamera.transform.Find("Time/Text").GetComponent<TextMesh>().text);
    }
}
