/*
 * A door that reports ZoneDoor as its object type and otherwise behaves exactly as NewDoor.
 */
using System;
using UnityEngine;
using World;
using Core.Utility;
using Core;

public class ZoneDoor : NewDoor
{
    public override ObjectType Type { get { return ObjectType.ZoneDoor; } }
}
