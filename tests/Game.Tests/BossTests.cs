using System;
using System.Linq;
using Core;
using UnityEngine;
using World;
using Xunit;
using static WorldTests;

/// <summary>
/// The bosses in their rooms of the shipped world, continued from a save: the fight's shared rules
/// (boss music, no room restart, the camera cutscenes, the saved beating) and each boss's own rules.
/// </summary>
public class BossTests : IDisposable
{
    readonly WorldTests world = new WorldTests();

    public void Dispose()
    {
        world.Dispose();
        MechaItan.ResetPhase();
    }

    /// <summary>Continues slot 1, saved in the boss room of the zone with the given tools, until the boss's fight has begun.</summary>
    static T Fight<T>(string zone, int floor, int roomX, int roomY, Point tile, bool fire = true, bool portal = true, bool ice = true) where T : Enemy
    {
        SaveSlot(zone, floor, roomX, roomY, tile, profile =>
        {
            profile.FireSwordUnlocked = new Profile.Progress(fire);
            profile.PortalWandUnlocked = new Profile.Progress(portal);
            profile.IceWandUnlocked = new Profile.Progress(ice);
        });
        SelectFirstSlot();
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(T)) != null));
        var boss = (T)UnityEngine.Object.FindObjectOfType(typeof(T));
        Assert.Same(boss, Enemy.CurrentBoss);
        // The intro's camera cutscene runs until the boss's own intro is done; its dialogue closes with Attack.
        Assert.True(RunUntil(() => Services.WorldCamera.IsInCutscene));
        // Mecha Itan's intro waits for its dialogue to be closed.
        for (int i = 0; i < 80 && !(Services.Player.IgnoreRestartRoom && !Services.WorldCamera.IsInCutscene); i++)
        {
            Press("Attack");
            Run(28);
        }
        Assert.True(Services.Player.IgnoreRestartRoom && !Services.WorldCamera.IsInCutscene);
        for (int i = 0; i < 4; i++)
            Press("Attack");
        return boss;
    }

    /// <summary>Closes the dialogue of a cutscene that is showing, as the player does with Attack.</summary>
    static void CloseDialogue()
    {
        for (int i = 0; i < 40 && GameObject.Find("Cutscene") != null; i++)
        {
            Press("Attack");
            Run(28);
        }
    }

    static bool Playing(string track)
    {
        var tracks = Services.AudioManager.MusicPlayer.Tracks;
        return tracks.ContainsKey(track) && tracks[track].IsPlaying;
    }

    static NewDoor MonsterDoor { get { return UnityEngine.Object.FindObjectsOfType(typeof(NewDoor)).Cast<NewDoor>().Single(d => d.DoorType == DoorType.Monster); } }

    /// <summary>The boss dies: the death camera and animation run, its music gives way to the zone's and the room's monster door opens for good.</summary>
    static void AssertBeaten(Enemy boss, string zone, string bossTrack)
    {
        Assert.True(RunUntil(() => Services.WorldCamera.IsInCutscene, 120));
        Assert.Null(Enemy.CurrentBoss);
        Assert.True(((IBoss)boss).DeathAnimationIsRunning || RunUntil(() => ((IBoss)boss).DeathAnimationIsRunning, 300));
        Assert.True(RunUntil(() => !Services.WorldCamera.IsInCutscene && MonsterDoor.IsOpen, 1200));
        Assert.False(Playing(bossTrack));
        Assert.True(Playing(zone));
        Assert.Contains(Profile.ActiveProfile.CreateListOfUnlockedTriggers(), t => t.ZoneID == zone && t.GroupID == 0);
    }

    [Fact]
    public void DuringAFightTheBossMusicPlaysAndTheRoomIsNotRestartedAndABlockedHitDoesNoHarm()
    {
        var jenny = Fight<DeerJenny>("PORTAL", 0, 0, 0, new Point(8, 10));
        Assert.True(Playing("PORTALBOSS"));
        Assert.False(Playing("PORTAL"));
        Assert.False(MonsterDoor.IsOpen);

        PauseMenuController.Reset();
        Run(10);
        Assert.Same(jenny, UnityEngine.Object.FindObjectOfType(typeof(DeerJenny)));
        Assert.True(jenny.IsAlive);

        int health = jenny.Character.Health;
        Assert.True(jenny.CanBlock);
        jenny.Block();
        Assert.Equal(health, jenny.Character.Health);
    }

    [Fact]
    public void ThroughItsDoorThePlayerLandsFreeOfTheShutDoorAndMovesOnceTheIntroIsOver()
    {
        SaveSlot("MAINPATH", 0, 2, 1, new Point(8, 3));
        Play();
        Hold("Vertical", 1f, 60);
        Assert.True(RunUntil(() => RoomName == "FIRE0 0-0" && Services.WorldCamera.IsInCutscene));
        for (int i = 0; i < 40 && (Services.WorldCamera.IsInCutscene || Services.Player.IgnoreMoveInput || Input.Manager.CurrentLayer != Input.Layer.Game); i++)
        {
            Press("Attack");
            Run(28);
        }
        var at = Feet;
        Hold("Horizontal", -1f, 30);
        Assert.True(Feet.x < at.x - 1f);
    }

    [Fact]
    public void DeerJennyIsHitByItsOwnMagicBallSentBackAtItAndDies()
    {
        var jenny = Fight<DeerJenny>("PORTAL", 0, 0, 0, new Point(8, 10));
        Assert.True(RunUntil(() => GameObject.Find("MagicOrb(Clone)") != null, 900));
        GameObject ball = null;
        Assert.True(RunUntil(() => (ball = GameObject.Find("DeerJennyMagicBall(Clone)")) != null, 900));
        // Its shot flies off at the player, not into the boss.
        Run(20);
        int health = jenny.Character.Health;
        Assert.Equal(12, health);
        // A portal sends the ball to the tile before the boss on its way; from there it flies into the boss.
        var collider = ball.GetComponentInChildren<Core.Collision.RectCollider>();
        var from = collider.Center;
        Run(1);
        var way = collider.Center - from;
        var center = jenny.Character.Collider.Center;
        ball.GetComponents<MonoBehaviour>().OfType<Core.Collision.ITeleportable>().First().Teleport(
            new Point((int)center.x - Math.Sign(Mathf.Round(way.x * 100)), (int)center.y - Math.Sign(Mathf.Round(way.y * 100))));
        Assert.True(RunUntil(() => jenny.Character.Health == health - 1, 60));

        Run(120);
        jenny.Character.TakeDamage(jenny.Character.Health, Vector2.zero, DamageType.Bump);
        AssertBeaten(jenny, "PORTAL", "PORTALBOSS");
    }

    [Fact]
    public void TheRubyLeapsAfterEachBombFromThePadAndDropsTheMinionsOfItsHealth()
    {
        var ruby = Fight<TheRuby>("FIRE", 0, 0, 0, new Point(8, 10));
        Assert.Equal(3, ruby.Character.Health);
        Assert.True(Playing("FIREBOSS"));

        // A parry in the middle of a charge also ends the charge's hit on the player.
        var attack = ruby.transform.Find("attackCollider").GetComponent<Core.Collision.RectCollider>();
        var registered = typeof(Core.Collision.RectCollider).GetProperty("Registered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.True(RunUntil(() => (bool)registered.GetValue(attack), 900));
        ruby.Block();
        Assert.False((bool)registered.GetValue(attack));

        // A bomb that goes off away from the boss misses it; it leaps all the same and drops three fishbuns.
        BombRound(ruby, new Vector2(20.5f, 23.5f), false);
        Assert.Equal(3, ruby.Character.Health);
        // The next bomb is carried along with the boss until it explodes on it: a pancake comes with two fishbuns.
        var minions = BombRound(ruby, new Vector2(30.5f, 23.5f), true);
        Assert.Equal(2, ruby.Character.Health);
        Assert.Single(minions.OfType<Pancake>());

        ruby.Character.TakeDamage(2, Vector2.zero, DamageType.Explosion);
        AssertBeaten(ruby, "FIRE", "FIREBOSS");
    }

    [Fact]
    public void TheRubysIntroSetsUpItsFightByTheTimeTheCameraFreesThePlayerAndItHoldsThroughItsDialogue()
    {
        Vector3 at;
        var bomb = RubysFirstBomb(out at);
        Assert.Equal(at.x, bomb.transform.position.x);
        Assert.Equal(at.y + 4f, bomb.transform.position.y, 1);
    }

    /// <summary>
    /// Continues slot 1 (fire sword) in the Ruby's room: it holds where it landed while its intro dialogue shows (past OnSpawn),
    /// and a step onto a pad as soon as the camera frees the player brings its bomb (three tiles above the boss).
    /// </summary>
    internal static Bomb RubysFirstBomb(out Vector3 rubyLandedAt)
    {
        SaveSlot("FIRE", 0, 0, 0, new Point(8, 10), p => p.FireSwordUnlocked = new Profile.Progress(true));
        SelectFirstSlot();
        Assert.True(RunUntil(() => GameObject.Find("Cutscene") != null, 900));
        var ruby = (TheRuby)UnityEngine.Object.FindObjectOfType(typeof(TheRuby));
        var at = rubyLandedAt = ruby.transform.position;
        // The player reads on: the intro's OnSpawn runs under the dialogue, and the moves it starts hold.
        Run(300);
        CloseDialogue();
        Assert.Equal(at, ruby.transform.position);
        Assert.True(RunUntil(() => !Services.WorldCamera.IsInCutscene, 600));
        Services.Player.Character.SetFeetPosition(new Vector2(30.5f, 23.5f));
        Bomb bomb = null;
        Assert.True(RunUntil(() => (bomb = (Bomb)UnityEngine.Object.FindObjectOfType(typeof(Bomb))) != null, 120));
        return bomb;
    }

    /// <summary>Steps on a pad, lights the bomb it brings and, once the boss has dropped its minions, kills them so that it lands.</summary>
    static Enemy[] BombRound(TheRuby ruby, Vector2 pad, bool onTheBoss)
    {
        Services.Player.Character.SetFeetPosition(pad);
        Bomb bomb = null;
        Assert.True(RunUntil(() => (bomb = UnityEngine.Object.FindObjectsOfType(typeof(Bomb)).Cast<Bomb>().FirstOrDefault(b => !b.IsExploding)) != null, 120));
        bomb.Light();
        Assert.True(RunUntil(() =>
        {
            if (onTheBoss && !bomb.IsExploding)
            {
                var center = ruby.Character.Collider.Center;
                bomb.Teleport(new Point((int)center.x, (int)center.y));
            }
            return ruby.IsJumping;
        }, 300));

        Enemy[] minions = null;
        Assert.True(RunUntil(() => (minions = UnityEngine.Object.FindObjectsOfType(typeof(Enemy)).Cast<Enemy>().Where(e => e.SpawnedByBoss && e.IsAlive).ToArray()).Length == 3, 600));
        Run(120);
        Assert.True(ruby.IsJumping);
        foreach (var minion in minions)
            minion.Character.TakeDamage(100, Vector2.zero, DamageType.Sword);
        // A minion's heart may start its cutscene, which holds the boss until it is closed.
        Assert.True(RunUntil(() => { CloseDialogue(); return !ruby.IsJumping; }, 600));
        return minions;
    }

    static int SunCharges(TheLichousTurnip turnip)
    {
        return (int)typeof(TheLichousTurnip).GetField("sunCharges", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(turnip);
    }

    [Fact]
    public void TheLichousTurnipBurnsAfterAHitUntilIceHasPutOutItsThreeOrbsAndRagesAtOneHealth()
    {
        var turnip = Fight<TheLichousTurnip>("ICE", 0, 0, 0, new Point(8, 10));
        Assert.True(Playing("ICEBOSS"));
        // A magic ball sent back by an ice mirror hits it for one.
        turnip.Character.TakeDamage(1, Vector2.zero, DamageType.Bump);
        Assert.True(RunUntil(() => SunCharges(turnip) == 3, 60));
        // A shot of the ice wand that hits it puts out one orb.
        Assert.True(RunUntil(() => !turnip.Character.IsInvincible, 300));
        Run(60);
        Services.Player.Character.SetFeetPosition(new Vector2(21.5f, 23.5f));
        turnip.transform.position = new Vector3(29f, -16f, turnip.transform.position.z);
        Hold("Horizontal", 1f, 2);
        Press("IceWand");
        GameObject shot = null;
        Assert.True(RunUntil(() => (shot = GameObject.Find("IceBullet(Clone)")) != null, 30));
        // The boss is brought into the shot's way, a tile and a half ahead of it.
        var gap = shot.GetComponentInChildren<Core.Collision.RectCollider>().Center + new Vector2(1.5f, 0f) - turnip.transform.Find("hurtBox").GetComponent<Core.Collision.RectCollider>().Center;
        turnip.transform.position += new Vector3(gap.x, -gap.y, 0f);
        Assert.True(RunUntil(() => SunCharges(turnip) == 2, 40));
        // A hit while it burns costs it a health but lights no orb again; the test gives the health back.
        Assert.True(RunUntil(() => !turnip.Character.IsInvincible, 300));
        turnip.Character.TakeDamage(1, Vector2.zero, DamageType.Bump);
        Run(2);
        Assert.Equal(2, SunCharges(turnip));
        turnip.Character.Health++;
        // Each later touch of ice puts out one more, once the flicker of the last one has passed.
        for (int orbs = 2; orbs > 0; orbs--)
        {
            Assert.True(RunUntil(() => !turnip.Character.IsInvincible, 300));
            Run(60);
            turnip.Freeze();
            Assert.Equal(orbs - 1, SunCharges(turnip));
        }
        Assert.Equal(0, SunCharges(turnip));
        Assert.Equal(9, turnip.Character.Health);

        // At one health left it burns again and also shoots rings of fire balls as it chases.
        Run(120);
        Assert.Null(GameObject.Find("TheLichousFireBall(Clone)"));
        turnip.Character.TakeDamage(8, Vector2.zero, DamageType.Bump);
        Assert.True(RunUntil(() => SunCharges(turnip) == 3 && GameObject.Find("TheLichousFireBall(Clone)") != null, 10));

        Services.Player.Character.Health = 8; // its fire doesn't end the test
        Run(60);
        turnip.Character.TakeDamage(1, Vector2.zero, DamageType.Bump);
        AssertBeaten(turnip, "ICE", "ICEBOSS");
    }

    [Fact]
    public void FishbunjinDropsFishbunsInItsSecondPhaseAndDies()
    {
        var fishbunjin = Fight<Fishbunjin>("MASTER", 0, 0, 0, new Point(8, 10));
        Assert.Equal(15, fishbunjin.Character.Health);
        Assert.True(Playing("MASTERBOSS"));
        // It jumps about its arena, inside the room, and drops no fishbuns yet.
        for (int i = 0; i < 600; i++)
        {
            Services.Player.Character.Health = 8; // the dumbbells don't end the test
            EngineHook.Step();
            var at = fishbunjin.Character.Position;
            if (!fishbunjin.Character.Collider.enabled)
                continue; // in the air
            Assert.InRange(at.x, 18f, 33f);
            Assert.InRange(at.y, 14f, 25f);
        }
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType(typeof(Fishbun)).Cast<Fishbun>(), f => f.SpawnedByBoss && f.IsAlive);

        fishbunjin.Character.TakeDamage(5, Vector2.zero, DamageType.Sword);
        Assert.True(RunUntil(() => { Services.Player.Character.Health = 8; return UnityEngine.Object.FindObjectsOfType(typeof(Fishbun)).Cast<Fishbun>().Any(f => f.SpawnedByBoss); }, 1800));
        Assert.Same(fishbunjin, Enemy.CurrentBoss);

        Run(120);
        fishbunjin.Character.TakeDamage(10, Vector2.zero, DamageType.Sword);
        AssertBeaten(fishbunjin, "MASTER", "MASTERBOSS");
    }

    [Fact]
    public void MechaItanFightsInThePhasesOfTheToolsOwnedAndShootsInTheArtifactChestAndTheExitStair()
    {
        var itan = Fight<MechaItan>("CASTLE", 1, 3, 2, new Point(7, 6), portal: false, ice: false);
        Assert.True(Playing("FINALBOSS"));
        Assert.Equal(MechaItan.Phases.Fire, itan.CurrentPhase);
        // The room's artifact chest and exit stair stay hidden until the boss shoots them in.
        Assert.Equal(ChestPrize.Artifact, MechaItan.Chest.Prize);
        Assert.Empty(MechaItan.Chest.GetComponentsInChildren<PackedSprite>());
        Assert.Empty(MechaItan.Stairs.GetComponentsInChildren<PackedSprite>());

        itan.Character.TakeDamage(itan.Character.Health, Vector2.zero, DamageType.Explosion);
        Assert.True(RunUntil(() => Enemy.CurrentBoss == null, 1800));
        // Its death dialogue (cutscene 21a with the fire sword alone) closes with Attack.
        Assert.True(RunUntil(() => GameObject.Find("Cutscene") != null, 600));
        CloseDialogue();
        Assert.True(RunUntil(() => MechaItan.Chest.GetComponentsInChildren<PackedSprite>().Any() && !Services.WorldCamera.IsInCutscene, 3000));
        Assert.Empty(MechaItan.Stairs.GetComponentsInChildren<PackedSprite>());

        // The stair comes once the player has opened the chest, which saves the beating.
        Assert.True(RunUntil(() => !Services.Player.IgnoreMoveInput, 600));
        WalkTo(Feet.x, 48.5f);
        WalkTo(77.5f, 48.5f);
        Hold("Vertical", 1f, 30);
        Press("Attack");
        Assert.True(RunUntil(() => Profile.ActiveProfile.GotArtifact.Value, 600));
        Assert.True(Profile.ActiveProfile.DefeatedCastleBoss.Value);
        Assert.True(RunUntil(() => GameObject.Find("Cutscene") != null, 300));
        CloseDialogue();
        Assert.True(RunUntil(() => MechaItan.Stairs.GetComponentsInChildren<PackedSprite>().Any(), 1200));
        Assert.False(Playing("FINALBOSS"));
    }

    [Fact]
    public void ThePlayersDeathEndsTheFightsMusicAndTheBossComesBackWithAQuickIntro()
    {
        var fishbunjin = Fight<Fishbunjin>("MASTER", 0, 0, 0, new Point(8, 10));
        Services.Player.Character.TakeDamage(100, Vector2.zero, DamageType.Bump);
        Assert.True(RunUntil(() => !Playing("MASTERBOSS"), 600));
        Fishbunjin again = null;
        Assert.True(RunUntil(() => (again = (Fishbunjin)UnityEngine.Object.FindObjectOfType(typeof(Fishbunjin))) != fishbunjin && again != null, 600));
        Assert.Same(again, Enemy.CurrentBoss);
        // No fishbun comes first to summon it, and its music is back four seconds later.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(Fishbun)));
        Assert.True(RunUntil(() => Services.WorldCamera.IsInCutscene, 60));
        Assert.True(RunUntil(() => Playing("MASTERBOSS"), 240));
        Assert.True(RunUntil(() => Services.Player.IgnoreRestartRoom && !Services.WorldCamera.IsInCutscene, 900));
    }

    [Fact]
    public void MechaItansPhaseGoesOnToTheNextToolOwnedAndOutlastsThePlayersDeath()
    {
        var itan = Fight<MechaItan>("CASTLE", 1, 3, 2, new Point(7, 6));
        Assert.Equal(MechaItan.Phases.Fire, itan.CurrentPhase);
        itan.Character.TakeDamage(itan.Character.Health, Vector2.zero, DamageType.Explosion);
        Assert.True(RunUntil(() => itan.CurrentPhase == MechaItan.Phases.Portal, 60));
        Assert.Equal(6, itan.Character.Health);
        Assert.Same(itan, Enemy.CurrentBoss);

        Services.Player.Character.TakeDamage(100, Vector2.zero, DamageType.Bump);
        MechaItan again = null;
        Assert.True(RunUntil(() => (again = (MechaItan)UnityEngine.Object.FindObjectOfType(typeof(MechaItan))) != itan && again != null, 900));
        Assert.Equal(MechaItan.Phases.Portal, again.CurrentPhase);
    }
}
