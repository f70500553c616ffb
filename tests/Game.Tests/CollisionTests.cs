/*
 * Builds bare colliders in the collision manager, with no world loaded, and checks what one frame
 * step reports for overlapping colliders and how a placement check refuses a wall. Box places and
 * registers each collider. The Watcher is added to the update manager and logs its own Tick and
 * LateTick along with the callbacks of the colliders it watches, so a single log shows where in a
 * step those callbacks come. The constructor's engine reset runs before each test, because xUnit
 * makes a new instance for each test.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using UnityEngine;
using Xunit;

public class CollisionTests
{
    public CollisionTests()
    {
        EngineHook.Reset();
    }

    /// <summary>A registered collider, its top-left corner at (x, y) in the world (y down).</summary>
    static RectCollider Box(float x, float y, float width, float height, CollisionTags tags, CollisionTags collidesWith)
    {
        var collider = new GameObject("Box").AddComponent<RectCollider>();
        // Negating y turns a top-left corner given with y growing downward into Unity's y-up
        // position, so a box at y 0.5 sits at -0.5.
        collider.transform.position = new Vector3(x, -y, 0f);
        collider.Width = width;
        collider.Height = height;
        collider.ChangeTags(tags, collidesWith);
        // An unregistered box takes part in no collision step, as the unregister test shows.
        collider.Register();
        return collider;
    }

    /// <summary>Logs its Tick and LateTick, and the collisions of the colliders it watches.</summary>
    class Watcher : MonoBehaviour, IUpdatable
    {
        public readonly List<string> Log = new List<string>();
        public int UpdateOrder { get { return 0; } }
        public int StartOrder { get { return 0; } }
        public void Initialize() { }
        public void Cleanup() { }
        public void Tick() { Log.Add("Tick"); }
        public void LateTick() { Log.Add("LateTick"); }
        public void Watch(RectCollider collider, string name)
        {
            // The callback names the other collider by its Tag, so an unwatched box in a hit needs
            // its Tag set by hand to show in the log.
            collider.CollisionCallback += (self, other) => Log.Add(name + " hit " + other.Tag);
            collider.Tag = name;
        }
    }

    static Watcher Watching()
    {
        var watcher = new GameObject("Watcher").AddComponent<Watcher>();
        // The step calls Tick and LateTick on the watcher only once it has been added here.
        UpdateManager.Add(watcher);
        return watcher;
    }

    [Fact]
    public void OverlappingCollidersWhoseTagsMatchAreCalledBackBetweenTickAndLateTick()
    {
        var watcher = Watching();
        // The player box spans 0 to 1 on both axes and overlaps the enemy and spikes boxes, while
        // the far enemy starts at x 3 and touches nothing. The player's mask takes in Enemy but
        // not Spikes, the spikes mask takes in Player, and the enemy's mask is empty, so exactly
        // two callbacks are expected.
        watcher.Watch(Box(0f, 0f, 1f, 1f, CollisionTags.Player, CollisionTags.Enemy), "player");
        watcher.Watch(Box(0.5f, 0.5f, 1f, 1f, CollisionTags.Enemy, CollisionTags.None), "enemy");
        watcher.Watch(Box(0.5f, 0f, 1f, 1f, CollisionTags.Spikes, CollisionTags.Player), "spikes");
        watcher.Watch(Box(3f, 0f, 1f, 1f, CollisionTags.Enemy, CollisionTags.Player), "far enemy");
        EngineHook.Step();

        // Both callbacks come between Tick and LateTick of the one step.
        Assert.Equal(new[] { "Tick", "player hit enemy", "spikes hit player", "LateTick" }, watcher.Log);
    }

    [Fact]
    public void AnUnregisteredColliderStopsColliding()
    {
        var watcher = Watching();
        var enemy = Box(0.5f, 0.5f, 1f, 1f, CollisionTags.Enemy, CollisionTags.None);
        watcher.Watch(Box(0f, 0f, 1f, 1f, CollisionTags.Player, CollisionTags.Enemy), "player");
        enemy.Tag = "enemy";
        EngineHook.Step();
        // The overlap is unchanged, yet the second step logs only Tick and LateTick.
        enemy.Unregister();
        EngineHook.Step();

        Assert.Equal(new[] { "Tick", "player hit enemy", "LateTick", "Tick", "LateTick" }, watcher.Log);
    }

    [Fact]
    public void CanColliderBeHereRefusesAWall()
    {
        // By Box's top-left rule the wall spans x 2 to 3 and y 3 to 5.
        var wall = Box(2f, 3f, 1f, 2f, CollisionTags.Wall, CollisionTags.None);
        var body = Box(0f, 0f, 0.5f, 0.5f, CollisionTags.Player, CollisionTags.Wall);
        var blockers = new List<RectCollider>();

        // The blockers list receives the colliders that refuse the place, here the wall alone.
        Assert.False(CollisionManager.CanColliderBeHere(body, new Vector2(2.25f, 4f), false, blockers));
        Assert.Equal(new[] { wall }, blockers);
        // Touching the wall's side is not overlapping it.
        Assert.True(CollisionManager.CanColliderBeHere(body, new Vector2(1.5f, 4f)));
    }
}
