/*
 * Checks player actions on the shipped world: each test saves slot 1 at a room, starts play from
 * it and drives input through the static helpers of WorldTests, then checks the player, enemies,
 * props or profile. Setup and teardown come from a WorldTests instance owned by this class and
 * disposed after each test. Save wraps SaveSlot so every cutscene is marked seen before a caller's
 * own edit. Enemies reads the active room's enemies, so it must be used after Play has started the
 * room, usually after forty frames for them to appear.
 */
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
    /// <summary>
    /// A new WorldTests for each instance gives each test its setup; this class's Dispose hands on
    /// to it.
    /// </summary>
    readonly WorldTests world = new WorldTests();

    public void Dispose() { world.Dispose(); }

    static Character Player { get { return Services.Player.Character; } }

    /// <summary>The room's enemies, held where they are.</summary>
    static Enemy[] Enemies { get { return ((Room)Services.World.ActiveRoom).Enemies.ToArray(); } }

    /// <summary>Saves slot 1 in the given room with every cutscene seen, so none stops the play.</summary>
    static void Save(int roomX, int roomY, int x, int y, Action<Profile> edit = null, string zone = "MAINPATH", int floor = 0)
    {
        // Forty cutscene indices, 0 to 39, are marked watched before the caller's edit runs, so
        // the edit can change any of them.
        SaveSlot(zone, floor, roomX, roomY, new Point(x, y), p => { for (int i = 0; i < 40; i++) p.SetCutsceneWatched(i, true); if (edit != null) edit(p); });
    }

    [Fact]
    public void WalkingDiagonallyIsNoFasterThanAlongAnAxis()
    {
        SaveSlot("MAINPATH", 0, 0, 0, new Point(4, 6));
        Play();
        Vector2 start = Feet;
        // Vertical stays held through Hold's thirty frames of Horizontal, so the walk is diagonal.
        EngineHook.SetAxis("Vertical", -1f);
        Hold("Horizontal", 1f, 30);
        EngineHook.SetAxis("Vertical", 0f);
        Vector2 moved = Feet - start;
        // A diagonal walk of length about 2 splits into 2/√2 ≈ 1.41 along each axis, checked to
        // one decimal, so it covers no more ground than a straight walk of the same frames.
        Assert.Equal(2f / 1.41421356f, moved.x, 1);
        Assert.Equal(2f / 1.41421356f, moved.y, 1);
    }

    [Fact]
    public void StepsSoundOfTheTileUnderfoot()
    {
        Save(0, 0, 4, 6);
        Play();
        // heard collects sound names; started remembers each sound object already seen, so each is
        // counted once, on the frame it first appears.
        var heard = new System.Collections.Generic.HashSet<string>();
        var started = new System.Collections.Generic.HashSet<Transform>();
        EngineHook.SetAxis("Horizontal", 1f);
        for (int i = 0; i < 120; i++)
        {
            // One frame at a time, so each new sound is matched with the tile under the player on
            // that frame.
            EngineHook.Step();
            // Each sound plays from a copy under the listener, the world camera; it is heard with the tile it starts on.
            foreach (Transform t in Services.WorldCamera.transform)
                if (started.Add(t))
                    heard.Add(t.name + (Services.World.GetTileTypeAt(Services.Player.TilePosition) == World.TileType.Sand ? " on sand" : ""));
        }
        EngineHook.SetAxis("Horizontal", 0f);
        Assert.Contains("_grassStepSounds", heard);
        Assert.Contains("_sandStepSounds on sand", heard);
        Assert.DoesNotContain("_grassStepSounds on sand", heard);
    }

    [Fact]
    public void TheStickHitsAnEnemyWithKnockback()
    {
        // Room 2,0 has enemies; forty frames let them appear before Enemies is read.
        Save(2, 0, 4, 6);
        Play();
        Run(40);
        var enemy = Enemies[0].Character;
        Hold("Horizontal", 1f, 2);
        // One unit right of the feet, after two frames facing right, puts the enemy in the stick's
        // reach.
        enemy.SetFeetPosition(Feet + new Vector2(1f, 0f));
        int health = enemy.Health;
        float x = enemy.FeetPosition.x;
        Press("Attack");
        Assert.True(RunUntil(() => enemy.Health < health, 20));
        // Exactly one point of health is taken.
        Assert.Equal(health - 1, enemy.Health);
        Run(10);
        // Ten frames later the enemy has moved right, away from the player.
        Assert.True(enemy.FeetPosition.x > x);
    }

    [Fact]
    public void AStickHeldToABurningBasinBurnsForAWhile()
    {
        Save(5, 1, 5, 3);
        Play();
        var stick = (Stick)Services.Player.Stick;
        Assert.False(stick.IsBurning);
        // A spot beside the basin in room 5,1; facing left turns the player to it.
        WalkTo(106.5f, 29.5f);
        Hold("Horizontal", -1f, 2);
        Press("Attack");
        Assert.True(RunUntil(() => stick.IsBurning, 20));
        // 5 × 60 + 10 = 310 frames, by which the stick must have stopped burning.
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
        // Seven pieces make one whole set of four, so the maximum rises from 4 to 8; asking for
        // 999 health is capped at that 8.
        player.SetHealth(999);
        Assert.Equal(8, player.Health);
    }

    [Fact]
    public void TheFireSwordReplacesTheStickAndPutsOutAFireBasin()
    {
        Save(5, 1, 5, 3, p => p.FireSwordUnlocked = new Profile.Progress(true));
        var player = Play();
        // With the sword unlocked in the save, it is the weapon from the start.
        Assert.Same(player.FireSword, player.CurrentWeapon);
        // Room 5,1 holds exactly one torch, the burning basin.
        var basin = All<MonoBehaviour>().OfType<Torch>().Single();
        Assert.True(basin.IsBurning);
        WalkTo(106.5f, 29.5f);
        Hold("Horizontal", -1f, 2);
        Press("Attack");
        Assert.True(RunUntil(() => !basin.IsBurning, 20));
    }

    [Fact]
    public void TheIceWandShotTurnsAWallIntoAnIceMirror()
    {
        Save(0, 0, 4, 6, p => p.IceWandUnlocked = new Profile.Progress(true));
        Play();
        Hold("Vertical", 1f, 2);
        Press("IceWand");
        // Within 120 frames exactly one ice mirror must exist.
        Assert.True(RunUntil(() => All<IceMirror>().Length == 1, 120));
    }

    [Fact]
    public void TheIceWandShotFreezesAnEnemyAndVanishes()
    {
        Save(2, 0, 4, 6, p => p.IceWandUnlocked = new Profile.Progress(true));
        Play();
        Run(40);
        var enemy = Enemies[0];
        // Three units right of the feet, on the line of a shot fired facing right.
        Vector2 shot = Feet + new Vector2(3f, 0f);
        Hold("Horizontal", 1f, 1);
        Press("IceWand");
        // The enemy is held in the shot's way until it freezes.
        Assert.True(RunUntil(() => { if (!enemy.IsFrozen) enemy.Character.SetFeetPosition(shot); return enemy.IsFrozen; }, 60));
        // No mirror is left, since the shot ended on the enemy.
        Assert.Empty(All<IceMirror>());
    }

    [Fact]
    public void ABlockingEnemyTakesNoHarmFromTheStick()
    {
        // Room 0,0 of the CAVE zone holds a PetalSlug among its enemies.
        Save(0, 0, 8, 6, zone: "CAVE");
        Play();
        Run(40);
        var enemy = Enemies.Single(e => e is PetalSlug);
        var slug = enemy.Character;
        Hold("Horizontal", 1f, 1);
        // The child count is read before the hit, since the spark appears as a new child of the
        // enemy.
        int health = slug.Health, children = enemy.transform.childCount;
        slug.SetFeetPosition(Feet + new Vector2(1f, 0f));
        Press("Attack");
        // It blocks with a spark.
        Assert.True(RunUntil(() => { slug.SetFeetPosition(Feet + new Vector2(1f, 0f)); return enemy.transform.childCount > children; }, 20));
        Assert.Equal(health, slug.Health);
    }

    [Fact]
    public void OneToolAtATimeAndNoneBeforeTheLastCanBeCancelled()
    {
        Save(0, 0, 4, 6, p => p.IceWandUnlocked = new Profile.Progress(true));
        var player = Play();
        Press("Attack");
        Assert.True(player.Stick.InUse);
        // A second tool pressed while the stick swings is ignored.
        Press("IceWand");
        Assert.False(player.IceWand.InUse);
        Run(15);
        // Fifteen frames later the same press takes over and ends the stick.
        Press("IceWand");
        Assert.True(player.IceWand.InUse);
        Assert.False(player.Stick.InUse);
    }

    [Fact]
    public void APortalBlockInflatesOnceSteppedOffAndAPortalShotSwapsAnEnemyOntoIt()
    {
        Save(2, 0, 4, 6, p => p.PortalWandUnlocked = new Profile.Progress(true));
        var player = Play();
        Press("TeleportTarget");
        Assert.True(RunUntil(() => player.ActiveTeleportTarget != null, 30));
        var block = player.ActiveTeleportTarget;
        Run(30);
        // The block cannot teleport while the player still stands on it; walking left for thirty
        // frames steps off, and it must inflate within sixty.
        Assert.False(block.CanTeleport);
        Hold("Horizontal", -1f, 30);
        Assert.True(RunUntil(() => block.CanTeleport, 60));

        Run(40);
        var enemy = Enemies[0].Character;
        // Three units below the feet, since their y grows downward, on the line of a shot fired
        // facing down.
        Vector2 shot = Feet + new Vector2(0f, 3f);
        Hold("Vertical", -1f, 2);
        Press("TeleportBullet");
        // The enemy is held in the shot's way until the swap takes it.
        Assert.True(RunUntil(() => { if (block.CanTeleport) enemy.SetFeetPosition(shot); return !block.CanTeleport; }, 60));
        // The enemy ends where the block stood, both values compared rounded to whole numbers.
        Assert.Equal(55.5f, enemy.FeetPosition.x, 0);
        Assert.Equal(19.5f, enemy.FeetPosition.y, 0);
    }

    [Fact]
    public void AnIceShotFreezesAnInflatedPortalBlock()
    {
        Save(0, 0, 4, 6, p => { p.PortalWandUnlocked = new Profile.Progress(true); p.IceWandUnlocked = new Profile.Progress(true); });
        var player = Play();
        Press("TeleportTarget");
        Assert.True(RunUntil(() => player.ActiveTeleportTarget != null, 30));
        var block = player.ActiveTeleportTarget;
        Run(30);
        Hold("Horizontal", -1f, 30);
        Assert.True(RunUntil(() => block.CanTeleport, 60));
        // The player walked left off the block, so facing right points back at it.
        Hold("Horizontal", 1f, 1);
        Press("IceWand");
        Assert.True(RunUntil(() => block.IsFrozen, 60));
    }

    [Fact]
    public void WalkingIntoABlockForAWhilePushesIt()
    {
        Save(4, 0, 3, 7);
        Play();
        // The one push block whose x lies within half a unit of 90.
        var block = All<PushBlock>().Single(b => Mathf.Abs(b.transform.position.x - 90f) < 0.5f);
        float x = block.transform.position.x;
        Hold("Horizontal", 1f, 60);
        // Sixty frames walking right into it must move it at least one unit within sixty more.
        Assert.True(RunUntil(() => block.transform.position.x >= x + 1f, 60));
    }

    [Fact]
    public void AnEnemysTouchHurtsAndKnocksThePlayerBackWhoIsThenInvincibleForAWhile()
    {
        Save(2, 0, 4, 6);
        var player = Play();
        Run(40);
        var enemy = Enemies[0].Character;
        Vector2 at = Feet;
        // The enemy is moved to half a unit right of the feet every frame until the player is
        // hurt.
        Assert.True(RunUntil(() => { enemy.SetFeetPosition(Feet + new Vector2(0.5f, 0f)); return player.Health < 4; }, 30));
        Assert.True(player.Character.IsInvincible);
        int health = player.Health;
        Run(10);
        // Ten frames later the feet are more than 0.3 left of where they stood, knocked away from
        // the enemy.
        Assert.True(Feet.x < at.x - 0.3f);
        player.Character.TakeDamage(1, Vector2.zero, DamageType.Sword);
        // While invincible, a sword hit takes nothing.
        Assert.Equal(health, player.Health);
        Assert.True(RunUntil(() => !player.Character.IsInvincible, 70));
        // Once invincibility ends within 70 frames, a spike hit costs one point.
        player.Character.TakeDamage(1, Vector2.zero, DamageType.Spike);
        Assert.Equal(health - 1, player.Health);
    }

    [Theory]
    [InlineData(DamageType.Fire, "_takeDamageFireballSounds")]
    [InlineData(DamageType.Sword, "_takeDamageSwordSounds")]
    [InlineData(DamageType.Spike, "_takeDamageSpikeSounds")]
    [InlineData(DamageType.Bump, "_takeDamageBumpSounds")]
    [InlineData(DamageType.Electricity, "_takeDamageElectricitySounds")]
    public void EachKindOfDamageHasItsSound(DamageType type, string sound)
    {
        Save(0, 0, 4, 6);
        var player = Play();
        player.Character.TakeDamage(1, Vector2.zero, type);
        // One point off a new game's 4 leaves 3.
        Assert.Equal(3, player.Health);
        // The sound plays from a copy under the listener, the world camera.
        Assert.Contains(Services.WorldCamera.transform.Cast<Transform>(), t => t.name == sound);
    }

    [Fact]
    public void AtNoHealthThePlayerDiesAndTheRoomRestartsWithFullHealth()
    {
        Save(2, 0, 4, 6);
        var player = Play();
        // Four damage empties the new game's four health.
        player.Character.TakeDamage(4, Vector2.zero, DamageType.Fire);
        Assert.True(player.IsDying);
        // Input falls to the Void layer within ten frames, and the death ends within 600.
        Assert.True(RunUntil(() => Input.Manager.CurrentLayer == Input.Layer.Void, 10));
        Assert.True(RunUntil(() => !player.IsDying, 600));
        Assert.Equal(4, player.Health);
        // The room name is the zone with its floor, then the room's x-y: MAINPATH floor 0, room
        // 2,0.
        Assert.Equal("MAINPATH0 2-0", RoomName);
        Assert.True(RunUntil(() => Input.Manager.CurrentLayer == Input.Layer.Game, 120));
    }

    [Fact]
    public void AHeartOnTheFloorGivesFourHealthUpToTheMaximum()
    {
        // Four paper pieces make a maximum of 8, so the heart's four health raises 3 to 7, still
        // within it.
        Save(0, 0, 4, 6, p => p.PaperPieces = 4);
        var player = Play();
        player.Character.Health = 3;
        // A heart as a dying enemy drops it (the class is the game's own, out of the tests' reach).
        var heart = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("World/Prefabs/Parts/Heart", typeof(GameObject)))).GetComponents<MonoBehaviour>().Single(c => c.GetType().Name == "Heart");
        // Placed just beside the player so it is picked up.
        heart.GetType().GetMethod("Create").Invoke(heart, new object[] { player.transform.position + new Vector3(0.4f, -0.2f, 0f), 1f });
        Assert.True(RunUntil(() => player.Health > 3, 120));
        Assert.Equal(7, player.Health);
    }

    [Fact]
    public void AGoldChestPaysItsGoldInCoinsAndSaves()
    {
        Save(3, 0, 8, 6);
        var player = Play();
        // Sixty frames walking up bring the player to the chest, and Attack opens it.
        Hold("Vertical", 1f, 60);
        Press("Attack");
        // The chest's 100 gold goes to the player's coins and to the profile, then coins appear as
        // Coin(Clone) objects.
        Assert.True(RunUntil(() => player.Coins == 100, 120));
        Assert.Equal(100, Services.ProfileManager.ActiveProfile.Gold);
        Assert.True(RunUntil(() => Coins > 0, 60));
        // Ends once the money-chest flag is set, no save is in progress and every coin is gone,
        // within 600 frames.
        Assert.True(RunUntil(() => player.HasOpenedMoneyChestRecently && !Services.ProfileManager.IsSaving && Coins == 0, 600));
    }

    /// <summary>
    /// Counts live coin objects by name, anew on each read.
    /// </summary>
    static int Coins { get { return All<GameObject>().Count(g => g.name == "Coin(Clone)"); } }

    [Theory]
    [InlineData(4, 0, 12, 10, ChestPrize.Fire)]
    [InlineData(1, 1, 4, 5, ChestPrize.HeartPiece)]
    [InlineData(3, 2, 13, 8, ChestPrize.Worm)]
    public void AnItemChestGivesItsPrize(int roomX, int roomY, int x, int y, ChestPrize prize)
    {
        // The player stands two tiles under the chest.
        Save(roomX, roomY, x, y);
        var player = Play();
        // Each of these rooms holds exactly one chest.
        var chest = All<Chest>().Single();
        Assert.Equal(prize, chest.Prize);
        Hold("Vertical", 1f, 20);
        Press("Attack");
        Assert.True(RunUntil(() => chest.IsOpened, 30));
        var profile = Services.ProfileManager.ActiveProfile;
        // Opening moves input to the Chest layer within ten frames, and the profile records the
        // room's chest as open.
        Assert.True(RunUntil(() => Input.Manager.CurrentLayer == Input.Layer.Chest, 10));
        Assert.True(RunUntil(() => profile.IsChestOpen(Services.World.ActiveRoom), 100));
        if (prize == ChestPrize.Worm)
        {
            // The first card; its pop-up is the card screen's.
            Assert.Contains(0, profile.OwnedCards);
            return;
        }
        // The item pop-up ends with Attack, and the game goes on.
        Assert.True(RunUntil(() => { Press("Attack"); return Input.Manager.CurrentLayer == Input.Layer.Game; }, 300));
        // Fire makes the fire sword the weapon; a heart piece adds one paper piece, which is not a
        // whole set of four, so the maximum stays 4.
        if (prize == ChestPrize.Fire)
            Assert.Same(player.FireSword, player.CurrentWeapon);
        else
            Assert.True(RunUntil(() => profile.PaperPieces == 1 && player.MaxHealth == 4, 300));
    }

    [Fact]
    public void TheArtifactChestShowsWhenTheCastlesBossFallsAndEndsTheBossTime()
    {
        Save(3, 2, 9, 9, zone: "CASTLE", floor: 1);
        Play();
        // The boss's death shows its chest and activates it.
        MechaItan.Chest.Sprite.GameObject.SetActiveRecursively(true);
        MechaItan.Chest.Activate();
        // Twenty frames facing up, then Attack every frame until the chest opens.
        Hold("Vertical", 1f, 20);
        Assert.True(RunUntil(() => { Press("Attack"); return MechaItan.Chest.IsOpened; }, 600));
        var profile = Services.ProfileManager.ActiveProfile;
        // The artifact flag is set within 120 frames, and the boss's defeat is recorded.
        Assert.True(RunUntil(() => profile.GotArtifact.Value, 120));
        Assert.True(profile.DefeatedCastleBoss.Value);
    }

    [Fact]
    public void ToolsLostInTheSaveStayBlockedUntilFound()
    {
        Save(0, 0, 4, 6, p => { p.IceWandUnlocked = new Profile.Progress(true); p.LostIceWand = true; });
        var player = Play();
        // A wand lost in the save is blocked for now though it is unlocked.
        Assert.True(player.IceWand.TemporaryBlock);
        Press("IceWand");
        Assert.False(player.IceWand.InUse);
        // FoundTools clears the lost flag in the profile and frees the wand.
        player.FoundTools();
        Assert.False(Services.ProfileManager.ActiveProfile.LostIceWand);
        Press("IceWand");
        Assert.True(player.IceWand.InUse);
    }

    [Fact]
    public void StandingBesideARemarkableThingAndFacingItShowsTheRemark()
    {
        Save(0, 0, 8, 10);
        var player = Play();
        var bubble = player.GetComponentInChildren<SpeechBubble>();
        Assert.False(bubble.IsActivated);
        // A spot beside the thing in room 0,0; facing right shows the bubble, and twenty frames
        // facing left hide it again.
        WalkTo(26.5f, 23.5f);
        Hold("Horizontal", 1f, 1);
        Assert.True(RunUntil(() => bubble.IsActivated, 10));
        Hold("Horizontal", -1f, 20);
        Assert.True(RunUntil(() => !bubble.IsActivated, 10));
    }
}
