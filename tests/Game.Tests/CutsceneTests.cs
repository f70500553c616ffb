/*
 * Plays cutscenes on the shipped world through the shared WorldTests harness. It checks how they
 * show and step on with Attack, how they hold the room's enemies and a boss's minions, and how
 * they set or read the save's watched flags. Each test saves slot 1 in a room, starts play, then
 * drives frames and button presses. Cutscene finds the showing cutscene by its object name, and
 * SitThrough presses Attack until that object is gone. A harness instance is made for each test
 * and disposed after it.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;
using static WorldTests;

/// <summary>Cutscenes, their trigger objects and cards from chests, played on the shipped world.</summary>
public class CutsceneTests : IDisposable
{
    readonly WorldTests world = new WorldTests();

    public void Dispose()
    {
        world.Dispose();
    }

    static Profile Profile { get { return Services.ProfileManager.ActiveProfile; } }

    static GameObject Cutscene { get { return GameObject.Find("Cutscene"); } }

    static string CutsceneText { get { return Cutscene.transform.FindChild("Text").GetComponent<TextMesh>().text; } }

    /// <summary>
    /// Up to ten presses, each followed by 40 frames; a cutscene that is still showing after that
    /// fails the final assert.
    /// </summary>
    static void SitThrough()
    {
        for (int i = 0; i < 10 && Cutscene != null; i++)
        {
            Press("Attack");
            Run(40);
        }
        Assert.Null(Cutscene);
    }

    [Fact]
    public void ACutsceneStepsOnWithAttackAndIsWatchedOncePerSave()
    {
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        Play();
        Services.CutsceneManager.Trigger(16);
        Assert.True(RunUntil(() => Cutscene != null && CutsceneText == "The world is this way!"));
        Run(10);
        Press("Attack");
        Assert.True(RunUntil(() => CutsceneText == "Let us go."));
        SitThrough();
        // The flag is read at 15 for cutscene 16: here the profile's watched flags sit one below
        // the number passed to Trigger, as the loop over all cutscenes also assumes.
        Assert.True(Profile.IsCutsceneWatched(15));
        Assert.True(RunUntil(() => !Services.Player.IgnoreMoveInput));

        // Triggered again, it shows nothing within 120 frames, because its flag is now set.
        Services.CutsceneManager.Trigger(16);
        Run(120);
        Assert.Null(Cutscene);
    }

    [Fact]
    public void WhileAnEnemysCutsceneShowsTheRoomsEnemiesHoldAndNoOtherStarts()
    {
        // CAVE room 1-0 from its west door: the Flop Flop, the ghost and the Titan each call their own cutscene when near.
        SaveSlot("CAVE", 0, 1, 0, new Point(1, 6), p => { for (int i = 1; i < 40; i++) p.SetCutsceneWatched(i, i != 8 && i != 13 && i != 32); });
        // Of flags 1 to 39 the save leaves only 8, 13 and 32 unwatched.
        SelectFirstSlot();
        Assert.True(RunUntil(() => Cutscene != null, 900));
        var enemies = ((Room)Services.World.ActiveRoom).Enemies;
        // Positions are compared as text, and Vector3's ToString keeps one decimal, so a drift
        // under 0.05 on an axis goes unseen.
        Func<string> positions = () => string.Join(" ", enemies.Select(e => e.transform.position));
        string held = positions();
        for (int i = 0; i < 10; i++)
        {
            Run(30);
            Assert.Equal(held, positions());
            // Exactly one object named Cutscene exists at each check, so no second enemy's
            // cutscene has started beside the first.
            Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>(), g => g.name == "Cutscene");
        }
        SitThrough();
        // Once the dialogue is closed the enemies move again.
        Assert.True(RunUntil(() => positions() != held, 300));
    }

    [Fact]
    public void TheMinionsABossDropsHoldAsTheRoomsEnemiesDo()
    {
        // The Ruby leaps at the blast of its bomb, lit with the fire sword, and drops its wave.
        var bomb = BossTests.RubysFirstBomb(out _);
        var center = bomb.GetComponentInChildren<Core.Collision.RectCollider>().Center;
        Services.Player.Character.SetFeetPosition(new Vector2(center.x - 1.2f, center.y + 0.4f));
        // Facing right for one frame aims the Attack at the bomb, which lights it.
        Hold("Horizontal", 1f, 1);
        Press("Attack");
        Assert.True(RunUntil(() => bomb.IsLit, 10));
        Services.Player.Character.SetFeetPosition(new Vector2(20.5f, 18.5f));
        Enemy[] minions = null;
        Assert.True(RunUntil(() => (minions = All<Enemy>().Where(e => e.SpawnedByBoss && e.IsAlive).ToArray()).Length == 3, 900));
        Run(150);
        // Cutscene 16 is started while the three minions are alive, so that the hold is checked on
        // them.
        Services.CutsceneManager.Trigger(16);
        Assert.True(RunUntil(() => Cutscene != null, 120));
        Func<string> positions = () => string.Join(" ", minions.Select(e => e.transform.position));
        string held = positions();
        Run(300);
        Assert.Equal(held, positions());
    }

    [Fact]
    public void EveryCutsceneItsCallersStartLoadsItsScene()
    {
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        Play();
        // Every Item1 here must be an int, since the array takes one element type; the named
        // entries are therefore int constants, and the string picks a variant of the same
        // cutscene.
        var cuts = new[] {
            Tuple.Create(1, "a"), Tuple.Create(1, "b"), Tuple.Create(29, ""), Tuple.Create(8, ""), Tuple.Create(9, ""),
            Tuple.Create(10, ""), Tuple.Create(World.Rooms.Cutscene.JennyRichClose, ""), Tuple.Create(World.Rooms.Cutscene.JennyRichMed, ""),
            Tuple.Create(CutsceneType.MoneyBag, ""), Tuple.Create(CutsceneManager.ECutscene.TITAN_FLYING, ""), Tuple.Create(16, ""),
            Tuple.Create(17, ""), Tuple.Create(NonPersistentSaveID.IceBossHasSpawned, ""), Tuple.Create(ExitTrigger.Type.BOSS, ""),
            Tuple.Create(20, ""), Tuple.Create(21, "a"), Tuple.Create(21, "b"), Tuple.Create(21, "c"), Tuple.Create(22, "a"),
            Tuple.Create(22, "b"), Tuple.Create(22, "c"), Tuple.Create(23, "a"), Tuple.Create(23, "b"), Tuple.Create(23, "c"),
            Tuple.Create(24, ""), Tuple.Create(25, ""), Tuple.Create(26, ""), Tuple.Create(30, ""), Tuple.Create(33, ""), Tuple.Create(34, "") };
        foreach (var cut in cuts)
        {
            // The flag is cleared before each trigger, because a watched cutscene does not show
            // again; the variants a, b and c of cutscene 21 share flag 20, which the earlier
            // variant has just set.
            Profile.SetCutsceneWatched(cut.Item1 - 1, false);
            Services.CutsceneManager.Trigger(cut.Item1, null, cut.Item2);
            // The failure message joins number and variant, such as Cut21a, to name the entry that
            // failed.
            Assert.True(RunUntil(() => Cutscene != null), "Cut" + cut.Item1 + cut.Item2);
            SitThrough();
            // Control must come back to the player before the next cutscene is triggered.
            Assert.True(RunUntil(() => !Services.Player.IgnoreMoveInput));
        }
    }

    [Fact]
    public void TheFoundToolsTriggerPlaysItsCutsceneAndGivesTheLostToolBack()
    {
        // The ice wand is saved as unlocked but lost, which is the state the trigger restores.
        SaveSlot("MAINPATH", 0, 4, 2, new Point(1, 6), p =>
        {
            p.IceWandUnlocked = new Profile.Progress(true);
            p.LostIceWand = true;
        });
        Play();
        WalkTo(93.5f, Feet.y);
        Assert.True(RunUntil(() => Cutscene != null));

        // By the time the cutscene shows, the trigger has already cleared LostIceWand and set flag
        // 21.
        Assert.False(Profile.LostIceWand);
        Assert.True(Profile.IsCutsceneWatched(21));
        SitThrough();
    }

    [Fact]
    public void ACardChestGivesItsCardWithTheCardScreenAndCutscene()
    {
        SaveSlot("MAINPATH", 0, 3, 2, new Point(15, 6));
        Play();
        // Holding left for ten frames turns the player to the chest, and Attack then opens it.
        Hold("Horizontal", -1f, 10);
        Press("Attack");
        Assert.True(RunUntil(() => Profile.OwnedCards.Contains(0)));

        Assert.True(RunUntil(() => Cutscene != null));
        Assert.True(Profile.IsCutsceneWatched(24));
        // The card screen is a child of the world camera, not of the cutscene.
        var number = Services.WorldCamera.transform.FindChild("InfoScreen/CardInfoScreen/Num").GetComponent<TextMesh>();
        Assert.True(RunUntil(() => number.text == "1/26"));
    }
}
