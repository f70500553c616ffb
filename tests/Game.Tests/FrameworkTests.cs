/*
 * Tests the update manager, the pauser and the coroutine manager by stepping the engine one fixed
 * step of 1/60 s at a time. Updatables and routines write to a shared log so that call order can
 * be asserted exactly. Each class resets EngineHook and unpauses through Pauser.Game in its
 * constructor. The coroutine tests also add a CoroutineManager component and step once before
 * reading its Manager.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Coroutines;
using UnityEngine;
using Xunit;

/// <summary>UpdateManager and Pauser, driven by stepping the engine one frame (one fixed step) at a time.</summary>
public class UpdateManagerTests
{
    /// <summary>
    /// Logs every lifecycle call as "name.Method"; with RemoveOnTick set it removes itself from the
    /// update manager during its own Tick.
    /// </summary>
    class Updatable : IUpdatable
    {
        public readonly List<string> Log;
        public readonly string Name;
        public bool RemoveOnTick;
        public Updatable(List<string> log, string name, int startOrder, int updateOrder) { Log = log; Name = name; StartOrder = startOrder; UpdateOrder = updateOrder; }
        public int UpdateOrder { get; }
        public int StartOrder { get; }
        public void Initialize() { Log.Add(Name + ".Initialize"); }
        public void Cleanup() { Log.Add(Name + ".Cleanup"); }
        public void Tick() { Log.Add(Name + ".Tick"); if (RemoveOnTick) UpdateManager.Remove(this); }
        public void LateTick() { Log.Add(Name + ".LateTick"); }
    }

    /// <summary>
    /// Starts each test with a reset engine and no layer paused.
    /// </summary>
    public UpdateManagerTests() { EngineHook.Reset(); Pauser.Game(); }

    [Fact]
    public void InitializesInStartOrderThenTicksInUpdateOrderAndCleansUpOnRemove()
    {
        var log = new List<string>();
        var a = new Updatable(log, "a", 2, 1);
        var b = new Updatable(log, "b", 1, 2) { RemoveOnTick = true };
        UpdateManager.Add(a);
        UpdateManager.Add(b, UpdateLayer.World);
        // Nothing runs at Add time; Initialize waits for the next step.
        Assert.Empty(log);

        EngineHook.Step();
        EngineHook.Step();
        // Initialize follows StartOrder (b's 1 before a's 2) and Tick follows UpdateOrder (a's 1
        // before b's 2). b removes itself in Tick and is cleaned up before the LateTick pass,
        // which reaches only a; the second step ticks a alone.
        Assert.Equal(new[] { "b.Initialize", "a.Initialize", "a.Tick", "b.Tick", "b.Cleanup", "a.LateTick", "a.Tick", "a.LateTick" }, log);

        UpdateManager.Remove(a);
        EngineHook.Step();
        // Removing outside a tick must lead to Cleanup by the end of the next step.
        Assert.Equal("a.Cleanup", log[log.Count - 1]);
    }

    [Fact]
    public void PausedLayersDoNotTick()
    {
        var log = new List<string>();
        var objects = new[] { new Updatable(log, "world", 0, 0), new Updatable(log, "default", 0, 1), new Updatable(log, "menu", 0, 2) };
        UpdateManager.Add(objects[0], UpdateLayer.World);
        UpdateManager.Add(objects[1]);
        UpdateManager.Add(objects[2], UpdateLayer.Menu);
        EngineHook.Step();

        // Clears the log, steps once and returns only the Tick entries, in update order.
        List<string> Ticked() { log.Clear(); EngineHook.Step(); return log.FindAll(s => s.EndsWith(".Tick")); }
        Pauser.Cutscene();
        // A cutscene pauses only the World layer.
        Assert.Equal(new[] { "default.Tick", "menu.Tick" }, Ticked());
        Pauser.PauseMenu();
        // The pause menu sets the Pause layer's flag and leaves only Menu objects ticking.
        Assert.True(UpdateManager.GetPause(UpdateLayer.Pause));
        Assert.Equal(new[] { "menu.Tick" }, Ticked());
        Pauser.Game();
        Assert.Equal(new[] { "world.Tick", "default.Tick", "menu.Tick" }, Ticked());

        // Removed so they stop ticking into later tests, which share the static update manager.
        foreach (var o in objects) UpdateManager.Remove(o);
    }

    [Fact]
    public void TimerCountsOnlyWhileItsLayerRuns()
    {
        // 0.5 s on the World layer: 15 steps of 1/60 s make it half done.
        var timer = new Core.Timer(0.5f, UpdateLayer.World);
        for (int i = 0; i < 15; i++) EngineHook.Step();
        // The map pauses World, so sixty more steps leave Percent at 0.5.
        Pauser.Map();
        for (int i = 0; i < 60; i++) EngineHook.Step();
        Assert.Equal(0.5f, timer.Percent, 2);
        Pauser.Game();
        // After unpausing, 15 steps would reach 0.5 s; 16 leave one step to spare.
        for (int i = 0; i < 16; i++) EngineHook.Step();
        Assert.True(timer.Done);
    }
}

/// <summary>The coroutine manager as the game reaches it: through a CoroutineManager component.</summary>
public class CoroutineTests
{
    readonly Coroutines.Manager manager;
    readonly List<string> log = new List<string>();

    public CoroutineTests()
    {
        EngineHook.Reset();
        Pauser.Game();
        // One step starts the component before its Manager is read.
        var services = new GameObject("Services").AddComponent<CoroutineManager>();
        EngineHook.Step();
        manager = services.Manager;
    }

    IEnumerator Logging(string name, int steps)
    {
        for (int i = 0; i < steps; i++) { log.Add(name + i); yield return null; }
    }

    IEnumerator Nesting()
    {
        log.Add("outer");
        // Yielding an IEnumerator runs it as a nested routine, and the outer one resumes only
        // after it ends.
        yield return Logging("inner", 2);
        log.Add("outer again");
    }

    [Fact]
    public void RunsFromTheNextTickAndWaitsForNestedRoutines()
    {
        var id = manager.StartCoroutine(Nesting());
        // Starting runs nothing until the next step.
        Assert.Empty(log);
        EngineHook.Step();
        // The first step runs the outer routine and the nested one's first entry in the same tick.
        Assert.Equal(new[] { "outer", "inner0" }, log);
        EngineHook.Step();
        Assert.Equal(new[] { "outer", "inner0", "inner1" }, log);
        EngineHook.Step();
        // The third step ends the inner loop and resumes the outer routine, which then finishes,
        // so its id is no longer active.
        Assert.Equal("outer again", log[3]);
        Assert.False(id.Active);
    }

    IEnumerator Waiting(float seconds, UpdateLayer layer)
    {
        yield return Core.Utility.Coroutines.WaitForTime(seconds, layer);
        log.Add("waited");
    }

    [Fact]
    public void WaitsByTimeOnItsLayer()
    {
        manager.StartCoroutine(Waiting(0.5f, UpdateLayer.World));
        // WorldUnscaled keeps counting while World is paused.
        manager.StartCoroutine(Waiting(0.5f, UpdateLayer.WorldUnscaled));
        EngineHook.Step();
        Pauser.Chest();
        for (int i = 0; i < 29; i++) EngineHook.Step();
        Assert.Empty(log);
        // At 1/60 s a step, 0.5 s is 30 steps; 29 after the chest pause are not enough, and two
        // more finish only the unscaled wait.
        EngineHook.Step();
        EngineHook.Step();
        Assert.Equal(new[] { "waited" }, log);
        Pauser.Game();
        // Once World runs again, 31 steps finish its wait too.
        for (int i = 0; i < 31; i++) EngineHook.Step();
        Assert.Equal(new[] { "waited", "waited" }, log);
    }

    [Fact]
    public void StopRunsTheFinalizerOnce()
    {
        var ended = new List<ICoroutineID>();
        // The finalizer receives each routine's id when it ends.
        var id = manager.StartCoroutine(Logging("step", 100), ended.Add);
        var finished = manager.StartCoroutine(Logging("short", 1), ended.Add);
        // Two steps finish the one-entry routine, whose id reaches the finalizer first.
        EngineHook.Step();
        EngineHook.Step();
        id.Stop();
        // Stopping twice, and then through a null id, must neither throw nor call the finalizer
        // again.
        id.Stop();
        ((ICoroutineID)null).Stop();
        EngineHook.Step();
        // The stopped routine's finalizer runs once, on the following step, and its third entry
        // never logs.
        Assert.Equal(new[] { finished, id }, ended);
        Assert.DoesNotContain("step2", log);
        Assert.Equal(0, manager.RunningCount);
    }

    [Fact]
    public void PausedLayerOrRoutineHolds()
    {
        var held = manager.StartCoroutine(Logging("default", 10));
        manager.StartCoroutine(Logging("menu", 10), null, CoroutineLayer.Menu);
        // The pause menu holds the default layer, so only the menu routine logs.
        Pauser.PauseMenu();
        EngineHook.Step();
        Assert.Equal(new[] { "menu0" }, log);
        Pauser.Game();
        // A paused routine holds even while its layer runs.
        held.Pause();
        EngineHook.Step();
        held.Resume();
        EngineHook.Step();
        // After Resume, within one step the default routine logs before the menu one.
        Assert.Equal(new[] { "menu0", "menu1", "default0", "menu2" }, log);
    }
}
