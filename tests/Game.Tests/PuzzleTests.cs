/*
 * Drives the shipped world through the statically imported WorldTests helpers to check room
 * objects in play. Most tests write slot 0 with Save and start play, then steer the player with
 * held axes, button presses and WalkTo. They step frames with Run or RunUntil until a condition
 * holds or a frame limit passes. Objects are found with All<T>() and are often ordered by x to
 * tell copies apart, and Shows reads the current animation name as the visible state.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using World.Interfaces;
using Xunit;
using static WorldTests;

/// <summary>
/// Room objects and puzzles on the shipped world, from a save continued in the title menu: trigger
/// groups and what they open, bombs, blocks, mirrors, light, signs, obstacles, effects and the camera.
/// </summary>
public class PuzzleTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new PuzzleTests for each test, so each test gets its own harness, which
    /// Dispose releases.
    /// </summary>
    readonly WorldTests world = new WorldTests();

    public void Dispose() { world.Dispose(); }

    /// <summary>
    /// Writes slot 0 at room (roomX, roomY) and tile (x, y), for example Save(5, 1, 9, 3), and
    /// marks cutscenes 0 to 39 watched. The optional edit runs after that loop, so it can still
    /// change any of those flags; zone defaults to MAINPATH.
    /// </summary>
    static void Save(int roomX, int roomY, int x, int y, Action<Profile> edit = null, string zone = "MAINPATH")
    {
        SaveSlot(zone, 0, roomX, roomY, new Point(x, y), p => { for (int i = 0; i < 40; i++) p.SetCutsceneWatched(i, true); if (edit != null) edit(p); });
    }

    /// <summary>
    /// Returns the name of the current animation of the first SpriteBase under owner; checks
    /// compare it with names such as "Locked" or "IceBlock".
    /// </summary>
    static string Shows(Component owner) { return owner.GetComponentInChildren<SpriteBase>().GetCurAnim().name; }

    /// <summary>
    /// Holds the axis for only 2 frames; tests use it to set the facing direction before a press.
    /// </summary>
    static void Face(string axis, float value) { Hold(axis, value, 2); }

    /// <summary>
    /// Counts each command the event manager hands it, so a test can tell whether, and how often, a
    /// group's event ran.
    /// </summary>
    class Executor : ITriggeredEventExecutor
    {
        public int Runs;
        public void Execute(string command, ITriggerGroup triggerGroup) { Runs++; }
    }

    [Fact]
    public void AGroupOpensOnlyWhenAllItsTriggersAreOnAndAPadReleasesWhenLeft()
    {
        Save(5, 1, 9, 3);
        Play();
        var executor = new Executor();
        EventManager.Add("open_shortcut", executor);
        // Single throws unless exactly one pad belongs to trigger group 2, so the test fails early
        // if the room changes.
        var pad = All<PressurePad>().Single(p => p.Trigger.Group.GroupID == 2);
        var crystal = All<Crystal>().Single();

        // Standing on the pad turns its trigger on, and stepping off to x 111.5 releases it.
        WalkTo(113.2f, 29.5f);
        Assert.True(pad.Trigger.IsActivated);
        WalkTo(111.5f, 29.5f);
        Assert.False(pad.Trigger.IsActivated);

        // The crystal alone does not open the group, and sleeps again after its active time.
        WalkTo(114.6f, 29.5f);
        // Turns right toward the crystal so the attack hits it.
        Face("Horizontal", 1f);
        Press("Attack");
        Assert.True(RunUntil(() => crystal.Trigger.IsActivated, 30));
        Assert.False(crystal.Trigger.IsGroupActivated);
        // Allows up to 420 frames for the crystal's trigger to switch itself off again.
        Assert.True(RunUntil(() => !crystal.Trigger.IsActivated, 7 * 60));
        // Zero runs shows that neither the pad alone nor the crystal alone opened the group.
        Assert.Equal(0, executor.Runs);

        // Crystal and pad on together: the group opens and its event runs once.
        Press("Attack");
        Assert.True(RunUntil(() => crystal.Trigger.IsActivated, 30));
        WalkTo(113.2f, 29.5f);
        // With both triggers on at once, the group's event arrives within 30 frames; the
        // animations checked next show both objects locked.
        Assert.True(RunUntil(() => executor.Runs == 1, 30));
        Assert.Equal("Locked", Shows(crystal));
        Assert.Equal("PadLocked", Shows(pad));
    }

    [Fact]
    public void PuttingOutTheBasinOpensTheGateOfItsGroupWithASparkleTrail()
    {
        // Unlocks the fire sword so the Attack press below acts on the basin.
        Save(5, 1, 8, 8, p => p.FireSwordUnlocked = new Profile.Progress(true));
        Play();
        var gate = All<Gate>().Single();
        // Before the basin is put out, holding down for 30 frames leaves the feet above y 35, so
        // the gate still blocks.
        Hold("Vertical", -1f, 30);
        Assert.True(Feet.y < 35f);

        WalkTo(107.5f, 34.5f);
        WalkTo(106.5f, 29.5f);
        Face("Horizontal", -1f);
        Press("Attack");
        Assert.True(RunUntil(() => gate.IsOpen, 20));
        // At least one Sparkle exists once the gate has opened.
        Assert.NotEmpty(All<Sparkle>());
        // Walks through the gateway; feet past y 36 show the open gate no longer blocks.
        WalkTo(109f, 34.5f);
        WalkTo(110.5f, 34.5f);
        WalkTo(110.5f, 36.5f);
        Assert.True(Feet.y > 36f, Feet.ToString());
    }

    [Fact]
    public void TheWesternMainGateOpensOnceTheFireSwordIsBought()
    {
        // Only the bought flag is set, and the game itself must set WesternGateOpen within 90
        // frames.
        Save(5, 1, 8, 3, p => p.FireSwordBought = new Profile.Progress(true));
        Play();
        Assert.True(RunUntil(() => Services.ProfileManager.ActiveProfile.WesternGateOpen.Value, 90));
        // Feet past y 33 show the way through the gate is clear.
        WalkTo(110.5f, 33.5f);
        Assert.True(Feet.y > 33f);
    }

    [Fact]
    public void ABombOpensABombableDoorOnlyInRangeAndBlowsUpTheBombBlockButNotTheBlock()
    {
        Save(4, 0, 9, 3, p => p.FireSwordUnlocked = new Profile.Progress(true));
        Play();
        // Bombs are ordered by x, so bombs[0] is the leftmost.
        var door = All<NewDoor>().Single(d => d.DoorType == World.DoorType.Bombable);
        var bombs = All<Bomb>().OrderBy(b => b.transform.position.x).ToArray();
        // Faces left and attacks, then holds down for 60 frames before waiting for the first bomb
        // to go off.
        Hold("Horizontal", -1f, 10);
        Press("Attack");
        Hold("Vertical", -1f, 60);
        Assert.True(RunUntil(() => bombs[0].IsDestroying, 180));
        Run(30);
        // Its explosion bursts a ring of particles.
        Assert.True(bombs[0].GetComponentInChildren<ShockwaveEmitter>().GetComponent<ParticleEmitter>().particleCount > 0);
        // The first blast is out of the door's range, so the door stays shut.
        Assert.False(door.IsOpen);
        // The bomb block has gone, the plain block beside it stays.
        WalkTo(93.5f, 16.5f);
        WalkTo(89f, 16.5f);
        // Walking west now stops between x 91 and 91.6: the bomb block's tile lets the player
        // through, and the plain block beyond it still stops them.
        Assert.InRange(Feet.x, 91f, 91.6f);

        // Moves the second bomb to tile (110, 24) beside the door and lights it directly, which
        // opens the door within 180 frames.
        bombs[1].Teleport(new Point(110, 24));
        bombs[1].Light();
        Assert.True(RunUntil(() => door.IsOpen, 180));
    }

    [Fact]
    public void PushedBlocksStopAtWallsAndTheIceBlockSlidesOn()
    {
        Save(4, 0, 5, 5);
        Play();
        var blocks = All<PushBlock>().OrderBy(b => b.transform.position.x).ToArray();
        // Holding down for 400 frames pushes the leftmost block until a wall stops it at (90,
        // -24).
        Hold("Vertical", -1f, 400);
        Assert.Equal(new Vector2(90, -24), (Vector2)blocks[0].transform.position);

        WalkTo(103.5f, 23.5f);
        WalkTo(103.5f, 20.5f);
        // Pushes the second block right for 40 frames; the 120 idle frames that follow let the ice
        // block slide on until it stops at (117, -20).
        Hold("Horizontal", 1f, 40);
        Run(120);
        Assert.Equal(new Vector2(117, -20), (Vector2)blocks[1].transform.position);
    }

    [Fact]
    public void APortalShotPutsABombOnThePortalBlockWhereAPushMovesItUpToTheWall()
    {
        Save(4, 0, 10, 3, p => p.PortalWandUnlocked = new Profile.Progress(true));
        var player = Play();
        // The leftmost bomb is the one the portal shot must move.
        var bomb = All<Bomb>().OrderBy(b => b.transform.position.x).First();
        // TeleportTarget places a portal block, which the player exposes as ActiveTeleportTarget.
        Press("TeleportTarget");
        Assert.True(RunUntil(() => player.ActiveTeleportTarget != null, 30));
        var block = player.ActiveTeleportTarget;
        Run(30);
        // Records the block's position, where the bomb must land exactly.
        Vector2 pad = block.transform.position;
        Hold("Vertical", -1f, 20);
        // Steps away until the block reports that it can take a teleport.
        Assert.True(RunUntil(() => block.CanTeleport, 60));
        WalkTo(92.5f, Feet.y);
        // Faces up from x 92.5 and fires the portal bullet; the bomb it hits moves onto the
        // recorded position.
        Face("Vertical", 1f);
        Press("TeleportBullet");
        Assert.True(RunUntil(() => (Vector2)bomb.transform.position == pad, 60));

        // Pushed up from below, it stops at the room's top wall, with the player still below it.
        WalkTo(95.5f, Feet.y);
        // Holding up for 240 frames pushes the bomb until the top wall stops it at (95, -14),
        // while the feet stay below y 15.
        Hold("Vertical", 1f, 240);
        Assert.Equal(new Vector2(95, -14), (Vector2)bomb.transform.position);
        Assert.True(Feet.y > 15f, Feet.ToString());
    }

    [Fact]
    public void AnIceShotFreezesAPushBlockAndTheFireSwordMeltsIt()
    {
        Save(4, 0, 8, 7, p => { p.IceWandUnlocked = new Profile.Progress(true); p.FireSwordUnlocked = new Profile.Progress(true); });
        Play();
        // The leftmost push block is the one the ice shot hits.
        var block = All<PushBlock>().OrderBy(b => b.transform.position.x).First();
        Hold("Horizontal", -1f, 10);
        // The ice shot to the left shows the block as "IceBlock", and the fire sword's attack then
        // switches it to "MeltIceBlock".
        Press("IceWand");
        Assert.True(RunUntil(() => Shows(block) == "IceBlock", 60));
        WalkTo(92f, 20.5f);
        Hold("Horizontal", -1f, 30);
        Press("Attack");
        Assert.True(RunUntil(() => Shows(block) == "MeltIceBlock", 60));
    }

    [Fact]
    public void StatuesTreesAndBlockingAnimatedTilesStopThePlayerAndOtherTilesDoNot()
    {
        Save(0, 0, 2, 11);
        Play();
        // Walks up for 60 frames to reach row 23.5.
        Hold("Vertical", 1f, 60);
        Assert.True(Feet.y > 23f);
        WalkTo(21.5f, 23.5f);
        // Reaching past x 25.5 on row 23.5 shows the tiles along that row do not block.
        WalkTo(26f, 23.5f);
        Assert.True(Feet.x > 25.5f, Feet.ToString());
        WalkTo(22f, 23.5f);
        // On row 21.9 something stops the player before x 25.
        WalkTo(22f, 21.9f);
        WalkTo(27f, 21.9f);
        Assert.True(Feet.x < 25f);
        WalkTo(24.5f, 20.5f);
        WalkTo(30.5f, 20.5f);
        // Holding up from x 30.5 stops the feet between y 16.2 and 16.8.
        Hold("Vertical", 1f, 90);
        Assert.InRange(Feet.y, 16.2f, 16.8f);
        // At least one animated tile in the room is playing its animation.
        Assert.Contains(All<World.Settings.AnimatedTile>(), t => t.GetComponentInChildren<SpriteBase>().IsAnimating());
    }

    [Fact]
    public void AMirrorTurnsAnIceShot()
    {
        Save(5, 1, 7, 9, p => p.IceWandUnlocked = new Profile.Progress(true));
        Play();
        Face("Horizontal", -1f);
        Press("IceWand");
        // An IceMirror object appears only after the shot reaches the mirror; the only one sits at
        // (105, -38).
        Assert.True(RunUntil(() => All<IceMirror>().Any(), 120));
        Assert.Equal(new Vector2(105, -38), (Vector2)All<IceMirror>().Single().transform.position);
    }

    [Fact]
    public void TheLightMapIsLitAroundALightBlockAndDarkFarFromIt()
    {
        Save(0, 0, 4, 6);
        Play();
        // ActiveRoom is cast to Room to reach its LightMap.
        var light = ((Room)Services.World.ActiveRoom).LightMap;
        // The red channel is above 0.1 at tile (14, 9) near the light block and exactly 0 at tile
        // (3, 3).
        Assert.True(light.GetColorAt(new Point(14, 9)).r > 0.1f);
        Assert.Equal(0f, light.GetColorAt(new Point(3, 3)).r);
    }

    [Fact]
    public void ASignShowsItsMessageToThePlayerBelowItFacingUp()
    {
        Save(0, 0, 3, 5);
        Play();
        // Returns the active speech bubble whose text is the sign's message, or null while none is
        // shown.
        Func<SpeechBubble> shown = () => All<SpeechBubble>().FirstOrDefault(b => b.gameObject.active && b.GetComponentInChildren<TextMesh>().text == "Walk right to go on.");
        Assert.Null(shown());
        // Standing below the sign at (20.5, 16) shows the message within 5 frames.
        WalkTo(20.5f, 16f);
        Run(5);
        Assert.NotNull(shown());
        // Turning to face down hides the message within 60 frames.
        Face("Vertical", -1f);
        Run(60);
        Assert.Null(shown());
    }

    [Fact]
    public void TrackPiecesShowTheShapeOfTheirVersion()
    {
        Save(5, 1, 8, 3);
        Play();
        // Ordered by x, the track pieces show "Horizontal" and then "RightTurn"; Equal compares
        // the two sequences item by item.
        Assert.Equal(new[] { "Horizontal", "RightTurn" }, All<Track>().OrderBy(t => t.transform.position.x).Select(t => Shows(t)));
    }

    [Fact]
    public void EffectTilesSpawnParticlesOnThem()
    {
        Save(0, 0, 4, 6);
        Play();
        // The room has exactly one WorldParticle, and each of its particle systems sits at x 27.5
        // or 28.5.
        var particles = All<WorldParticle>().Single().GetComponentsInChildren<UnityEngine.ParticleSystem>();
        Assert.NotEmpty(particles);
        Assert.All(particles, p => Assert.Contains(p.transform.position.x, new[] { 27.5f, 28.5f }));
    }

    [Fact]
    public void TheCameraFollowsThePlayerInsideTheRoomAndShakesAtABlast()
    {
        Save(4, 0, 8, 5, p => p.FireSwordUnlocked = new Profile.Progress(true));
        Play();
        var camera = Services.WorldCamera.transform;
        WalkTo(101f, 18.5f);
        // At x 101 the camera is centred on the player; precision 0 compares the values rounded to
        // whole numbers.
        Assert.Equal(101f, camera.position.x, 0);
        WalkTo(116f, 18.5f);
        // Near the right edge the camera stops so its right side is at x 119, and its centre is
        // 119 minus half the view width; a 20-tile width would give 109.
        Assert.Equal(119f - Services.WorldCamera.WidthInTiles / 2f, camera.position.x, 1);

        // Attacks left beside the bomb; a change of more than 0.05 in camera y within 200 frames
        // counts as the shake.
        WalkTo(93.3f, 18.5f);
        WalkTo(93.3f, 16.5f);
        Face("Horizontal", -1f);
        Press("Attack");
        float y = camera.position.y;
        Assert.True(RunUntil(() => Mathf.Abs(camera.position.y - y) > 0.05f, 200));
    }

    [Fact]
    public void AnAutoSolidMonsterDoorShutsBehindThePlayerUntilTheRoomsEnemiesAreDeadOnEveryVisit()
    {
        // Starts in WESTERN room 6-2 at tile (13, 6).
        Save(6, 2, 13, 6, zone: "WESTERN");
        Play();
        // The second pass checks that the door shuts again on a return visit.
        for (int visit = 0; visit < 2; visit++)
        {
            WalkTo(138f, 45.5f);
            WaitForRoomChange();
            Assert.Equal("WESTERN0 7-2", RoomName);
            var door = All<NewDoor>().Single(d => d.IsAutoSolid);
            // Holding left for 60 frames neither leaves the room nor starts a transition, so the
            // door has shut behind the player.
            Hold("Horizontal", -1f, 60);
            Assert.Equal("WESTERN0 7-2", RoomName);
            Assert.False(Services.World.TransitionActive);

            // Kills the room's only enemy directly with 100 sword damage.
            var enemy = ((Room)Services.World.ActiveRoom).Enemies.Single();
            enemy.Character.TakeDamage(100, Vector2.zero, DamageType.Sword);
            Assert.True(RunUntil(() => door.IsOpen, 300));
            // After the door opens, the player walks back west into room 6-2.
            Run(60);
            WalkTo(135f, Feet.y);
            WaitForRoomChange();
            Assert.Equal("WESTERN0 6-2", RoomName);
        }
    }

    [Fact]
    public void TheCurtainsCloseOverAZoneChangeAndOpenAgain()
    {
        Save(2, 1, 8, 1);
        Play();
        // The left curtain has zero x scale while it is open.
        var curtain = Services.WorldCamera.Curtains.Left;
        Assert.Equal(0f, curtain.localScale.x);
        // Sets the raw axis, so the input stays held while RunUntil steps frames; it is released
        // once the curtain starts to close.
        EngineHook.SetAxis("Vertical", 1f);
        Assert.True(RunUntil(() => curtain.localScale.x > 0f, 120));
        EngineHook.SetAxis("Vertical", 0f);
        // Waits for arrival in FIRE0 0-0 with the transition over, then checks that the curtain is
        // open again.
        Assert.True(RunUntil(() => RoomName == "FIRE0 0-0" && !Services.World.TransitionActive, 300));
        Assert.Equal(0f, curtain.localScale.x);
    }

    [Fact]
    public void TheDeerJennysBeamsShowOnceTheFightBeginsAndHurtThePlayerTheySweepOver()
    {
        // SaveSlot is used without Save's edit, so no cutscene is marked watched, and the slot is
        // started with SelectFirstSlot.
        SaveSlot("PORTAL", 0, 0, 0, new Point(8, 11));
        SelectFirstSlot();
        Assert.True(RunUntil(() => Services.Player != null));
        // No beam objects named "rotateObject" exist before the fight starts.
        Assert.DoesNotContain(All<Transform>(), t => t.name == "rotateObject");
        // The boss's shots before its beams don't end the test.
        Services.Player.Character.Health = 40;
        // Thirty attacks, each followed by 28 frames.
        for (int i = 0; i < 30; i++) { Press("Attack"); Run(28); }
        // Two "rotateObject" transforms mark the beams; the wait allows up to 3600 frames.
        Assert.True(RunUntil(() => All<Transform>().Count(t => t.name == "rotateObject") == 2, 3600));
        // Any later loss of health counts as a beam hit.
        int health = Services.Player.Health;
        Assert.True(RunUntil(() => Services.Player.Health < health, 1800));
    }

    [Fact]
    public void LeavingForTheOverworldWithTwoHeartsOrLessPlaysCutscene17()
    {
        // Health 2 meets the two-hearts condition; SaveSlot leaves cutscene 17 unwatched, whereas
        // Save would mark 0 to 39 watched.
        SaveSlot("MAINPATH", 0, 5, 1, new Point(8, 10), p => p.CurrentHealth = 2);
        Play();
        WalkTo(110.5f, 39f);
        // RoomName is the failure message, so a failed run reports which room it reached.
        Assert.True(RunUntil(() => RoomName == "WESTERN0 5-2" && GameObject.Find("Cutscene") != null, 300), RoomName);
    }
}
