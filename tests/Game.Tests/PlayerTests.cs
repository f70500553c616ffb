using System;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;
using static WorldTests;

/// <summary>
/// The player's actions on the shipped world, from a save continued in the title menu: walking,
/// the tools, damage and death, hearts, coins, chests and the lost tools.
/// </summary>
public class PlayerTests : IDisposable
{
    readonly WorldTests world = new WorldTests();

    public void Dispose() { world.Dispose(); }

    static Character Player { get { return Services.Player.Character; } }

    /// <summary>The room's enemies, held where they are.</summary>
    static Enemy[] Enemies { get { return ((Room)Services.World.ActiveRoom).Enemies.ToArray(); } }

    /// <summary>Saves slot 1 in the given room with every cutscene seen, so none stops the play.</summary>
    static void Save(int roomX, int roomY, int x, int y, Action<Profile> edit = null, string zone = "MAINPATH", int floor = 0)
    {
        SaveSlot(zone, floor, roomX, roomY, new Point(x, y), p => { for (int i = 0; i < 40; i++) p.SetCutsceneWatched(i, true); if (edit != null) edit(p); });
    }

    [Fact]
    public void WalkingDiagonallyIsNoFasterThanAlongAnAxis()
    {
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        Play();
        Vector2 start = Feet;
        EngineHook.SetAxis("Vertical", -1f);
        Hold("Horizontal", 1f, 30);
        EngineHook.SetAxis("Vertical", 0f);
        Vector2 moved = Feet - start;
        Assert.Equal(2f / 1.41421356f, moved.x, 1);
        Assert.Equal(2f / 1.41421356f, moved.y, 1);
    }

    [Fact]
    public void TheStickHitsAnEnemyWithKnockback()
    {
        Save(2, 0, 38, 6);
        Play();
        Run(40);
        var enemy = Enemies[0].Character;
        Hold("Horizontal", 1f, 2);
        enemy.SetFeetPosition(Feet + new Vector2(1f, 0f));
        int health = enemy.Health;
        float x = enemy.FeetPosition.x;
        Press("Attack");
        Assert.True(RunUntil(() => enemy.Health < health, 20));
        Assert.Equal(health - 1, enemy.Health);
        Run(10);
        Assert.True(enemy.FeetPosition.x > x);
    }

    [Fact]
    public void AStickHeldToABurningBasinBurnsForAWhile()
    {
        Save(5, 1, 90, 16);
        Play();
        var stick = (Stick)Services.Player.Stick;
        Assert.False(stick.IsBurning);
        WalkTo(89.5f, 16.5f);
        Hold("Horizontal", -1f, 2);
        Press("Attack");
        Assert.True(RunUntil(() => stick.IsBurning, 20));
        Run(5 * 60 + 10);
        Assert.False(stick.IsBurning);
    }

    [Fact]
    public void ANewGameStartsAtFullHealthAndAPaperPieceRaisesTheMaximum()
    {
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        var player = Play();
        Assert.Equal(4, player.MaxHealth);
        Assert.Equal(4, player.Health);
        // Each whole set of four paper pieces adds a heart of four.
        Services.ProfileManager.ActiveProfile.PaperPieces = 7;
        player.SetHealth(999);
        Assert.Equal(8, player.Health);
    }
}
