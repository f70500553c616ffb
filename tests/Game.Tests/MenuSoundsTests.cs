/*
 * Checks that a menu sound plays as a copy placed at the camera's position and that the copy is
 * removed a few frames later.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuSoundsTests
{
    [Fact]
    public void MenuSoundPlaysACopyAtTheCameraForAFewFrames()
    {
        EngineHook.Reset();
        Object.Instantiate(Resources.Load("Audio/MenuSounds"));
        var cam = new GameObject("Camera").AddComponent<Camera>();
        cam.transform.position = new Vector3(3f, 2f, -10f);

        MenuSounds.Play(MenuSounds.BrowseSound, cam);
        EngineHook.Step();
        // The copy is named after the prefab with "(Clone)" and must be the only one.
        var copy = Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Single(s => s.name == "Browse(Clone)");
        Assert.Equal(cam.transform.position, copy.transform.position);

        for (int i = 0; i < 18; i++) EngineHook.Step();
        // Compared with == rather than Assert.Null, because a destroyed Unity object equals null
        // while the C# reference is still set.
        Assert.True(copy == null);
    }
}
