using System;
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
        Assert.True(Profile.IsCutsceneWatched(15));
        Assert.True(RunUntil(() => !Services.Player.IgnoreMoveInput));

        Services.CutsceneManager.Trigger(16);
        Run(120);
        Assert.Null(Cutscene);
    }

    [Fact]
    public void TheFoundToolsTriggerPlaysItsCutsceneAndGivesTheLostToolBack()
    {
        SaveSlot("MAINPATH", 0, 4, 2, new Point(69, 32), p =>
        {
            p.IceWandUnlocked = new Profile.Progress(true);
            p.LostIceWand = true;
        });
        Play();
        WalkTo(76.5f, Feet.y);
        Assert.True(RunUntil(() => Cutscene != null));

        Assert.False(Profile.LostIceWand);
        Assert.True(Profile.IsCutsceneWatched(21));
        SitThrough();
    }

    [Fact]
    public void ACardChestGivesItsCardWithTheCardScreenAndCutscene()
    {
        SaveSlot("MAINPATH", 0, 3, 2, new Point(66, 32));
        Play();
        Hold("Horizontal", -1f, 10);
        Press("Attack");
        Assert.True(RunUntil(() => Profile.OwnedCards.Contains(0)));

        Assert.True(RunUntil(() => Cutscene != null));
        Assert.True(Profile.IsCutsceneWatched(24));
        var number = Services.WorldCamera.transform.FindChild("InfoScreen/CardInfoScreen/Num").GetComponent<TextMesh>();
        Assert.True(RunUntil(() => number.text == "1/26"));
    }
}
