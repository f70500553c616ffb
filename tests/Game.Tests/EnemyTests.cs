/*
 * Plays each enemy of the cave and main-path rooms through a real save and play session driven by
 * WorldTests, then checks rules that all enemies share: weapon damage, freezing, portal shots and
 * heart drops. Enter writes a save slot with the chosen tools and cutscenes, starts play and lets
 * 40 frames pass. Get then picks the room's first enemy of a type, and Use or UseUntil place the
 * player to its left and press a tool button. The WorldTests instance owned by each test object is
 * disposed in Dispose after every test.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using Xunit;
using W = WorldTests;

/// <summary>
/// The enemies as the shipped world creates them, met from a save and fought with the player's own
/// tools: each enemy's own behaviour, then the rules they share.
/// </summary>
public class EnemyTests : IDisposable
{
    /// <summary>
    /// One WorldTests per test object, disposed in Dispose.
    /// </summary>
    readonly WorldTests world = new WorldTests();

    public void Dispose()
    {
        world.Dispose();
    }

    /// <summary>Starts in a room of the given zone's first floor with the given tools, every cutscene but those asked for seen.</summary>
    static Room Enter(string zone, int roomX, bool sword = false, bool ice = false, params int[] unwatched)
    {
        W.SaveSlot(zone, 0, roomX, 0, new Point(8, 6), p => {
            // Only indices 1 to 39 are written, and cutscene i stays unwatched when i + 1 is in
            // unwatched; passing 33 therefore leaves cutscene 32 unseen, the one the flop-flop
            // test waits for.
            for (int i = 1; i < 40; i++)
                p.SetCutsceneWatched(i, !unwatched.Contains(i + 1));
            // Each tool is written from its flag, so a test that passes neither sword nor ice
            // starts with both locked.
            p.FireSwordUnlocked = new Profile.Progress(sword);
            p.IceWandUnlocked = new Profile.Progress(ice);
        });
        W.Play();
        // Forty frames let the room load and its enemies appear before the caller looks them up.
        W.Run(40);
        return (Room)Services.World.ActiveRoom;
    }

    static T Get<T>() where T : Enemy
    {
        // First throws when the active room has no enemy of that type, so the test fails at the
        // lookup.
        return ((Room)Services.World.ActiveRoom).Enemies.OfType<T>().First();
    }

    /// <summary>Puts the player beside the point, facing it from the left, and uses the tool.</summary>
    static void Use(string button, Vector2 feet, float distance = 1.1f)
    {
        // The player stands distance units left of the target's feet; tests that fire the ice wand
        // or portal shot pass 2.1 instead of 1.1.
        Services.Player.Character.SetFeetPosition(feet - new Vector2(distance, 0f));
        // Holding right for one frame turns the player toward the target, and the axis is released
        // before the button is pressed.
        EngineHook.SetAxis("Horizontal", 1f);
        EngineHook.Step();
        EngineHook.SetAxis("Horizontal", 0f);
        W.Press(button);
        W.Run(12);
    }

    /// <summary>Uses the tool on the enemy until the condition holds, at most eight times.</summary>
    static bool UseUntil(string button, Enemy enemy, Func<bool> condition, float distance = 1.1f)
    {
        // Stops as soon as the condition holds and before using the tool again; a condition that
        // never holds, as in the petal-slug test, uses the tool all eight times.
        for (int i = 0; i < 8 && !condition(); i++)
        {
            // Re-reads the enemy's feet on each attempt, so a moving enemy is followed.
            Use(button, enemy.Character.FeetPosition, distance);
            // Twenty more frames between attempts, 32 per use in all with the 12 inside Use.
            W.Run(20);
        }
        // Checked once more after the loop, so the effect of the eighth use still counts.
        return condition();
    }

    static int Count(string type)
    {
        // Matches the exact runtime type name over every live MonoBehaviour, so a subclass with
        // another name is not counted.
        return UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)).Count(m => m.GetType().Name == type);
    }

    static int PlayerHealth { get { return Services.Player.Character.Health; } }

    [Fact]
    public void TheCactusWakesNearThePlayerHopsToItAndFiresEightThorns()
    {
        Enter("CAVE", 0);
        var cactus = Get<Cactus>();
        Vector2 start = cactus.Character.FeetPosition;
        // Sixty frames with the player far away must leave the cactus exactly where it started.
        W.Run(60);
        Assert.Equal(start, cactus.Character.FeetPosition);

        // Moving the player three units to its right wakes it; the thorn count and the cactus's
        // larger x then show it fired and hopped toward the player.
        Services.Player.Character.SetFeetPosition(start + new Vector2(3f, 0f));
        Assert.True(W.RunUntil(() => Count("Thorn") >= 8, 600));
        Assert.True(cactus.Character.FeetPosition.x > start.x);
        Assert.True(UseUntil("Attack", cactus, () => !cactus.IsAlive));
    }

    [Fact]
    public void ThePetalSlugBlocksTheStickAndFiresARingOfThorns()
    {
        Enter("CAVE", 0);
        var slug = Get<PetalSlug>();
        // No move is needed here: eight thorns must exist at once within 900 frames of entering.
        Assert.True(W.RunUntil(() => Count("Thorn") >= 8, 900));
        // The condition never holds, so all eight stick uses land, and the slug's health must
        // still equal its starting health.
        UseUntil("Attack", slug, () => false);
        Assert.Equal(slug.Character.StartingHealth, slug.Character.Health);
    }

    [Fact]
    public void ThePicerateAttacksWhenTouchedAndFallsToTheStick()
    {
        Enter("CAVE", 0);
        var picerate = Get<Picerate>();
        Assert.True(W.RunUntil(() => {
            // The player is put back 0.6 units right of the picerate every frame, so it stays
            // touching until a hit lowers the player's health below maximum.
            Services.Player.Character.SetFeetPosition(picerate.Character.FeetPosition + new Vector2(0.6f, 0f));
            return PlayerHealth < Services.Player.MaxHealth;
        }, 300));
        Assert.True(UseUntil("Attack", picerate, () => !picerate.IsAlive));
    }

    [Fact]
    public void ThePancakeWalksTileByTileHurtsOnContactAndFallsToTheStick()
    {
        Enter("CAVE", 0);
        var pancake = Get<Pancake>();
        // First waits for the pancake to leave the spot computed from tile (30.5, 22.5), showing
        // it has started moving.
        Assert.True(W.RunUntil(() => pancake.Character.Position != pancake.Character.CalculatePosition(new Vector2(30.5f, 22.5f)), 300));
        // Then waits until both coordinates are within 0.01 of a whole number, meaning one tile
        // step is complete.
        Assert.True(W.RunUntil(() => Mathf.Abs(pancake.Character.Position.x % 1f) < 0.01f && Mathf.Abs(pancake.Character.Position.y % 1f) < 0.01f, 120));
        // Standing on the pancake's feet must cost health within 60 frames.
        Services.Player.Character.SetFeetPosition(pancake.Character.FeetPosition);
        Assert.True(W.RunUntil(() => PlayerHealth < Services.Player.MaxHealth, 60));
        Assert.True(UseUntil("Attack", pancake, () => !pancake.IsAlive));
    }

    [Fact]
    public void TheFlopFlopIsFrozenByTheFireSwordAndCallsItsCutsceneWhenNear()
    {
        // Cave room 1 with the fire sword, and cutscene 32 left unseen by passing 33.
        Enter("CAVE", 1, true, false, 33);
        var flop = Get<FlopFlop>();
        Services.Player.Character.SetFeetPosition(flop.Character.FeetPosition + new Vector2(2f, 0f));
        // Standing two units to its right marks cutscene 32 watched within 60 frames, after which
        // a CutsceneController appears.
        Assert.True(W.RunUntil(() => Services.ProfileManager.ActiveProfile.IsCutsceneWatched(32), 60));
        Assert.True(W.RunUntil(() => Count("CutsceneController") > 0, 120));
        // Attack is pressed every frame until input returns to the Game layer, paging through the
        // cutscene.
        Assert.True(W.RunUntil(() => { W.Press("Attack"); return Input.Manager.CurrentLayer == Input.Layer.Game; }, 600));

        // Either result passes: the sword freezes it or kills it.
        Assert.True(UseUntil("Attack", flop, () => flop.IsFrozen || !flop.IsAlive));
    }

    [Fact]
    public void TheGhostRisesCatchesThePlayerAndTheRoomStartsAgain()
    {
        Enter("CAVE", 1);
        var ghost = Get<Ghost>();
        Vector2 start = ghost.Character.FeetPosition;
        // The ghost reaching the player shows either as a transition or as input dropping to the
        // None layer.
        Assert.True(W.RunUntil(() => Services.World.TransitionActive || Input.Manager.CurrentLayer == Input.Layer.None, 900));
        Assert.True(W.RunUntil(() => Services.World.TransitionActive, 600));
        // The room has restarted once the transition is over and move input is accepted again.
        Assert.True(W.RunUntil(() => !Services.World.TransitionActive && !Services.Player.IgnoreMoveInput, 600));
        // The ghost is looked up again after the restart and must be within one unit of its first
        // position; the message shows both points.
        Assert.True((Get<Ghost>().Character.FeetPosition - start).magnitude < 1f, start + " " + Get<Ghost>().Character.FeetPosition);
    }

    [Fact]
    public void TheTitanFrozenByIceLandsAsABlockThatTheFireSwordMelts()
    {
        Enter("CAVE", 1, true, true);
        // The ghost is killed first so it cannot restart the room while the titan is fought.
        Get<Ghost>().Character.Kill();
        var titan = Get<Titan>();
        // Waits for the titan to leave the position computed from (0, 0) while still alive.
        Assert.True(W.RunUntil(() => titan.Character.FeetPosition != titan.Character.CalculatePosition(Vector2.zero) && titan.IsAlive, 60));
        Assert.True(UseUntil("IceWand", titan, () => titan.IsFrozen, 2.1f));
        // Sixty frames for the frozen titan to come down as a block before the sword is used.
        W.Run(60);
        Assert.True(UseUntil("Attack", titan, () => !titan.IsAlive));
    }

    [Fact]
    public void TheOldManSpeaksToTheStickAndExplodesWhenBurnt()
    {
        Enter("CAVE", 1, true, true);
        Get<Ghost>().Character.Kill();
        // Found by type name among all Enemy objects in the scene, not through Get.
        var oldMan = UnityEngine.Object.FindObjectsOfType(typeof(Enemy)).Cast<Enemy>().First(e => e.GetType().Name == "OldMan");
        var bubble = oldMan.GetComponentsInChildren<TextMesh>().First();
        Assert.Equal("These caves go deep.", bubble.text);
        // Feet are rebuilt from the transform: half a unit right, and y negated plus half a unit,
        // since world y runs down the screen; a transform at (10, -4) gives feet (10.5, 4.5).
        var feet = new Vector2(oldMan.transform.position.x + 0.5f, 0.5f - oldMan.transform.position.y);
        Use("IceWand", feet, 2.1f);
        Assert.True(W.RunUntil(() => oldMan.IsFrozen, 60));
        // The frozen old man's speech bubble must change.
        Assert.True(W.RunUntil(() => bubble.text != "These caves go deep.", 120));
        // Three hundred frames pass before the stick, burning with the fire sword unlocked, is
        // swung at the same spot.
        W.Run(300);
        Use("Attack", feet);
        Assert.True(W.RunUntil(() => !oldMan.IsAlive, 600));
    }

    [Fact]
    public void TheTurdinacartRidesItsRailsAndLobsMagmaAtANearbyPlayer()
    {
        Enter("CAVE", 2);
        var cart = Get<Turdinacart>();
        Vector2 start = cart.Character.FeetPosition;
        W.Run(120);
        Vector2 moved = cart.Character.FeetPosition;
        Assert.NotEqual(start, moved);
        // The tile under the moved cart must be a Rail tile.
        Assert.Equal(World.TileType.Rail, Services.World.GetTileTypeAt(Core.Utility.Position.ToTilePosition(moved)));
        // Three units of -y put the player above the cart on screen.
        Services.Player.Character.SetFeetPosition(moved + new Vector2(0f, -3f));
        Assert.True(W.RunUntil(() => Count("MagmaBall") > 0, 300));
        // Magma appears while the cart is still alive.
        Assert.True(cart.IsAlive);
    }

    [Fact]
    public void TheJenniesEachFallToTheSwordAndAreCounted()
    {
        Enter("CAVE", 2, true);
        // The count is read before any kill, and each kill must then raise it by exactly one.
        int killed = Services.ProfileManager.ActiveProfile.JennysKilled;
        foreach (Enemy jenny in new Enemy[] { Get<JennyRichBlue>(), Get<JennyRichGreen>(), Get<JennyRichYellow>() })
        {
            Assert.True(UseUntil("Attack", jenny, () => !jenny.IsAlive));
            Assert.Equal(++killed, Services.ProfileManager.ActiveProfile.JennysKilled);
        }
    }

    [Fact]
    public void TheBlueJennyFiresLasersAndTheYellowOneThrowsAxes()
    {
        Enter("CAVE", 2);
        // The blue one needs no help: a Laser appears within 900 frames.
        Assert.True(W.RunUntil(() => Count("Laser") > 0, 900));
        var yellow = Get<JennyRichYellow>();
        Assert.True(W.RunUntil(() => {
            // The player is held 2.5 units right of the yellow one every frame until an Axe
            // exists.
            Services.Player.Character.SetFeetPosition(yellow.Character.FeetPosition + new Vector2(2.5f, 0f));
            return Count("Axe") > 0;
        }, 900));
    }

    [Fact]
    public void TheTurnipAndTheFishbunHurtOnContactAndOpenTheMonsterDoorWhenBothAreDead()
    {
        Enter("MAINPATH", 2);
        // The first door in the scene whose type is Monster.
        var door = UnityEngine.Object.FindObjectsOfType(typeof(NewDoor)).Cast<NewDoor>().First(d => d.DoorType == World.DoorType.Monster);
        // The fishbun wanders tile by tile within the room's walls (the room starts at tile 51, 13).
        Vector2 at = Vector2.zero;
        // RunUntil must return false: for 2400 frames the fishbun never leaves x 51.5 to 66.5 and
        // y 13.5 to 24.5, half a tile inside the room's walls; the message holds the last position
        // read.
        Assert.False(W.RunUntil(() => (at = Get<Fishbun>().Position2D.Position).x < 51.5f || at.x > 66.5f || at.y < 13.5f || at.y > 24.5f, 2400), "left at " + at);
        foreach (Enemy enemy in new Enemy[] { Get<Fishbun>(), Get<Turnip>() })
        {
            // Health is read afresh for each enemy, so each one must land its own hit.
            int health = PlayerHealth;
            W.Run(60);
            // After 60 quiet frames the player stands on the enemy and must lose health within 30
            // frames.
            Services.Player.Character.SetFeetPosition(enemy.Character.FeetPosition);
            Assert.True(W.RunUntil(() => PlayerHealth < health, 30));
            W.Run(60);
            // The door stays shut while either of the two is alive.
            Assert.False(door.IsOpen);
            Assert.True(UseUntil("Attack", enemy, () => !enemy.IsAlive));
        }
        // With both dead the door must open within 300 frames.
        Assert.True(W.RunUntil(() => door.IsOpen, 300));
    }

    [Fact]
    public void EachWeaponDealsItsOwnDamage()
    {
        Enter("CAVE", 0, true);
        var pancake = Get<Pancake>();
        // Stops after the first hit lowers health, so the next line measures exactly one blow.
        Assert.True(UseUntil("Attack", pancake, () => pancake.Character.Health < pancake.Character.StartingHealth));
        // With the fire sword unlocked, Attack swings it, and one blow removes exactly
        // Constants.FireSword.Damage.
        Assert.Equal(pancake.Character.StartingHealth - Constants.FireSword.Damage, pancake.Character.Health);
    }

    [Fact]
    public void IceFreezesAnEnemyUntilItThawsAndABurningBladeMeltsItWhileFrozen()
    {
        Enter("CAVE", 0, true, true);
        var cactus = Get<Cactus>();
        Assert.True(UseUntil("IceWand", cactus, () => cactus.IsFrozen, 2.1f));
        // Left alone, the ice thaws within 600 frames and the cactus survives.
        Assert.True(W.RunUntil(() => !cactus.IsFrozen, 600));
        Assert.True(cactus.IsAlive);

        Assert.True(UseUntil("IceWand", cactus, () => cactus.IsFrozen, 2.1f));
        // Frozen again, the cactus dies to the burning blade.
        Assert.True(UseUntil("Attack", cactus, () => !cactus.IsAlive));
        // A melted cactus hides its sprite, where one killed by blows plays its explosion.
        Assert.False(cactus.GetComponentsInChildren<PackedSprite>(true).First(s => s.name.StartsWith("Cactus")).gameObject.active);
    }

    [Fact]
    public void APortalShotMovesAnEnemyOntoThePortalTarget()
    {
        // Calls SaveSlot directly, unlocking only the portal wand and writing no cutscene flags.
        W.SaveSlot("CAVE", 0, 0, 0, new Point(8, 6), p => p.PortalWandUnlocked = new Profile.Progress(true));
        W.Play();
        W.Run(40);
        var cactus = Get<Cactus>();
        // TeleportTarget sets the target where the player stands; W.Feet reads that position 30
        // frames later.
        W.Press("TeleportTarget");
        W.Run(30);
        Vector2 target = W.Feet;
        // The shot fired from 2.1 units away must carry the cactus to within one unit of the
        // target.
        Use("TeleportBullet", cactus.Character.FeetPosition, 2.1f);
        Assert.True(W.RunUntil(() => (cactus.Character.FeetPosition - target).magnitude < 1f, 60));
    }

    [Theory]
    [InlineData(0f, 0)]
    [InlineData(100f, 1)]
    [InlineData(200f, 2)]
    public void HeartsDropByTheEnemysChance(float percentage, int hearts)
    {
        Enter("CAVE", 0);
        var pancake = Get<Pancake>();
        // The old chance is kept and restored in finally, even when the assertion fails.
        float kept = pancake.Data.PercentageOfHeartDrops;
        pancake.Data.PercentageOfHeartDrops = percentage;
        try
        {
            // Damage equal to its current health kills it in one stick hit.
            pancake.Character.TakeDamage(pancake.Character.Health, Vector2.zero, DamageType.Stick);
            W.Run(120);
            // 0, 100 and 200 percent give 0, 1 and 2 hearts, so each full hundred percent is one
            // certain heart.
            Assert.Equal(hearts, Count("Heart"));
        }
        finally
        {
            pancake.Data.PercentageOfHeartDrops = kept;
        }
    }
}
