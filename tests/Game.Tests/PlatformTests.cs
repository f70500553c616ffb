/*
 * Boots the game as a chosen platform and checks sign-in, leaderboards and achievements on each
 * platform's service, touch controls given as mouse presses, the debug log, and some debug and
 * layout helpers. xUnit makes a new instance for each test, so the constructor and Dispose run
 * around every test. The constructor resets the engine hook, points persistent data at a fresh
 * temporary folder, collects logged text into a list, and clears two static fields of the sign-in
 * class by reflection. Dispose tears the scene down and restores the shared statics. Boot sets the
 * platform before the host starts, so it must come before anything that reads platform-dependent
 * objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using Steamworks;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;
using static WorldTests;

/// <summary>
/// The platforms' own code on the services' stand-ins, touch given as mouse input, the debug log and
/// the debug tools, each started as the host starts the platform's build.
/// </summary>
public class PlatformTests : IDisposable
{
    /// <summary>
    /// Unique for each test instance, so the saves and logs of one test land apart from another's;
    /// Dispose deletes it.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "platformtests-" + Guid.NewGuid());
    /// <summary>
    /// Every text passed to the engine's log event during the test, filled by Logged; the
    /// log-mailing test searches it.
    /// </summary>
    readonly List<string> log = new List<string>();

    public PlatformTests()
    {
        // The data path and the log subscription are set after Reset, which Dispose also calls to
        // clear the engine's state.
        EngineHook.Reset();
        EngineHook.PersistentDataPath = folder;
        EngineHook.Logged += Logged;
        // The sign-in service and its preferences are made once per run of the program.
        typeof(PlatformSignIn).GetField("signerInner", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Both fields are static, so without nulling them a service or preferences built by an
        // earlier test would carry into this one.
        typeof(PlatformSignIn).GetField("prefsData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Only the text is kept; the log type is dropped.
    /// </summary>
    void Logged(string text, LogType type) { log.Add(text); }

    public void Dispose()
    {
        // Unsubscribed first, so nothing logged during teardown is added to this instance's list.
        EngineHook.Logged -= Logged;
        // The log file is closed before the folder that holds it is deleted below.
        LogHandler.CloseLog();
        // Destroys every root object left in the scene except the one named UpdateManager, which
        // is kept; children go with their roots.
        foreach (GameObject root in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null && g.name != "UpdateManager"))
            UnityEngine.Object.DestroyImmediate(root);
        Run(20);
        EngineHook.Reset();
        // Puts the pauser back to the game, as several tests end with the pause menu showing.
        Pauser.Game();
        // Boot changes the static Platform.Current, so Windows is set back here for whichever test
        // runs next.
        Platform.Current = Platform.Platforms.Windows;
        // Deleting recursively removes saves and logs together.
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    /// <summary>
    /// Platform.Current is set before Host.Boot so the start-up sees the right platform; first is
    /// the scene the host begins with, and Intro05 is where the title menu appears, as the iOS test
    /// checks.
    /// </summary>
    static void Boot(Platform.Platforms platform, string first = "Intro05")
    {
        Platform.Current = platform;
        Host.Boot(first);
    }

    /// <summary>A tap (or a hold) at a screen point, as the host gives touch.</summary>
    static void Touch(float x, float y, int frames = 1)
    {
        // True holds the button down at the point; the z of zero plays no part in a screen
        // position.
        EngineHook.SetMouse(new Vector3(x, y, 0f), true);
        Run(frames);
        EngineHook.SetMouse(new Vector3(x, y, 0f), false);
        // Two frames after release let the game react to the lifted touch before the caller checks
        // the result.
        Run(2);
    }

    /// <summary>A new game in slot 1 on a touch platform, with the controls already chosen.</summary>
    static Player PlayTouch(GlobalProfile.TouchMode mode, Action<Profile> edit = null)
    {
        // Android stands for the touch platforms here.
        Boot(Platform.Platforms.Android);
        // Setting both the mode and HasSetTouchMode skips the control choice screen that a new
        // touch game would otherwise show.
        Global.TouchControlMode = mode;
        Global.HasSetTouchMode = true;
        // Saves MAINPATH floor 0, room 0,0, with the player at tile 4,6; edit may change the
        // profile before it is written.
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6), edit);
        return Play();
    }

    // HUD icons and pause items in the HUD camera's 1280x720 pixels (see the prefab's positions).
    const float PauseIconX = 1216, PauseIconY = 662, DPadRightX = 244, DPadY = 144, PauseOptionsY = 198, TouchMoveY = 90;

    [Fact]
    public void TheIOSBuildSignsInToGameCenterThenOpensTheTitleMenu()
    {
        // Starts from the IOSStartup scene; two frames are enough for it to sign in to Game Center
        // and move on to Intro05 with the main menu.
        Boot(Platform.Platforms.IOS, "IOSStartup");
        Run(2);
        Assert.True(GameCenterLoggerInner.IsSignedIn);
        Assert.Equal("Intro05", Application.loadedLevelName);
        Assert.NotNull(GameObject.Find("Main Menu"));
    }

    [Fact]
    public void TheGdcDemoGoesStraightIntoTheWorld()
    {
        // The GDC scene leads straight to a player in the world, and the main menu is never shown.
        Boot(Platform.Platforms.Windows, "GDC");
        Assert.True(RunUntil(() => Services.Player != null));
        Assert.Null(GameObject.Find("Main Menu"));
    }

    [Fact]
    public void SigningInToGooglePlayFromTheMenuUploadsTheTimesAndSigningOutEndsAutoLogin()
    {
        Boot(Platform.Platforms.Android);
        // Thirty frames let the title menu come up before its commands run.
        Run(30);
        // The time is uploaded in thousandths of a second: 83.25 × 1000 = 83250, the score the
        // all-items leaderboard must hold.
        Global.FastestAllItems = 83.25f;
        MainMenuController.RunCommand("login", null);
        Assert.True(AndroidGPGPluginGet.IsSignedIn);
        // Signing in turns AutoLogin on; the logout below turns it off again.
        Assert.True(PlatformSignIn.AutoLogin);
        Assert.Contains(new KeyValuePair<string, long>("LEADERBOARD_ID_ALL_ITEMS", 83250), NerdGPG.Scores);
        MainMenuController.RunCommand("logout", null);
        Assert.False(AndroidGPGPluginGet.IsSignedIn);
        Assert.False(PlatformSignIn.AutoLogin);
    }

    [Fact]
    public void WithoutASignInServiceSigningInFailsAtOnce()
    {
        // Steam is booted as a platform without a sign-in service, so SignIn must call back with
        // false before returning.
        Boot(Platform.Platforms.Steam);
        // Left null unless the callback runs; Assert.False fails on null, so a callback deferred
        // past SignIn's return fails here.
        bool? result = null;
        PlatformSignIn.SignIn(done => result = done);
        Assert.False(result);
        Assert.False(PlatformSignIn.IsSignedIn);
    }

    /// <summary>
    /// Each row gives the profile backend and the achievement reporter expected on one platform;
    /// Android, iOS and Ouya keep the Windows backend but each reports through its own type.
    /// </summary>
    [Theory]
    [InlineData(Platform.Platforms.Windows, "WindowsProFileInterface", "WindowsGotAchivement")]
    [InlineData(Platform.Platforms.Steam, "SteamProFileInterface", "SteamGotAchivement")]
    [InlineData(Platform.Platforms.Android, "WindowsProFileInterface", "AndroidGotAchivement")]
    [InlineData(Platform.Platforms.IOS, "WindowsProFileInterface", "IOSGotAchivement")]
    [InlineData(Platform.Platforms.Ouya, "WindowsProFileInterface", "NoOneGotAchivement")]
    public void EachPlatformSavesAndReportsAchievementsThroughItsOwnService(Platform.Platforms platform, string backend, string reporter)
    {
        Boot(platform);
        var manager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
        // Compared by type name, so renaming either class changes the expected strings above.
        Assert.Equal(backend, manager.ProFileInterface.GetType().Name);
        Assert.Equal(reporter, manager.GlobalProfile.AchivementInterface.GetType().Name);
    }

    [Fact]
    public void AnAchievementUnlockedOnAndroidReachesGooglePlayOnceSignedIn()
    {
        Boot(Platform.Platforms.Android);
        // Signed in first so the unlock has a Google Play session to reach.
        MainMenuController.RunCommand("login", null);
        Global.UnlockAchivement(Achivement.ToolAssisted);
        Assert.Contains("GPG_ACHIEVEMENT_ID_06", NerdGPG.UnlockedAchievements);
        MainMenuController.RunCommand("logout", null);
    }

    [Fact]
    public void OnIOSAchievementsAndBestTimesGoToGameCenter()
    {
        Boot(Platform.Platforms.IOS);
        // Game Center takes achievement progress in percent, so an unlock appears as 100.0.
        Global.UnlockAchivement(Achivement.JustDewIt);
        Global.FastestFireIce = 83.25f;
        // On iOS this call, named for Steam, is the one that sends the times, and they land in
        // Local.Scores.
        SteamLeaderboards.UploadLeaderboardTimes();
        Assert.Equal(100.0, Local.Achievements["JustDewIt"]);
        // Here the time goes in hundredths: 83.25 × 100 = 8325, unlike the thousandths sent to
        // Google Play.
        Assert.Contains(new KeyValuePair<string, long>("FireIce", 8325), Local.Scores);
    }

    [Fact]
    public void TheOuyaDemoOpensWithCutscene29TheMenuKeyPausesAndNothingIsSaved()
    {
        Boot(Platform.Platforms.Ouya);
        Run(30);
        // Two MenuAccept presses, thirty frames apart, go from the title menu into a new game,
        // which on this demo opens in the Cut29 scene.
        Press("MenuAccept");
        Run(30);
        Press("MenuAccept");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Cut29"));
        // Attack is pressed up to twenty times, thirty frames apart, until the cutscene hands
        // input to the game layer.
        for (int i = 0; i < 20 && Input.Manager.CurrentLayer != Input.Layer.Game; i++) { Press("Attack"); Run(30); }
        Assert.NotNull(GameObject.Find("Services/HUD/Map/InstructionsOuya"));
        Assert.Null(GameObject.Find("Services/HUD/Map/InstructionsKeyboard"));
        // The HUD renders 576 pixels high on this platform.
        Assert.Equal(576, Services.HUDCamera.RenderTexture.height);
        // The Menu key, held for one frame, opens the pause menu.
        EngineHook.SetKey(KeyCode.Menu, true);
        Run(1);
        EngineHook.SetKey(KeyCode.Menu, false);
        Assert.True(PauseMenuController.IsShowing);
        // After quitting, no slot 1 save may exist under the data folder.
        EngineHook.Quit();
        Assert.False(File.Exists(Path.Combine(folder, "IttleDew", "slot1.ittlesave")));
    }

    [Fact]
    public void PlayStationRoomsGoWithoutTheHaze()
    {
        Boot(Platform.Platforms.PS3);
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        Play();
        // FxMesh1-1 is the haze object the PS3 build leaves out of the room.
        Assert.Null(GameObject.Find("FxMesh1-1"));
    }

    [Fact]
    public void SteamStoresTheStatsAfterEverySave()
    {
        Boot(Platform.Platforms.Steam);
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        Play();
        Global.JennysKilled = 3;
        // Read just before the save, so the check below counts exactly one more store.
        int stored = SteamUserStats.StoreCount;
        Services.ProfileManager.SaveActive(true);
        Assert.Equal(stored + 1, SteamUserStats.StoreCount);
        Assert.Equal(3, SteamUserStats.Stats["JennysKilled"]);
    }

    [Fact]
    public void ANewTouchGameAsksForTheControlsAndTheDPadChoiceShowsTheDPad()
    {
        Boot(Platform.Platforms.Android);
        Run(30);
        Press("MenuAccept");
        Run(30);
        Press("MenuAccept");
        Assert.True(RunUntil(() => GameObject.Find("ControllerSelectScreen(Clone)") != null));
        // While the control choice screen is up, input goes to the pause layer.
        Assert.Equal(Input.Layer.Pause, Input.Manager.CurrentLayer);
        // A tap right of centre on the 1280x720 screen, where the choice that sets TouchIcons
        // lies.
        Touch(856, 360);
        Assert.True(RunUntil(() => GameObject.Find("ControllerSelectScreen(Clone)") == null, 60));
        Assert.Equal(GlobalProfile.TouchMode.TouchIcons, Global.TouchControlMode);
        Assert.True(Global.HasSetTouchMode);
    }

    [Fact]
    public void TitleMenuTapsOpenALayerAndSetAVolumeByWhereTheyLand()
    {
        Boot(Platform.Platforms.Android);
        Run(30);
        // The first tap opens a menu layer; the second, at 800,504, lands on a volume bar and sets
        // sound to 0.9, checked to three decimals.
        Touch(640, 446);
        Run(30);
        Touch(800, 504);
        Assert.Equal(0.9f, AudioManager.SoundMultiplier, 3);
    }

    [Fact]
    public void TheDPadWalksAndThePauseIconOpensThePauseMenu()
    {
        PlayTouch(GlobalProfile.TouchMode.TouchIcons);
        float x = Feet.x;
        // Held thirty frames on the pad's right arm, which must move the feet more than one unit
        // right.
        Touch(DPadRightX, DPadY, 30);
        Assert.True(Feet.x > x + 1f);
        Touch(PauseIconX, PauseIconY);
        Assert.True(PauseMenuController.IsShowing);
    }

    [Fact]
    public void AtEveryDPadSizeThePadStaysOnTheScreenAndEachArmWalksItsWay()
    {
        PlayTouch(GlobalProfile.TouchMode.TouchIcons);
        // The pad's collider bounds give its area on the HUD.
        var pad = GameObject.Find("Services/HUD/MoveCross").collider;
        var hud = Services.HUDCamera.camera;
        // Eleven sizes, 0.0 to 1.0 in steps of 0.1; a frame after each lets the HUD apply the
        // scale before the corners are measured.
        for (int size = 0; size <= 10; size++)
        {
            Global.DPadScale = size / 10f;
            Run(1);
            Vector3 min = hud.WorldToScreenPoint(pad.bounds.min), max = hud.WorldToScreenPoint(pad.bounds.max);
            // Both corners of the bounds, turned into HUD pixels, must lie inside 1280x720.
            Assert.True(min.x >= 0f && min.y >= 0f && max.x <= 1280f && max.y <= 720f);
        }
        // The feet's y grows downward, the screen's upward.
        foreach (var arm in new[] { -Vector2.right, Vector2.right, Vector2.up, -Vector2.up })
        {
            Vector2 feet = Feet;
            // Touches 40% of the pad's width out from its centre along the arm; with a pad 2 units
            // wide that is 0.8 units from the centre.
            Vector3 at = hud.WorldToScreenPoint(pad.bounds.center + (Vector3)arm * pad.bounds.size.x * 0.4f);
            Touch(at.x, at.y, 20);
            // For the up arm (0,1) the expected way is (0,-1), so the feet's y must drop by more
            // than 0.5.
            Assert.True(Vector2.Dot(Feet - feet, new Vector2(arm.x, -arm.y)) > 0.5f);
        }
    }

    [Fact]
    public void TouchMovementInThePauseOptionsSwitchesFromTheDPadToTouchScreenMoves()
    {
        PlayTouch(GlobalProfile.TouchMode.TouchIcons);
        // Pause icon, then the options item, then the touch movement item, each a single tap.
        Touch(PauseIconX, PauseIconY);
        Touch(640, PauseOptionsY);
        Touch(640, TouchMoveY);
        Assert.Equal(GlobalProfile.TouchMode.TouchScreen, Global.TouchControlMode);
        // Switching modes removes the D-pad from the HUD.
        Assert.Null(GameObject.Find("Services/HUD/MoveCross"));
    }

    [Fact]
    public void TouchScreenMovesWalkTowardAHeldTouchASwipeAttacksATapFarAwayShootsAPortalAndATapOnThePlayerPlacesTheBlock()
    {
        // The portal wand is unlocked in the profile so a far tap can shoot a portal.
        PlayTouch(GlobalProfile.TouchMode.TouchScreen, p => p.PortalWandUnlocked = new Profile.Progress(true));
        var camera = Services.PlayerCamera.camera;
        // Four units right of the feet, with y negated because the feet's y grows downward while
        // the world's grows upward.
        Vector3 right = camera.WorldToScreenPoint(new Vector3(Feet.x + 4f, -Feet.y, 0f));
        float x = Feet.x;
        Touch(right.x, right.y, 40);
        Assert.True(Feet.x > x + 1f);
        // A quick straight swipe, over two frames, swings the stick.
        Vector3 swipe = camera.WorldToScreenPoint(new Vector3(Feet.x - 3f, -Feet.y + 2f, 0f));
        // Three frames held down, moving 150 pixels each frame for 300 in all; the touch is lifted
        // only after the swing is seen.
        for (int i = 0; i < 3; i++) { EngineHook.SetMouse(swipe + new Vector3(150f * i, 0f, 0f), true); Run(1); }
        Assert.True(RunUntil(() => Services.Player.CurrentWeapon.InUse, 5));
        EngineHook.SetMouse(swipe, false);
        // Thirty frames let the swing end before the next tap.
        Run(30);
        // Five units left on the same row, far enough from the player for a tap to count as a
        // shot.
        Vector3 far = camera.WorldToScreenPoint(new Vector3(Feet.x - 5f, -Feet.y, 0f));
        Touch(far.x, far.y);
        Assert.True(RunUntil(() => GameObject.Find("TeleportBullet(Clone)") != null, 30));
        Run(60);
        // A tap on the player's own feet places the portal block.
        Vector3 self = camera.WorldToScreenPoint(Services.Player.transform.position + new Vector3(0.5f, -0.5f, 0f));
        Touch(self.x, self.y);
        Assert.True(RunUntil(() => Services.Player.TeleportTarget.InUse, 5));
    }

    [Fact]
    public void AToolHintShowsInDPadModeAndATapClosesIt()
    {
        PlayTouch(GlobalProfile.TouchMode.TouchIcons);
        // Asked for directly, so the hint for the ice wand shows at once.
        Services.HUD.MaybeShowToolHint(ETool.IceWand);
        Run(2);
        Assert.NotNull(GameObject.Find("Services/HUD/ControlInfoHint(Clone)/IceWand"));
        // A tap at the screen's centre; the hint may take up to 120 frames to go.
        Touch(640, 360);
        Assert.True(RunUntil(() => GameObject.Find("Services/HUD/ControlInfoHint(Clone)/IceWand") == null, 120));
    }

    [Fact]
    public void WithDebugOnTheTitleMenuWritesTheLogFile()
    {
        Boot(Platform.Platforms.Windows);
        // Debug is turned on and saved to the global profile, then the engine is reset and the
        // game booted again so the second boot reads the saved setting.
        Global.EnableDebug = true;
        GameObject.Find("Profile Manager").GetComponent<ProfileManager>().SaveGlobal();
        EngineHook.Reset();
        Boot(Platform.Platforms.Windows);
        Run(2);
        Debug.Log("a line for the log");
        // Closed before reading, so everything written is in the file.
        LogHandler.CloseLog();
        string text = File.ReadAllText(Path.Combine(folder, "logs", "mainlog.txt"));
        // The file starts with its header, holds the version text, and prefixes each Debug.Log
        // line with "[Log]: ".
        Assert.StartsWith("ITTLE DEW DEBUG LOG", text);
        Assert.Contains("1.0 (r1 local build)", text);
        Assert.Contains("[Log]: a line for the log", text);
    }

    [Fact]
    public void MailingTheLogReportsWhyItFailed()
    {
        // With no log enabled, sending only reports that there is no logger; the request goes to
        // port 1 on the local machine.
        LogHandler.SendCurrentLog("http://127.0.0.1:1/debugmail.php");
        Assert.Contains("Log cannot be sent: No logger instance.", log);
        // Once a log is enabled, the same send gets as far as the request and reports its error.
        LogHandler.EnableLog(Path.Combine(folder, "logs", "mainlog.txt"), null);
        LogHandler.SendCurrentLog("http://127.0.0.1:1/debugmail.php");
        Assert.Contains(log, line => line.StartsWith("Error sending log: "));
    }

    [Fact]
    public void F5SetsTheFrameRateTo30()
    {
        Boot(Platform.Platforms.Windows);
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        Play();
        // F5 held for one frame.
        EngineHook.SetKey(KeyCode.F5, true);
        Run(1);
        EngineHook.SetKey(KeyCode.F5, false);
        Assert.Equal(30, Application.targetFrameRate);
    }

    [Fact]
    public void TheTextTesterTickSwitchesTheLanguage()
    {
        Boot(Platform.Platforms.Windows);
        var loader = (TextLoader)Resources.Load("Texts/TextLoader");
        var tester = new GameObject("Tester").AddComponent<TextTester>();
        // The tester's private fields are set by reflection: the loader, the language to switch
        // to, and the tick that asks for the switch.
        typeof(TextTester).GetField("_textLoader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tester, loader);
        typeof(TextTester).GetField("_newLang", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tester, "de");
        typeof(TextTester).GetField("_updateLang", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tester, true);
        // One frame lets the tester see the tick and switch the loader to German.
        Run(1);
        Assert.Equal("de", loader.CurrentLanguage);
    }

    [Fact]
    public void TheLayoutHelpersAnchorToTheScreenAndKeepTheAuthoredAspect()
    {
        // The screen is 4:3 while the scaler is told its content is 16:9.
        EngineHook.SetScreen(1024, 768);
        var cam = new GameObject("Cam").AddComponent<Camera>();
        cam.gameObject.AddComponent<InfoCam>();
        var scaler = cam.gameObject.AddComponent<CameraScaler>();
        typeof(CameraScaler).GetField("_originalAspect", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scaler, new Vector2(16f, 9f));
        var anchor = new GameObject("Anchored").AddComponent<GuiAnchor>();
        typeof(GuiAnchor).GetField("_anchor", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(anchor, GuiAnchor.Anchor.Right);
        typeof(GuiAnchor).GetField("_cam", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(anchor, cam);
        // One frame lets the scaler and the anchor lay themselves out before the corner is read.
        Run(1);
        // World x of the viewport's bottom-right corner on the 1024x768 screen.
        float corner = cam.ViewportToWorldPoint(new Vector3(1f, 0f, 0f)).x;
        EngineHook.SetScreen(1280, 720);
        Assert.Equal(3.75f, cam.orthographicSize);
        // 16:9 content on a 4:3 screen keeps three quarters of the height.
        Assert.Equal(0.75f, cam.rect.height, 3);
        // The Right anchor puts the object at that corner's x.
        Assert.Equal(corner, anchor.transform.position.x, 3);
    }
}
