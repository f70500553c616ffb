/*
 * Behaves as a push block but reports the ice block object type.
 */
using UnityEngine;
using Core;
using World.Settings;

public class IceBlock : PushBlock {
    public override World.ObjectType Type { get { return World.ObjectType.IceBlock; } }
}
