using System;
using System.Collections;
using System.IO;
using System.Linq;
using Core;
using UnityEngine;
using World;
using World.Interfaces;
using Xunit;

/// <summary>
/// The world on the shipped data, played through the host's scenes from the title menu: start-up,
/// spawning, room building, room changes and what opens doors.
/// </summary>
public class WorldTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "worldtests-" + Guid.NewGuid());

    public WorldTests()
    {
        EngineHook.Reset();
        EngineHook.PersistentDataPath = folder;
        Platform.Current = Platform.Platforms.Windows;
        Host.Boot();
    }

    public void Dispose()
    {
        // The game's objects go first, so the update manager drops them before the engine's reset.
        foreach (GameObject root in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null && g.name != "UpdateManager"))
            UnityEngine.Object.DestroyImmediate(root);
        Run(20);
        EngineHook.Reset();
        Pauser.Game();
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    internal static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            EngineHook.Step();
    }

    internal static void Press(string button)
    {
        EngineHook.SetButton(button, true);
        EngineHook.Step();
        EngineHook.SetButton(button, false);
        EngineHook.Step();
    }

    internal static void Hold(string axis, float value, int frames)
    {
        EngineHook.SetAxis(axis, value);
        Run(frames);
        EngineHook.SetAxis(axis, 0f);
    }

    /// <summary>Until the condition holds, at most the given frames; false if it never did.</summary>
    internal static bool RunUntil(Func<bool> condition, int frames = 600)
    {
        for (int i = 0; i < frames && !condition(); i++)
            EngineHook.Step();
        return condition();
    }

    /// <summary>Slot 1 of the title menu: Start, then the first file.</summary>
    internal static void SelectFirstSlot()
    {
        Run(30);
        Press("MenuAccept");
        Run(30);
        Press("MenuAccept");
    }

    /// <summary>Saves slot 1 at a tile of the given room (counted from its top-left tile), with the opening cutscene seen, through the game's own save code.</summary>
    internal static void SaveSlot(string zone, int floor, int roomX, int roomY, Point tile, Action<Profile> edit = null)
    {
        var manager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
        var profile = new Profile(1, manager.GlobalProfile);
        profile.CurrentRoom = new RoomVariable<Point>(zone, floor, roomX, roomY, Core.Utility.Position.ToTilePositionFromRoom(new Point(roomX, roomY)) + tile);
        profile.SetCutsceneWatched(0, true);
        if (edit != null)
            edit(profile);
        var id = new Coroutines.Manager("test").StartCoroutine(manager.ProFileInterface.Save(profile, manager.GlobalProfile));
        while (id.Step()) { }
    }

    internal static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

    internal static GlobalProfile Global { get { return GameObject.Find("Profile Manager").GetComponent<ProfileManager>().GlobalProfile; } }

    /// <summary>Starts slot 1 and waits until the player stands in the world and can move.</summary>
    internal static Player Play()
    {
        SelectFirstSlot();
        Assert.True(RunUntil(() => Services.Player != null && Services.Player.Animator != null && !Services.Player.IgnoreMoveInput
            && Input.Manager.CurrentLayer == Input.Layer.Game));
        Run(5);
        return Services.Player;
    }

    internal static Vector2 Feet { get { return Services.Player.Character.FeetPosition; } }

    internal static string RoomName { get { var data = Services.World.ActiveRoomID.Data; return data.Floor.Zone.Name + data.Floor.Index + " " + data.Index.X + "-" + data.Index.Y; } }

    /// <summary>Walks toward a point of the world (y down), one axis after the other.</summary>
    internal static void WalkTo(float x, float y)
    {
        WalkAxis("Horizontal", () => x - Feet.x);
        WalkAxis("Vertical", () => Feet.y - y);
    }

    static void WalkAxis(string axis, Func<float> distance)
    {
        for (int i = 0; i < 600 && Mathf.Abs(distance()) > 0.1f && !Services.World.TransitionActive; i++)
        {
            EngineHook.SetAxis(axis, Mathf.Sign(distance()));
            EngineHook.Step();
        }
        EngineHook.SetAxis(axis, 0f);
    }

    internal static void WaitForRoomChange()
    {
        Assert.True(RunUntil(() => Services.World.TransitionActive, 60));
        Assert.True(RunUntil(() => !Services.World.TransitionActive && !Services.Player.IgnoreMoveInput));
    }

    [Fact]
    public void NewGameFromTheTitleMenuReachesTheWorldAndThePlayerWalks()
    {
        SelectFirstSlot();
        Assert.True(RunUntil(() => Application.loadedLevelName == "World"));
        Assert.True(RunUntil(() => Services.Player != null));
        Assert.Equal("MAINPATH0 0-0", RoomName);
        Assert.Equal(new Vector3(21, -19, 0), new Vector3(Services.Player.transform.position.x, Services.Player.transform.position.y, 0));

        // The opening cutscene plays first; its steps go on with Attack.
        Assert.True(RunUntil(() => GameObject.Find("Cutscene") != null));
        for (int i = 0; i < 6 && GameObject.Find("Cutscene") != null; i++)
        {
            Press("Attack");
            Run(40);
        }
        Assert.True(RunUntil(() => !Services.Player.IgnoreMoveInput && Input.Manager.CurrentLayer == Input.Layer.Game));

        float x = Services.Player.transform.position.x;
        Hold("Horizontal", 1f, 60);
        Assert.True(Services.Player.transform.position.x > x + 2f);
    }

    [Fact]
    public void TheWorldIsBuiltWithItsManagersAndTickedThroughIttleWorld()
    {
        SaveSlot("MAINPATH", 0, 1, 0, new Point(3, 6));
        Play();
        Assert.NotNull(Services.AudioManager);
        Assert.NotNull(Services.HUD);
        Assert.NotNull(Services.WorldCamera);
        Assert.NotNull(Services.CameraEffects);
        Assert.NotNull(GameObject.Find("Services/World").GetComponent<IttleWorld>());

        // A room change started now only goes on while the update manager ticks the world.
        var door = UnityEngine.Object.FindObjectsOfType(typeof(NewDoor)).Cast<NewDoor>().First(d => d.Direction == Direction.East);
        Services.World.ChangeRoom(door.Me);
        Assert.True(Services.World.TransitionActive);
        Assert.True(RunUntil(() => !Services.World.TransitionActive, 120));
        Assert.Equal("MAINPATH0 2-0", RoomName);
    }

    [Fact]
    public void ThePlayerSpawnsWhereTheSaveLeftOff()
    {
        SaveSlot("MAINPATH", 0, 3, 0, new Point(4, 6));
        Play();
        Assert.Equal("MAINPATH0 3-0", RoomName);
        Assert.Equal(72f, Services.Player.transform.position.x, 1);
        Assert.Equal(-19f, Services.Player.transform.position.y, 1);
    }

    [Fact]
    public void ARoomIsBuiltFromItsScreensCollisionTextsAndObjects()
    {
        SaveSlot("MAINPATH", 0, 4, 0, new Point(2, 6));
        Play();
        // A room two screens wide: a mesh and a collision text for each screen.
        var room = (Room)Services.World.ActiveRoom;
        Assert.Equal(34, room.Width);
        Assert.NotNull(room.Transform.Find("Mesh5-1"));
        Assert.NotNull(room.Transform.Find("Mesh6-1"));
        Assert.Equal(TileType.Wall, Services.World.GetTileTypeAt(new Point(85, 13)));
        Assert.Equal(TileType.Wall, Services.World.GetTileTypeAt(new Point(118, 16)));
        Assert.Equal(TileType.Floor, Services.World.GetTileTypeAt(new Point(107, 19)));
        Assert.False(Core.Collision.CollisionManager.CanColliderBeHere(Services.Player.Character.Collider, new Vector2(118, 16)));
        // Shadows under the walls, and the room's objects where the data puts them.
        Assert.NotEmpty(room.GetComponentsInChildren<WallShadow>());
        var block = (World.Settings.Block)UnityEngine.Object.FindObjectsOfType(typeof(World.Settings.Block)).First(b => !(b is BombBlock));
        Assert.Equal(new Vector2(90, 16), block.WorldPosition);
    }

    [Fact]
    public void RoomChangesScrollOnAFloorAndFadeAcrossZonesTellingEveryWorldObject()
    {
        SaveSlot("MAINPATH", 0, 1, 1, new Point(13, 6));
        Play();
        var calls = new System.Collections.Generic.List<string>();
        Services.World.AddObject(new Recorder(calls));

        // A door to a room of the same floor: the pre-transition, then the room scroll.
        WalkTo(51f, 32.5f);
        WaitForRoomChange();
        Assert.Equal("MAINPATH0 2-1", RoomName);
        Assert.Equal(new[] { "PreRoomTransitionBegin", "PreRoomTransitionEnd", "RoomTransitionBegin", "RoomTransitionEnd" }, calls.Where(c => !c.EndsWith("Tick")).ToArray());
        Assert.Null(GameObject.Find("Room mainpath1 1-1"));

        // Stairs to another zone: the pre-transition, then a fade out and in; the game saves at the end of the fade out.
        WalkTo(50.5f, 32.5f);
        WaitForRoomChange();
        calls.Clear();
        WalkTo(42.5f, 32.5f);
        WaitForRoomChange();
        Assert.Equal("CAVE0 0-0", RoomName);
        Assert.Equal(new[] { "PreRoomTransitionBegin", "PreRoomTransitionEnd", "ZoneTransitionBegin", "ZoneTransitionFadeOutEnd", "ZoneTransitionFadeInBegin", "ZoneTransitionEnd" },
            calls.Where(c => !c.EndsWith("Tick")).ToArray());
        Assert.True(RunUntil(() => Services.ProfileManager.ActiveProfile.CurrentRoom.ZoneID == "CAVE", 60));
    }

    [Fact]
    public void WalkingOffAnEdgeScrollsToTheNextRoomAndBackOnlyWhenFacingOut()
    {
        SaveSlot("MAINPATH", 0, 0, 0, new Point(14, 6));
        Play();
        WalkTo(37f, Feet.y);
        WaitForRoomChange();
        Assert.Equal("MAINPATH0 1-0", RoomName);
        // The player lands on the edge of the new room, facing in: that does not scroll back.
        Assert.True(Feet.x < 35.5f);
        Run(60);
        Assert.False(Services.World.TransitionActive);

        WalkTo(27f, Feet.y);
        WaitForRoomChange();
        Assert.Equal("MAINPATH0 0-0", RoomName);
    }

    internal static T Find<T>(Func<T, bool> which) where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().First(which);
    }

    [Fact]
    public void AnOpenDoorLeadsToItsLinkedDoorAndALockedOneHoldsThePlayerBack()
    {
        SaveSlot("MAINPATH", 0, 1, 0, new Point(8, 9));
        Play();
        // The south door waits for the room's pressure pad: the player walks into it and stays.
        var locked = Find<NewDoor>(d => d.Direction == Direction.South);
        Assert.False(locked.IsOpen);
        Hold("Vertical", -1f, 90);
        Assert.False(Services.World.TransitionActive);
        Assert.Equal("MAINPATH0 1-0", RoomName);
        Assert.True(Feet.y < 25f);

        // The east door is open: walking through it puts the player in front of the door it links to.
        var open = Find<NewDoor>(d => d.Direction == Direction.East);
        WalkTo(47.5f, 19.5f);
        WalkTo(51f, 19.5f);
        WaitForRoomChange();
        Assert.Equal("MAINPATH0 2-0", RoomName);
        var arrival = Find<NewDoor>(d => d.Direction == Direction.West);
        Assert.Same(arrival.Me, open.LinkedDoor);
        Assert.Equal(arrival.PlayerPosition.x, Feet.x, 1);
    }

    [Fact]
    public void StairsTakeThePlayerToTheOtherFloorAndBackOnceSteppedOffAndOnAgain()
    {
        SaveSlot("MAINPATH", 0, 1, 1, new Point(8, 9));
        Play();
        WalkTo(42.5f, 32.5f);
        WaitForRoomChange();
        Assert.Equal("CAVE0 0-0", RoomName);
        Assert.Equal(1, Services.World.ActiveZone.Name == "CAVE" ? 1 : 0);

        // Arriving on the stairs does not take the player straight back.
        Run(60);
        Assert.False(Services.World.TransitionActive);
        WalkTo(Feet.x, 22.5f);
        WalkTo(25.5f, 19.5f);
        WaitForRoomChange();
        Assert.Equal("MAINPATH0 1-1", RoomName);
    }

    [Fact]
    public void AChestOpensTheWarpsOfItsRoomAndAWarpTakesThePlayerToItsLink()
    {
        SaveSlot("MAINPATH", 0, 3, 0, new Point(8, 6));
        Play();
        var warp = Find<Warp>(w => true);
        Assert.False(warp.IsOpen);

        // Hitting the chest with the stick opens it, and with it the warp.
        Hold("Vertical", 1f, 60);
        Press("Attack");
        Assert.True(RunUntil(() => warp.IsOpen, 300));
        Assert.True(Services.ProfileManager.ActiveProfile.IsWarpActive(warp.WarpID));
        Assert.True(RunUntil(() => !Services.Player.IgnoreMoveInput && Input.Manager.CurrentLayer == Input.Layer.Game, 600));

        WalkTo(76.5f, 21.5f);
        // Stepping on it shows the warp-out particle on the pad before the room changes.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>(), t => t.parent == null && t.name == "Particle(Clone)" && t.position == warp.transform.position + new Vector3(0.5f, -0.5f, 0f));
        WaitForRoomChange();
        Assert.Equal("MAINPATH0 0-1", RoomName);
        // The warp there is open too (the same warp id), and standing on it does not warp back.
        Run(60);
        Assert.True(Find<Warp>(w => true).IsOpen);
        Assert.Equal("MAINPATH0 0-1", RoomName);
    }

    [Fact]
    public void APressurePadOpensTheDoorOfItsGroupAndTheSaveKeepsItOpen()
    {
        SaveSlot("MAINPATH", 0, 1, 0, new Point(4, 7));
        Play();
        var door = Find<NewDoor>(d => d.Direction == Direction.South);
        Assert.False(door.IsOpen);
        WalkTo(38.5f, 22.5f);
        Assert.True(RunUntil(() => door.IsOpen, 30));
        Assert.Contains(Services.ProfileManager.ActiveProfile.CreateListOfUnlockedTriggers(),
            t => t.ZoneID == "MAINPATH" && t.RoomX == 1 && t.RoomY == 0 && t.GroupID == door.TriggerGroup.GroupID);

        // Saved and quit to the title: started again, the group is open from the start.
        Services.ProfileManager.SaveActive(true);
        PauseMenuController.RunCommand("quit");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Intro05"));
        Play();
        door = Find<NewDoor>(d => d.Direction == Direction.South);
        Assert.True(door.IsOpen);
        WalkTo(42.5f, 23.5f);
        WalkTo(42.5f, 26f);
        WaitForRoomChange();
        Assert.Equal("MAINPATH0 1-1", RoomName);
    }

    [Fact]
    public void TheMonsterDoorOpensWhenTheRoomsEnemiesAreDead()
    {
        SaveSlot("MAINPATH", 0, 2, 0, new Point(2, 6));
        Play();
        var door = Find<NewDoor>(d => d.DoorType == DoorType.Monster);
        var room = (Room)Services.World.ActiveRoom;
        Assert.Equal(2, room.Enemies.Count);
        Assert.True(RunUntil(() => room.Enemies.All(e => e.IsAlive), 120));
        Assert.False(door.IsOpen);

        room.Enemies[0].Character.TakeDamage(100, Vector2.zero, DamageType.Sword);
        Assert.True(RunUntil(() => !room.Enemies[0].IsAlive, 300));
        Run(60);
        Assert.False(door.IsOpen);

        room.Enemies[1].Character.TakeDamage(100, Vector2.zero, DamageType.Sword);
        Assert.True(RunUntil(() => door.IsOpen, 300));
    }

    [Fact]
    public void ALevelFileBuildsItsRoomsFromTheMeshesCollisionTextsAndAtlasOfItsFolder()
    {
        string level = Path.Combine(folder, "level.lvl"), dir = Path.Combine(folder, "level");
        Directory.CreateDirectory(dir);
        File.WriteAllText(level, "{ \"zones\": [ { \"name\": \"MAINPATH\", \"floors\": [ { \"rooms\": [ { \"index\": [0, 0], \"objects\": [ { \"type\": \"Player_Spawn\", \"tile\": [3, 4] } ] } ] } ] } ] }");
        File.WriteAllText(Path.Combine(dir, "col_room1-1.txt"), "Wall 0 0 17 1\nWall 6 4 2 2\n");
        File.WriteAllText(Path.Combine(dir, "room1-1.obj"), "v 0 0 0\nv 17 0 0\nv 0 13 0\nvt 0 0\nvt 1 0\nvt 0 1\nf 1/1 2/2 3/3\n");
        File.WriteAllText(Path.Combine(dir, "room1-1fx.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 0 1\nf 1/1 2/2 3/3\n");
        File.WriteAllBytes(Path.Combine(dir, "level_atlas.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 64, 0, 0, 0, 32 });

        // The menu clears the level path on starting; it is set while the Load scene shows.
        SelectFirstSlot();
        Assert.True(RunUntil(() => Application.loadedLevelName == "Load"));
        Load.Path = level;
        try
        {
            Assert.True(RunUntil(() => Services.Player != null));
            Assert.Equal(new Vector2(20, 17), (Vector2)Services.Player.GetComponent<Position2D>().Position);
            var mesh = Services.World.ActiveRoom.Transform.Find("Mesh1-1");
            Assert.Equal(3, mesh.GetComponent<MeshFilter>().mesh.vertices.Length);
            Assert.Equal(64, mesh.renderer.material.mainTexture.width);
            Assert.Equal(TileType.Wall, Services.World.GetTileTypeAt(new Point(24, 18)));
            Run(5);
            Assert.False(Core.Collision.CollisionManager.CanColliderBeHere(Services.Player.Character.Collider, new Vector2(23.5f, 17.5f)));
        }
        finally
        {
            Load.Path = null;
        }
    }

    class Recorder : IWorldObject
    {
        readonly System.Collections.Generic.List<string> calls;
        public Recorder(System.Collections.Generic.List<string> calls) { this.calls = calls; }
        public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) { calls.Add("PreRoomTransitionBegin"); }
        public void PreRoomTransitionTick(float f) { calls.Add("PreRoomTransitionTick"); }
        public void PreRoomTransitionEnd() { calls.Add("PreRoomTransitionEnd"); }
        public void RoomTransitionBegin(ITransportationObject triggeredObject) { calls.Add("RoomTransitionBegin"); }
        public void RoomTransitionTick(float f) { calls.Add("RoomTransitionTick"); }
        public void RoomTransitionEnd() { calls.Add("RoomTransitionEnd"); }
        public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) { calls.Add("ZoneTransitionBegin"); }
        public void ZoneTransitionFadeOutTick(float f) { calls.Add("ZoneTransitionFadeOutTick"); }
        public void ZoneTransitionFadeOutEnd() { calls.Add("ZoneTransitionFadeOutEnd"); }
        public void ZoneTransitionFadeInBegin() { calls.Add("ZoneTransitionFadeInBegin"); }
        public void ZoneTransitionFadeInTick(float f) { calls.Add("ZoneTransitionFadeInTick"); }
        public void ZoneTransitionEnd() { calls.Add("ZoneTransitionEnd"); }
    }
}
