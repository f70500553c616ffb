/*
 * Plays saved slots through the statically imported WorldTests helpers and checks the HUD, pause
 * menu, map, Tippsie's tips and item pop-ups. A slot is written with SaveSlot, optionally edited
 * through a Profile callback, and played. Frames are then stepped through EngineHook, and each
 * check reads which objects under Services.HUD are active and drawn, or what their text and
 * animation names say. xUnit builds a new instance per test, so every test gets its own WorldTests
 * and its own error list. The constructor and Dispose hook and unhook the log listener around that
 * test.
 */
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
    /// <summary>
    /// Owned by this instance and disposed last in Dispose, after the log hook is removed.
    /// </summary>
    readonly WorldTests world = new WorldTests();
    /// <summary>
    /// Texts of exception-level log messages seen during the test; tests that assert it is empty
    /// fail on any exception the game logs, even one it recovers from.
    /// </summary>
    readonly List<string> errors = new List<string>();

    public HudTests()
    {
        // Hooked in the constructor so exceptions logged while the slot loads are caught too.
        EngineHook.Logged += Errors;
    }

    public void Dispose()
    {
        EngineHook.Logged -= Errors;
        // MusicMultiplier is static and the options test lowers it to 0.9, so without this reset
        // later tests would start with quieter music.
        MusicPlayer.MusicMultiplier = 1f;
        world.Dispose();
    }

    void Errors(string text, LogType type)
    {
        // Only exceptions are kept; errors and warnings logged by the game never fail a test.
        if (type == LogType.Exception)
            errors.Add(text);
    }

    /// <summary>
    /// The path is slash-separated and relative to the HUD root; Transform.Find returns null for a
    /// missing path, so callers then fail with a NullReferenceException rather than a false.
    /// </summary>
    static Transform Hud(string path) { return Services.HUD.transform.Find(path); }

    /// <summary>Active, and drawn if it draws.</summary>
    static bool Shown(Transform t) { return t.gameObject.activeInHierarchy && (t.renderer == null || t.renderer.enabled); }

    static bool Shown(string hudPath) { return Shown(Hud(hudPath)); }

    /// <summary>
    /// Fails with a NullReferenceException if the object has no TextMesh.
    /// </summary>
    static string Text(string hudPath) { return Hud(hudPath).GetComponent<TextMesh>().text; }

    /// <summary>
    /// Holds the raw key down for one step and up for the next, so two frames pass and the press is
    /// seen on the first.
    /// </summary>
    static void PressKey(KeyCode key)
    {
        EngineHook.SetKey(key, true);
        EngineHook.Step();
        EngineHook.SetKey(key, false);
        EngineHook.Step();
    }

    /// <summary>
    /// Writes the slot on floor 0 of the zone, letting edit change the profile before it is saved,
    /// then plays it and returns the player.
    /// </summary>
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
        // The play time is printed as three two-digit fields; this early in play only the last can
        // be nonzero.
        Assert.Matches(@"^00:00:\d\d$", Text("PauseMenu/Start/Title"));
        // Escape closes the menu and restores the Game input layer and a time scale of 1, undoing
        // what the pause set.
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
        // Locks are a set of ids: map locked twice and unlocked once is free, unlocking tippsie,
        // which never locked, changes nothing, and info still holds, so the first pause press is
        // ignored.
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
        // Feet is the player's foot position; the start x is kept so the reset can be checked
        // against it.
        float x = Feet.x;
        Hold("Horizontal", 1f, 30);
        Assert.True(Feet.x > x + 1f);
        Press("Pause");
        PauseMenuController.RunCommand("reset");
        Assert.False(PauseMenuController.IsShowing);
        // Reset closes the menu at once, but the player reaches the entry only over later frames,
        // hence the wait of up to 120 frames within 0.1 units.
        Assert.True(RunUntil(() => Mathf.Abs(Feet.x - x) < 0.1f, 120));
        Run(30);
        // After the reset, Escape opens the pause menu again, showing input is back on the Game
        // layer.
        PressKey(KeyCode.Escape);
        Assert.True(PauseMenuController.IsShowing);
    }

    [Fact]
    public void SaveAndQuitWritesTheSlotAndTheTitleMenuHasOneProfileManager()
    {
        PlayAt(0, 0, 4, 6);
        // Lets play time build up so the saved SecondsPlayed is over one second.
        Run(60);
        Press("Pause");
        PauseMenuController.RunCommand("quit");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Intro05"));
        Run(10);
        // Returning to the title must not leave a second ProfileManager behind.
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(ProfileManager)));
        Assert.Empty(errors);
        // Single fails if the slot file is missing or found more than once anywhere under the data
        // path.
        var slot = Directory.GetFiles(EngineHook.PersistentDataPath, "slot1.ittlesave", SearchOption.AllDirectories).Single();
        // Parsed with the invariant culture so a decimal comma in the test machine's locale cannot
        // change the value.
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
        // Cards 4 and 1 are owned; the screen opens on card 1, whose number reads 2, so the shown
        // numbers are one more than the value given to UnlockCard.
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
        // Pause and MenuAccept do not close the help screen; only Escape returns to the start
        // screen.
        Press("Pause");
        Press("MenuAccept");
        Assert.True(PauseMenuController.IsShowing);
        Assert.True(Shown("PauseMenu/ControlHelp/Stick"));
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
        // One frame down, then one frame left: the music level falls by one step from 1 to 0.9,
        // and its slider moves to x 2.8.
        Hold("Vertical", -1f, 1);
        Run(1);
        Hold("Horizontal", -1f, 1);
        Run(1);
        Assert.Equal(0.9f, MusicPlayer.MusicMultiplier, 3);
        Assert.Equal(2.8f, Hud("PauseMenu/Options/Music/Slider").localPosition.x, 3);

        // The play-time display sits under the HUD camera, not the HUD, and stays hidden until the
        // time option is turned on.
        Assert.False(Shown(Services.HUDCamera.transform.Find("Time/Text")));
        PauseMenuController.RunCommand("time");
        // Two frames let the HUD pick up the new DisplayTime setting before the text is read.
        Run(2);
        Assert.True(GlobalProfile.Instance.DisplayTime);
        Assert.True(Shown(Hud("PauseMenu/Options/Time/Check")));
        Assert.Matches(@"^00:00:\d\d$", Services.HUDCamera.transform.Find("Time/Text").GetComponent<TextMesh>().text);
    }

    /// <summary>Explores the first rooms of the active floor's top row.</summary>
    static void ExploreRow(int rooms)
    {
        // The cast fails if the active floor is not a World.Factories.Floor; with rooms 4, rooms
        // with Y 0 and X from 0 to 3 are marked explored.
        foreach (var room in ((World.Factories.Floor)Services.World.ActiveFloor).Rooms.Where(r => r.Index.Y == 0 && r.Index.X < rooms))
            Services.ProfileManager.ActiveProfile.ExploreRoom(room);
    }

    [Fact]
    public void TheHealthPaperShowsTheHeartsOfThePaperAndThePlayersHealth()
    {
        // With four paper pieces the health paper shows exactly two active hearts.
        PlayAt(0, 0, 4, 6, p => p.PaperPieces = 4);
        Assert.Equal(2, Hud("HealthPaper(Clone)").GetComponentsInChildren<PackedSprite>().Count(h => h.name == "HealthHeart(Clone)" && h.gameObject.active));
        Services.Player.Character.TakeDamage(3, Vector2.zero, DamageType.Spike);
        Run(2);
        // Two frames after the spike hit, the HUD's health must match the character's and be below
        // 8.
        Assert.Equal(Services.Player.Character.Health, Services.HUD.Health);
        Assert.True(Services.HUD.Health < 8);
    }

    [Fact]
    public void TheCoinCounterUnfoldsForGoldThenFoldsAndShowsAgainWhilePaused()
    {
        PlayAt(3, 0, 8, 6);
        // Walks up for 20 frames and attacks in room 3,0; the coin counter must unfold within 120
        // frames and fold again within 900.
        Hold("Vertical", 1f, 20);
        Press("Attack");
        Assert.True(RunUntil(() => Shown("CoinPaper(Clone)"), 120));
        Assert.True(RunUntil(() => !Shown("CoinPaper(Clone)"), 900));
        Assert.Equal(100, Services.Player.Coins);
        Press("Pause");
        Assert.True(Shown("CoinPaper(Clone)"));
        // The digit sprites, read in child order, spell the 100 coins.
        Assert.Equal(new[] { "1", "0", "0" }, Hud("CoinPaper(Clone)").GetComponentsInChildren<PackedSprite>().Where(n => n.name == "CoinNumber(Clone)").Select(n => n.GetCurAnim().name));
    }

    [Fact]
    public void ToolButtonsShowTheUnlockedToolsAndEmptySlots()
    {
        // The fire sword replaces the stick in the weapon slot, and with no teleport wand its slot
        // shows Empty.
        PlayAt(0, 0, 4, 6, p => { p.FireSwordUnlocked = new Profile.Progress(true); p.IceWandUnlocked = new Profile.Progress(true); });
        Assert.True(Shown("ToolButtons/Weapon/Sword"));
        Assert.False(Shown("ToolButtons/Weapon/Stick"));
        Assert.True(Shown("ToolButtons/IceWand/IceWand"));
        Assert.False(Shown("ToolButtons/IceWand/Empty"));
        Assert.True(Shown("ToolButtons/TeleportWand/Empty"));
        Assert.False(Shown("ToolButtons/TeleportWand/PortalWand"));
    }

    [Fact]
    public void TheSavingSpinnerShowsWhileTheGameSaves()
    {
        PlayAt(0, 0, 4, 6);
        Assert.False(Shown("Saving/Spinner"));
        Services.ProfileManager.SaveActive();
        // SaveActive shows the spinner within 5 frames, and it hides again within 30.
        Assert.True(RunUntil(() => Shown("Saving/Spinner"), 5));
        Assert.True(RunUntil(() => !Shown("Saving/Spinner"), 30));
    }

    [Fact]
    public void AfterDyingInABossFightTippsiesIconBlinksForAWhile()
    {
        // Cleared so the wait below cannot pass on a boss left over from an earlier test.
        Enemy.CurrentBoss = null;
        SaveSlot("ICE", 0, 0, 0, new Point(8, 10));
        // No Play call here: two MenuAccept presses 30 frames apart take the title menu through by
        // hand.
        Run(30);
        Press("MenuAccept");
        Run(30);
        Press("MenuAccept");
        // Waits up to 1500 frames until the boss exists and the player has an animator, takes move
        // input and is on the Game layer, so the damage below lands in the fight.
        Assert.True(RunUntil(() => Enemy.CurrentBoss != null && Services.Player != null && Services.Player.Animator != null
            && !Services.Player.IgnoreMoveInput && Input.Manager.CurrentLayer == Input.Layer.Game, 1500));
        Services.Player.Character.TakeDamage(20, Vector2.zero, DamageType.Fire);
        // Twenty fire damage must set the blink within 900 frames; the icon must then go off and
        // on within 60 frames each, stop blinking within 600, and end up shown.
        Assert.True(RunUntil(() => Services.HUD.BlinkTippsie, 900));
        Assert.True(RunUntil(() => !Shown("TippsieIcon"), 60));
        Assert.True(RunUntil(() => Shown("TippsieIcon"), 60));
        Assert.True(RunUntil(() => !Services.HUD.BlinkTippsie, 600));
        Assert.True(Shown("TippsieIcon"));
    }

    [Fact]
    public void HidingTheHudForACutsceneBringsBackOnlyWhatWasShown()
    {
        PlayAt(0, 0, 4, 6);
        Services.HUD.HideMapIcon();
        // HideAll returns what was visible, so Show restores that set; the map icon hidden
        // beforehand stays hidden.
        var state = Services.HUD.HideAll();
        Assert.False(Shown("TippsieIcon"));
        Assert.False(Shown("HealthPaper(Clone)"));
        Services.HUD.Show(state);
        Assert.True(Shown("TippsieIcon"));
        Assert.True(Shown("HealthPaper(Clone)"));
        Assert.False(Shown("MapIcon"));
    }

    [Fact]
    public void TheMapUncoversTheExploredRoomsZoomsAndCloses()
    {
        // One map in room 3,0, with the first four rooms of the top row explored, so room 3 is
        // uncovered and room 4 is not.
        PlayAt(3, 0, 4, 6, p => p.NumMaps = 1);
        ExploreRow(4);
        Press("Map");
        Assert.True(Shown("Map/Border"));
        // The open map takes input on the Pause layer.
        Assert.Equal(Input.Layer.Pause, Input.Manager.CurrentLayer);
        Assert.Equal("Main path", Text("Map/Name"));
        // Room x-y is explored when its cover tile (row 6 - y) is off.
        Assert.False(Shown("Map/Map Quad/Hide Objects/Room-3-6"));
        Assert.True(Shown("Map/Map Quad/Hide Objects/Room-4-6"));
        var markers = Hud("Map/Map Quad").GetComponentsInChildren<PackedSprite>().Where(m => m.gameObject.activeInHierarchy).Select(m => m.GetCurAnim().name).ToList();
        Assert.Contains("Chest", markers);
        Assert.Contains("Ittle", markers);
        int found, max;
        ProgressionTracker.CountNumPapersInCurrentZone(out found, out max);
        Assert.True(max > 0);
        // The first number sprite's animation name is the zone's maximum paper count.
        Assert.Equal(max.ToString(), Hud("Map/Number1").GetComponent<PackedSprite>().GetCurAnim().name);

        var zoom = Hud("Map/ZoomCamera");
        // MapMode turns on the zoom camera, and holding right for 10 frames moves it right.
        Press("MapMode");
        Assert.True(zoom.camera.enabled);
        float x = zoom.localPosition.x;
        Hold("Horizontal", 1f, 10);
        Assert.True(zoom.localPosition.x > x);
        // The Map button closes the map and returns input to the Game layer.
        Press("Map");
        Assert.False(Shown("Map/Border"));
        Assert.Equal(Input.Layer.Game, Input.Manager.CurrentLayer);
    }

    [Fact]
    public void ThePlayersMarkerFlashesWhileTheMapIsOpen()
    {
        PlayAt(0, 0, 4, 6);
        Press("Map");
        var ittle = Hud("Map/Map Quad").GetComponentsInChildren<PackedSprite>().Single(m => m.GetCurAnim().name == "Ittle");
        var alphas = new HashSet<float>();
        // Samples the player marker's alpha over 20 frames; more than five distinct values shows
        // it fades smoothly rather than toggling.
        for (int i = 0; i < 20; i++)
        {
            Run(1);
            alphas.Add(ittle.renderer.material.color.a);
        }
        Assert.True(alphas.Count > 5);
        Assert.Empty(errors);
    }

    [Fact]
    public void TippsiesTipOpensPausedWithTheAdviceForTheProgressAndClosesAgain()
    {
        PlayAt(0, 0, 4, 6);
        Press("Tippsie");
        // The tip takes input on its own Tippsie layer; a fresh profile gets the advice to go
        // right.
        Assert.Equal(Input.Layer.Tippsie, Input.Manager.CurrentLayer);
        var text = Services.WorldCamera.InfoScreen.TippsiesTips.transform.Find("Text").GetComponent<TextMesh>().text;
        Assert.Equal("Let's look around! The path goes on to the right.", text);
        Press("Pause");
        // Pause while the tip is open must not bring up the start screen.
        Assert.False(PauseMenuController.IsShowing && Shown("PauseMenu/Start/Resume"));
        Press("Tippsie");
        Assert.False(Services.WorldCamera.InfoScreen.TippsiesTips.Visible);
        Assert.Equal(Input.Layer.Game, Input.Manager.CurrentLayer);
    }

    [Theory]
    [InlineData("MAINPATH", false, "TippsieAfterTutorial")]
    [InlineData("CAVE", false, "TippsieCave")]
    [InlineData("FIRE", false, "TippsieInFireTemple")]
    [InlineData("FIRE", true, "TippsieInFireTempleAfterItem")]
    [InlineData("CASTLE", false, "TippsieFirstPortalUsed", true)]
    public void TheTipFollowsTheZoneAndTheProgress(string zone, bool fireSword, string tip, bool usedWarp = false)
    {
        PlayAt(0, 0, 4, 6, p =>
        {
            // Every case has the tutorial entered and completed, so only the zone, the fire sword
            // and the warp decide the tip.
            p.EnteredTutorial = p.CompletedTutorial = new Profile.Progress(true);
            if (fireSword)
                p.FireSwordUnlocked = new Profile.Progress(true);
            p.UsedWarp = new Profile.Progress(usedWarp);
        });
        if (usedWarp)
            Services.ProfileManager.ActiveProfile.OpenChestInCurrentRoom();
        ProgressionTracker.ForceSetCurrentZone(zone);
        var tips = Services.WorldCamera.InfoScreen.TippsiesTips;
        // GetTip is private and is called by reflection with no arguments; if it is renamed,
        // GetMethod returns null and Invoke throws.
        var chosen = (string)typeof(TippsiesTips).GetMethod("GetTip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tips, null);
        Assert.Equal(tip, chosen);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void APaperPieceFromAChestPopsUpThenFliesToTheHealthPaper(bool back)
    {
        // Room 1,1 holds a chest with a paper piece; walking up and attacking opens it, and the
        // pop-up must show within 300 frames.
        PlayAt(1, 1, 4, 6);
        Hold("Vertical", 1f, 30);
        Press("Attack");
        var text = Services.WorldCamera.InfoScreen.transform.Find("Text");
        Assert.True(RunUntil(() => Shown(text), 300));
        Assert.Equal("Four paper pieces make a heart.", text.GetComponent<TextMesh>().text);
        Press("Pause");
        // While the pop-up is shown, Pause does not open the menu.
        Assert.False(Shown("PauseMenu/Start/Resume"));
        if (back)
            PressKey(KeyCode.Escape);
        else
            Press("Attack");
        Assert.False(Shown(text));
        // An attack after the back button closes nothing more, so the piece counts once.
        Press("Attack");
        // The piece must be counted within 300 frames and still be exactly 1 after 200 more, on
        // both the profile and the HUD.
        Assert.True(RunUntil(() => Services.ProfileManager.ActiveProfile.PaperPieces == 1, 300));
        Run(200);
        Assert.Equal(1, Services.ProfileManager.ActiveProfile.PaperPieces);
        Assert.Equal(1, Services.HUD.Paper);
    }

    /// <summary>The box a HUD sprite or icon covers in the HUD camera's view.</summary>
    static Rect Box(Bounds b) { return new Rect(b.min.x, b.min.y, b.size.x, b.size.y); }

    /// <summary>
    /// Strict comparisons: boxes whose edges touch, such as a.xMax 1 and b.xMin 1, do not count as
    /// apart.
    /// </summary>
    static bool Apart(Rect a, Rect b) { return a.xMax < b.xMin || b.xMax < a.xMin || a.yMax < b.yMin || b.yMax < a.yMin; }

    /// <summary>A point of the world camera's view, where the HUD camera sees it.</summary>
    static Vector2 OnHud(Vector3 world) { return Services.HUDCamera.camera.ViewportToWorldPoint(Services.WorldCamera.Camera.WorldToViewportPoint(world)); }

    [Fact]
    public void TheHealthPaperAndTheCoinCounterStandInTheViewClearOfTheIconsAndTheFlightsEndOnThem()
    {
        PlayAt(1, 1, 4, 6, p => p.PaperPieces = 11);
        // A 16:9 box of height 1 centred on the origin, spanning x from -8/9 to 8/9 and y from
        // -0.5 to 0.5.
        var view = new Rect(-8f / 9f, -0.5f, 16f / 9f, 1f);
        // Icons are measured by their collider bounds, the paper and counter by their renderers.
        var icons = new[] { "MapIcon", "TippsieIcon", "PauseIcon", "ToolButtons/Weapon", "ToolButtons/IceWand", "ToolButtons/TeleportWand", "ToolButtons/TeleportTarget" }.Select(i => Box(Hud(i).collider.bounds));
        Rect paper = Box(Hud("HealthPaper(Clone)").renderer.bounds), counter = Box(Hud("CoinPaper(Clone)").renderer.bounds);
        // The true argument includes inactive renderers, so hidden hearts and digits must fit too.
        foreach (var sprite in new[] { "HealthPaper(Clone)", "CoinPaper(Clone)" }.SelectMany(s => Hud(s).GetComponentsInChildren<Renderer>(true)).Select(r => r.bounds))
        {
            // Both corners inside means the whole box is inside the view.
            Assert.True(view.Contains(sprite.min) && view.Contains(sprite.max));
            Assert.All(icons, icon => Assert.True(Apart(Box(sprite), icon)));
        }
        Assert.True(Apart(paper, counter));
        // The point coins fly to, mapped from the world camera into the HUD camera, must land
        // inside the counter.
        Assert.True(counter.Contains(OnHud(Services.HUD.CoinPosition)));
        Hold("Vertical", 1f, 30);
        Press("Attack");
        // The last piece flies to the paper's farthest slot without the pop-up.
        Assert.True(RunUntil(() => Services.ProfileManager.ActiveProfile.PaperPieces == 12, 600));
        // The item's final position, mapped into the HUD view, must land inside the health paper.
        Assert.True(paper.Contains(OnHud(Services.WorldCamera.InfoScreen.transform.Find("Item").position)));
    }
}
