/*
 * Drives the input manager through EngineHook axes and mouse, checking that bound actions fire
 * only on the current layer, that movement reaches its callback in world directions, and that
 * mouse handlers are called by priority. Each test resets the engine and adds a fresh Manager
 * component.
 */
using System.Collections.Generic;
using Input;
using UnityEngine;
using Xunit;
using static WorldTests;

public class InputTests
{
    public InputTests()
    {
        EngineHook.Reset();
        new GameObject("Input").AddComponent<Manager>();
    }

    [Fact]
    public void BoundActionFiresOnlyOnItsLayer()
    {
        var presses = new List<InputAction>();
        Manager.Bind("Attack", presses.Add, Layer.Overworld);
        Manager.CurrentLayer = Layer.Pause;
        // Press comes from WorldTests through the static using.
        Press("Attack");
        Assert.Empty(presses);

        Manager.CurrentLayer = Layer.Overworld;
        Press("Attack");
        // The same press on the bound layer arrives once, as ButtonPress.
        Assert.Equal(new[] { InputAction.ButtonPress }, presses);
    }

    [Fact]
    public void MovementInputReachesTheBoundCallback()
    {
        var moves = new List<Vector2>();
        // Only the direction is logged; the strength argument is ignored.
        Manager.BindMovement((direction, strength) => moves.Add(direction), Layer.Overworld);
        Manager.CurrentLayer = Layer.Overworld;
        EngineHook.SetAxis("Horizontal", 1f);
        EngineHook.SetAxis("Vertical", 1f);
        EngineHook.Step();

        // The stick's up is up the screen, which is -y in the world.
        Assert.Equal(new[] { new Vector2(1f, -1f) }, moves);
    }

    [Fact]
    public void AGuiMouseHandlerSeesEveryLayerAndTakingThePressHidesItFromLowerPriorities()
    {
        var seen = new List<(string, MouseMode)>();
        Manager.BindMouse((mode, p) => { seen.Add(("low", mode)); return false; }, Layer.Overworld, 1);
        Manager.BindMouse((mode, p) => { seen.Add(("high", mode)); return mode == MouseMode.Press; }, Layer.GUI, 5);
        Manager.CurrentLayer = Layer.Overworld;
        EngineHook.SetMouse(new Vector3(10f, 20f, 0f), true);
        EngineHook.Step();
        EngineHook.SetMouse(new Vector3(10f, 20f, 0f), false);
        EngineHook.Step();

        // The GUI handler, priority 5, runs first although the current layer is Overworld. Taking
        // the press hides it from the low handler, which still gets the release the high one
        // declined.
        Assert.Equal(new[] { ("high", MouseMode.Press), ("high", MouseMode.Release), ("low", MouseMode.Release) }, seen);
    }
}
