// The sound, music and sprite managers as the game uses them through Services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using UnityEngine;
using World.Factories;
using World.Interfaces;
using Xunit;

public class ManagerTests
{
    /// <summary>Sets one of the services the game publishes (Services.Initialize sets them from its scene).</summary>
    static void Publish(string service, object value) { typeof(Services).GetProperty(service).SetValue(null, value); }

    /// <summary>
    /// Collects each object the fake world is asked to add, so tests can check that the audio
    /// manager and music player registered.
    /// </summary>
    static readonly List<IWorldObject> worldObjects = new List<IWorldObject>();
    /// <summary>
    /// Transform of the inactive world camera; sounds, music tracks and reverb zones are looked up
    /// under it.
    /// </summary>
    static Transform listener;

    static IFloor Floor(string zone, int index)
    {
        // The floor answers only Index and Zone; any other member gets its type's default through
        // Fake.
        return Fake.Of<IFloor>(("Index", index), ("Zone", Fake.Of<IZone>(("Name", zone))));
    }

    /// <summary>A door into a room on the zone's floor, as the world passes it on a zone change.</summary>
    static ITransportationObject DoorTo(string zone, int floor)
    {
        var room = Fake.Of<IRoomID>(("Data", new RoomSetupData { Floor = Floor(zone, floor), Index = new Point(1, 1) }));
        // Nested fakes: the door's Target is another door whose RoomID leads to a room on that
        // floor.
        return Fake.Of<ITransportationObject>(("Target", Fake.Of<ITransportationObject>(("RoomID", room))));
    }

    /// <summary>The audio manager started in a world whose active zone is MAINPATH, floor 0.</summary>
    static AudioManager StartAudio()
    {
        // The multiplier is reset because it is static and the music test changes it.
        EngineHook.Reset();
        worldObjects.Clear();
        MusicPlayer.MusicMultiplier = 1f;
        // The fake world reports MAINPATH floor 0 as active and routes AddObject into
        // worldObjects.
        Publish("World", Fake.Of<IWorld>(("ActiveZone", Fake.Of<IZone>(("Name", "MAINPATH"))), ("ActiveFloor", Floor("MAINPATH", 0)),
            ("AddObject", (Action<IWorldObject>)worldObjects.Add)));
        // The listener is the world camera; it is not started here.
        var camera = new GameObject("WorldCamera");
        camera.SetActive(false);
        Publish("WorldCamera", camera.AddComponent<WorldCamera>());
        listener = camera.transform;
        var coroutines = new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
        // The audio manager comes from its resource prefab and is published before the first step.
        var audio = (AudioManager)UnityEngine.Object.Instantiate(Resources.Load("Managers/AudioManager", typeof(AudioManager)));
        Publish("AudioManager", audio);
        EngineHook.Step();
        // The coroutine manager's Manager is read only after a step has run the component, as in
        // the coroutine tests.
        Publish("CoroutineManager", coroutines.Manager);
        EngineHook.Step();
        return audio;
    }

    static void Steps(int n) { for (int i = 0; i < n; i++) EngineHook.Step(); }

    static AudioSource Sound(string name, float length)
    {
        var source = new GameObject(name).AddComponent<AudioSource>();
        source.playOnAwake = false;
        // playOnAwake is off so creating the source plays nothing; the clip carries only a length.
        source.clip = new AudioClip { length = length };
        return source;
    }

    /// <summary>
    /// Searches inactive children too, keeping only sources that are playing.
    /// </summary>
    static AudioSource[] Playing() { return listener.GetComponentsInChildren<AudioSource>(true).Where(s => s.isPlaying).ToArray(); }

    /// <summary>
    /// Tracks are children of the listener named "bg_" plus the track name.
    /// </summary>
    static AudioSource Music(string track) { return listener.Find("bg_" + track).GetComponent<AudioSource>(); }

    [Fact]
    public void SoundEffectsKeepTheirCooldownAndPauseWithTheirLayer()
    {
        var audio = StartAudio();
        var hit = Sound("Hit", 0.25f);

        audio.PlayOneShot(hit, AudioManager.AudioLayer.World, 0f, "hit", 0.5f);
        // The second play with the same key inside the 0.5 s cooldown is dropped, so only one
        // source plays.
        audio.PlayOneShot(hit, AudioManager.AudioLayer.World, 0f, "hit", 0.5f);
        Assert.Single(Playing());
        // 31 steps outlast the 0.25 s clip and the 0.5 s cooldown (30 steps); the finished copy is
        // gone and the key may play again.
        Steps(31);
        Assert.Empty(listener.GetComponentsInChildren<AudioSource>(true));
        audio.PlayOneShot(hit, AudioManager.AudioLayer.World, 0f, "hit", 0.5f);
        Assert.Single(Playing());

        audio.SwitchLayer(AudioManager.AudioLayer.World);
        // With a 0.1 s delay the loop does not start at once, but is playing after 10 steps (about
        // 0.17 s).
        var loop = audio.Play(Sound("Loop", 10f), AudioManager.AudioLayer.World, 0.1f);
        Assert.False(loop.isPlaying);
        Steps(10);
        Assert.True(loop.isPlaying);
        // Switching to the pause-menu layer pauses world-layer sounds, and switching back resumes
        // them.
        audio.SwitchLayer(AudioManager.AudioLayer.PauseMenu);
        Assert.False(loop.isPlaying);
        audio.SwitchLayer(AudioManager.AudioLayer.World);
        Assert.True(loop.isPlaying);
    }

