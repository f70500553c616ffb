// Stand-in for the sprite plug-in's UVAnimation (SpriteManager 2): a named animation of a sprite, with
// its frame count, frame rate, loop cycles and ping-pong flag. Frames are only counted, no UVs are kept.
using System;
using UnityEngine;

[Serializable]
public class UVAnimation
{
    public string name;
    /// <summary>Number of frames (the stand-in keeps no frame images).</summary>
    public int frameCount = 1;
    public float framerate = 15f;
    /// <summary>Cycles played after the first one; -1 loops for ever.</summary>
    public int loopCycles;
    /// <summary>Ping-pong: at the last frame the animation plays backwards to the first.</summary>
    public bool loopReverse;
    /// <summary>Position in the sprite's animation list.</summary>
    [NonSerialized] public int index;

    [NonSerialized] int curFrame = -1;
    [NonSerialized] int stepDir = 1;
    [NonSerialized] int numLoops;

    public void Reset() { curFrame = -1; stepDir = 1; numLoops = 0; }

    public int GetCurPosition() { return curFrame; }

    public void SetCurrentFrame(int f) { curFrame = Mathf.Clamp(f, -1, frameCount); }

    public int GetFrameCount() { return frameCount; }

    /// <summary>Seconds of one pass through the frames.</summary>
    public float GetLength() { return frameCount / framerate; }

    /// <summary>Steps to the next frame, looping or reversing as set; false once the last cycle has ended.</summary>
    public bool GetNextFrame()
    {
        if (frameCount < 1) return false;
        if (curFrame + stepDir < frameCount && curFrame + stepDir >= 0) { curFrame += stepDir; return true; }
        if (stepDir > 0 && loopReverse)
        {
            stepDir = -1;
            curFrame = Mathf.Clamp(curFrame + stepDir, 0, frameCount - 1);
            return true;
        }
        if (loopCycles != -1 && numLoops + 1 > loopCycles) return false;
        numLoops++;
        if (loopReverse) { stepDir = -stepDir; curFrame = Mathf.Clamp(curFrame + stepDir, 0, frameCount - 1); }
        else curFrame = 0;
        return true;
    }
}
