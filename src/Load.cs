/*
 * Waits one frame after this object starts, then loads the scene named World.
 */
using System;
using Core;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Object = UnityEngine.Object;

public class Load : MonoBehaviour
{
    public static string Path { get; set; }

    IEnumerator Start()
    {
        yield return null;

        Application.LoadLevel("World");
    }
}
