/*
 * Drives Itan's shop through the running game loop. Each test saves slot 1 with the game's own
 * save code, starts it from the title menu and walks into the shop. It then steps frames with
 * scripted input and checks the shop's state, the room reached, the coins, the profile flags and
 * what the file holds afterwards. EnterShop must come first, because Select and Buy need the
 * player in control inside the shop.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;
using static WorldTests;

/// <summary>
/// Itan's shop, the ending and saving around them, played from the title menu on the shipped world:
/// the shop's door is in room MAINPATH 3-2.
/// </summary>
public class ShopTests : IDisposable
{
    /// <summary>
    /// Each test gets its own instance, which boots the host and gives it a fresh temporary save
    /// folder; Dispose destroys the scene objects and deletes that folder.
    /// </summary>
    readonly WorldTests world = new WorldTests();

    public void Dispose()
    {
        world.Dispose();
    }

    static ItansShoppe Shop { get { return (ItansShoppe)Services.World.ItansShoppe; } }

    static ProfileManager Manager { get { return GameObject.Find("Profile Manager").GetComponent<ProfileManager>(); } }

    /// <summary>Slot 1 as its file holds it now.</summary>
    static Profile LoadSlot()
    {
        var profile = new Profile(1, Manager.GlobalProfile);
        // The load is a coroutine, so stepping it to the end on a private manager reads the file
        // at once, without advancing any game frames.
        var id = new Coroutines.Manager("test").StartCoroutine(Manager.ProFileInterface.Load(profile));
        while (id.Step()) { }
        return profile;
    }

    /// <summary>Plays slot 1 from beside the shop door, walks in and sits through the shop's intro cutscene.</summary>
    static void EnterShop(int gold, Action<Profile> edit = null)
    {
        // Gold is set before the optional edit runs, so an edit could still change it.
        SaveSlot("MAINPATH", 0, 3, 2, new Point(15, 6), p => { p.Gold = gold; if (edit != null) edit(p); });
        Play();
        // WalkTo keeps the current height and stops early once a room transition starts.
        WalkTo(85f, Feet.y);
        Assert.True(RunUntil(() => Shop.IsInItan));
        Assert.True(RunUntil(() => GameObject.Find("Cutscene") != null));
        // Each of up to ten Attack presses, 40 frames apart, moves the cutscene on; the loop ends
        // as soon as the cutscene is gone.
        for (int i = 0; i < 10 && GameObject.Find("Cutscene") != null; i++)
        {
            Press("Attack");
            Run(40);
        }
        Assert.True(RunUntil(() => Shop.Ittle.PlayerControl));
    }

    /// <summary>Walks right in the shop until the item rises.</summary>
    static void Select(ItansShoppe.EItemSelected item)
    {
        // Capped at 600 frames, so an item that never rises fails the assert below instead of
        // hanging the test.
        for (int i = 0; i < 600 && Shop.SelectedItem != item; i++)
        {
            EngineHook.SetAxis("Horizontal", 1f);
            EngineHook.Step();
        }
        EngineHook.SetAxis("Horizontal", 0f);
        Assert.Equal(item, Shop.SelectedItem);
    }

    /// <summary>Attack asks Itan for the item; after his answer, Attack accepts.</summary>
    static void Buy()
    {
        Press("Attack");
        Assert.True(Shop.IsDecidingToBuy);
        // The 150 frames give Itan's answer time to show before the second press accepts.
        Run(150);
        Press("Attack");
    }

    [Fact]
    public void BuyingAToolPaysItsPriceAndTheFlyCutsceneLandsInItsTemple()
    {
        EnterShop(500);
        Select(ItansShoppe.EItemSelected.Ice);
        Buy();
        Assert.True(RunUntil(() => Shop.FlyCutscene.Done, 1200));
        Assert.True(RunUntil(() => !Shop.IsInItan && !Services.World.TransitionActive));

        Assert.Equal("ICE0 0-0", RoomName);
        // The 500 starting coins minus the 400-coin price leave 100; the next test shows that 399
        // is not enough.
        Assert.Equal(100, Services.Player.Coins);
        Assert.True(Services.ProfileManager.ActiveProfile.IceWandBought.Value);
        Assert.True(Services.Player.enabled);
    }

    [Fact]
    public void AToolNeedsItsPriceInCoins()
    {
        EnterShop(399);
        var outside = Feet;
        Select(ItansShoppe.EItemSelected.Ice);
        // Picking an item leaves the player's feet where they were.
        Assert.Equal(outside, Feet);
        Press("Attack");
        Assert.False(Shop.IsDecidingToBuy);

        Services.Player.Coins = 400;
        // After the refused press, 300 frames pass with enough coins before Attack is tried again.
        Run(300);
        Press("Attack");
        Assert.True(Shop.IsDecidingToBuy);
    }

    [Fact]
    public void OnTouchATapOnIttleAsksAndTheAcceptButtonBuys()
    {
        // The next test's WorldTests constructor sets Windows again, so this platform change does
        // not carry over.
        Platform.Current = Platform.Platforms.Android;
        Manager.GlobalProfile.HasSetTouchMode = true;
        EnterShop(500);
        Select(ItansShoppe.EItemSelected.Ice);
        Tap(Shop.Camera.WorldToScreenPoint(Shop.Ittle.transform.position));
        Assert.True(Shop.IsDecidingToBuy);
        Run(150);
        Tap(Shop.Camera.WorldToScreenPoint(GameObject.Find("AcceptRoot").transform.position));
        Assert.True(RunUntil(() => Shop.DidBuy));
    }

    static void Tap(Vector3 screen)
    {
        // A tap is one frame pressed and one frame released at the same screen point.
        EngineHook.SetMouse(screen, true);
        EngineHook.Step();
        EngineHook.SetMouse(screen, false);
        EngineHook.Step();
    }

    [Fact]
    public void WalkingOffTheShopsRightEdgeLeavesByTheDoorOfRoom4_2()
    {
        EnterShop(0);
        Hold("Horizontal", 1f, 200);
        Assert.True(RunUntil(() => !Shop.IsInItan && !Services.World.TransitionActive));

        Assert.Equal("MAINPATH0 4-2", RoomName);
        Assert.InRange(Feet.x, 86f, 87f);
    }

    [Fact]
    public void TheRaftCompletesTheGameSavesInTheShopAndLoadsTheOutro()
    {
        // The edit puts these four progress flags in the save before the raft is bought.
        EnterShop(0, p =>
        {
            p.IceWandBought = new Profile.Progress(true);
            p.IceWandUnlocked = new Profile.Progress(true);
            p.FireSwordUnlocked = new Profile.Progress(true);
            p.GotArtifact = new Profile.Progress(true);
        });
        Select(ItansShoppe.EItemSelected.Raft);
        Buy();
        Assert.True(RunUntil(() => Application.loadedLevelName == "Outro01"));

        var global = Manager.GlobalProfile;
        Assert.Contains(Achivement.Elementary, global.Achivements);
        Assert.Contains(Achivement.JustDewIt, global.Achivements);
        Assert.True(global.FastestFireIce > 0);
        var saved = LoadSlot().CurrentRoom;
        Assert.Equal("ITAN", saved.ZoneID);
        // An ITAN save keeps its entry side in RoomX, and the theory below maps -1 to room 3-2 and
        // 1 to room 4-2.
        Assert.Equal(-1, saved.RoomX);
    }

    [Theory]
    [InlineData(-1, "MAINPATH0 3-2")]
    [InlineData(1, "MAINPATH0 4-2")]
    public void AShopSaveContinuesBesideTheShopDoorItWasEnteredBy(int roomX, string room)
    {
        SaveSlot("ITAN", 0, roomX, 0, Point.Zero);
        Play();

        Assert.Equal(room, RoomName);
        // The player stands free: he walks away from where he was put.
        var at = Feet;
        Hold("Horizontal", -1f, 20);
        Assert.True(Feet.x < at.x - 0.5f);
    }

    [Fact]
    public void QuittingSavesOutsideTheShopButNotInside()
    {
        EnterShop(0);
        // Quitting while inside the shop leaves VisitedItan unset in the file.
        EngineHook.Quit();
        Assert.False(LoadSlot().VisitedItan.Value);

        Hold("Horizontal", -1f, 200);
        Assert.True(RunUntil(() => !Shop.IsInItan && !Services.World.TransitionActive));
        Run(30);
        float seconds = LoadSlot().SecondsPlayed;
        Run(120);
        // This quit happens outside the shop, so it saves, and the played time read back has grown
        // past the earlier reading.
        EngineHook.Quit();
        Assert.True(LoadSlot().SecondsPlayed > seconds + 1f);
    }
}