    [Fact]
    public void ReverbFollowsTheZoneAndFloor()
    {
        var audio = StartAudio();
        Func<string> reverb = () => listener.GetComponentsInChildren<AudioReverbZone>(true).Single().name;
        // The audio manager registered with the world, and MAINPATH floor 0 gives the outdoors
        // reverb.
        Assert.Contains(audio, worldObjects);
        Assert.Equal("Outdoors(Clone)", reverb());

        // Entering floor 1 of the castle gives the cave reverb after one step.
        audio.ZoneTransitionBegin(DoorTo("CASTLE", 1), false);
        EngineHook.Step();
        Assert.Equal("Cave(Clone)", reverb());

        // With the second argument true the reverb stays as it was; with false, castle floor 0
        // gives the dungeon reverb.
        audio.ZoneTransitionBegin(DoorTo("CASTLE", 0), true);
        EngineHook.Step();
        Assert.Equal("Cave(Clone)", reverb());
        audio.ZoneTransitionBegin(DoorTo("CASTLE", 0), false);
        EngineHook.Step();
        Assert.Equal("Dungeon(Clone)", reverb());
    }

    [Fact]
    public void MusicFollowsZonesAndBossesAndComesBackAfterDeath()
    {
        var music = StartAudio().MusicPlayer;

        // Starting in MAINPATH plays its track and registers the music player with the world.
        music.PlayerStart("MAINPATH", 0, new Point(3, 2));
        Assert.Contains(music, worldObjects);
        Assert.True(Music("MAINPATH").isPlaying);

        music.StopAllMusic();
        // A boss spawn plays the boss track alone.
        music.BossSpawn("MASTERBOSS");
        Assert.Equal(new[] { Music("MASTERBOSS") }, Playing());
        Steps(60);
        // Sixty steps are one second of the boss track.
        Assert.InRange(music.Tracks["MASTERBOSS"].CurrentTime, 0.9f, 1.1f);

        // Seventy steps after the boss dies, only the zone's track plays again.
        music.BossDied("MASTERBOSS");
        Steps(70);
        Assert.Equal(new[] { Music("MAINPATH") }, Playing());

        ((IWorldObject)music).ZoneTransitionBegin(DoorTo("CASTLE", 0), false);
        // A zone change through the world-object interface switches to the castle track within 70
        // steps.
        Steps(70);
        Assert.Equal(new[] { Music("CASTLE") }, Playing());

        MusicPlayer.MusicMultiplier = 0.5f;
        // The static multiplier sets the playing track's volume at once.
        Assert.Equal(0.5f, Music("CASTLE").volume);

        // Stopping with true fades out: the track still plays at once and is silent 70 steps
        // later.
        music.StopAllMusic(true);
        Assert.True(Music("CASTLE").isPlaying);
        Steps(70);
        Assert.Empty(Playing());
        // The castle track, not among the names passed, comes back.
        music.RestartPreviousTracks(new[] { "ICEBOSS", "FIREBOSS", "PORTALBOSS", "FINALBOSS", "MASTERBOSS" });
        Assert.Equal(new[] { Music("CASTLE") }, Playing());
    }

    [Fact]
    public void SpriteAnimationsAreMadeByNameAndPlayed()
    {
        EngineHook.Reset();
        // The animation manager needs only the world's active tileset index.
        Publish("World", Fake.Of<IWorld>(("ActiveTilesetIndex", 0)));
        var animations = (AnimationManager)UnityEngine.Object.Instantiate(Resources.Load("Managers/AnimationManager", typeof(AnimationManager)));
        EngineHook.Step();
        var container = new GameObject("Heart").transform;

        var heart = animations.CreateAnimation("Heart", container);
        Assert.Equal(container, heart.Transform.parent);
        bool ended = false;
        heart.ReachedEnd += _ => ended = true;
        heart.Play("Land");
        Steps(8);
        Assert.False(ended);
        // Eight steps into "Land" it is on frame 1 and not yet ended; twelve more end it and set
        // IsDone.
        Assert.Equal(1, heart.GetAnimation("Land").CurrentFrame);
        Steps(12);
        Assert.True(ended && heart.IsDone);

        heart.PlayLoop("Air");
        Steps(120);
        // A looping animation never reports done, even after 120 steps.
        Assert.False(heart.IsDone);
        Assert.Throws<ArgumentException>(() => animations.CreateAnimation("Nothing", container));
    }
}

/// <summary>An interface implemented on the fly: each member answers with the value given under its
/// name (a delegate is called with the arguments), any other with its type's default.</summary>
public class Fake : DispatchProxy
{
    /// <summary>
    /// Member values by name, filled by Of; getters are looked up without their "get_" prefix.
    /// </summary>
    Dictionary<string, object> members = new Dictionary<string, object>();

    public static T Of<T>(params (string name, object value)[] members)
    {
        var fake = Create<T, Fake>();
        // The proxy is cast back to Fake to fill its dictionary; a repeated name keeps the last
        // value.
        foreach (var (name, value) in members) ((Fake)(object)fake).members[name] = value;
        return fake;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        var name = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
        // A delegate is called with the call's arguments, so AddObject can be an Action that adds
        // to a list; any other value is returned as is. Setters keep their "set_" name and fall
        // through unless given under it.
        if (members.TryGetValue(name, out var value)) return value is Delegate d ? d.DynamicInvoke(args) : value;
        // Unset members return a new default instance for value types and null for reference types
        // and void.
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
