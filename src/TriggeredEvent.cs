/*
 * Runs its Command string through EventManager when its trigger group reports that all triggers
 * are activated. The subscription spans CreateVisuals to DestroyVisuals, while membership in the
 * group's PortalObjects list spans EnterTransitionEnd to PreExitBegin.
 */
using System;
using UnityEngine;
using World;
using World.Interfaces;
using Core.Utility;
using Core;
using World.Settings;

public class TriggeredEvent : PrefabListItem, IRoomObjectTransitions, ITriggeredEvent
{
    public override ObjectType Type { get { return ObjectType.TriggeredEvent; } }
    public ITriggerGroup TriggerGroup { get; set; }
    public Transform Transform { get { return transform; } }
    public string Command { get; set; }
    
    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Position2D.Set2DPositionAutoDepth(transform, tilePosition);
        TriggerGroup.AllTriggersActivated += Unlock;
    }

    public void DestroyVisuals(IRoom owningRoom)
    {
        TriggerGroup.AllTriggersActivated -= Unlock;
    }

    public void EnterTransitionBegin() { }

    public void EnterTransitionTick(float f) { }

    public void EnterTransitionEnd()
    {
        TriggerGroup.PortalObjects.Add(gameObject);
    }

    public void PreExitBegin()
    {
        TriggerGroup.PortalObjects.Remove(gameObject);
    }

    public void PreExitTick(float f) { }
    public void PreExitEnd() { }

    public void ExitTransitionBegin() { }

    public void ExitTransitionTick(float f) { }

    public void ExitTransitionEnd() { }

    private void Unlock(ITriggerGroup triggerGroup)
    {
        // The reporting group is passed along with the command.
        EventManager.RunCommand(Command, triggerGroup);
    }
}
