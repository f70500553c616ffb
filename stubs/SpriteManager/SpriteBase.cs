// Stand-in for the sprite plug-in (SpriteManager 2): the sprite component's base, SpriteBase (the
// plug-in's SpriteRoot, SpriteBase and AutoSpriteBase in one). It plays its named animations frame by
// frame in time (Update, Time.deltaTime), loops or ends them and then calls the completion delegate,
// and holds its size and offset; it draws nothing. Its MeshRenderer (in the sprite's prefab, with a
// material) holds colour; the GameObject holds visibility.
// PackedSprite, the component the game uses, derives from it in the game's code (src/PackedSprite.cs).
using UnityEngine;

public class SpriteBase : MonoBehaviour
{
    public delegate void AnimCompleteDelegate(SpriteBase sprite);

    public float width = 1f;
    public float height = 1f;
    public Vector3 offset;
    public bool autoResize;
    public bool pixelPerfect;
    /// <summary>The sprite's animations, set in its prefab.</summary>
    public UVAnimation[] animations = new UVAnimation[0];

    UVAnimation curAnim;
    int curAnimIndex = -1;
    bool animating, deleted;
    float timeBetweenAnimFrames, timeSinceLastFrame;
    AnimCompleteDelegate animCompleteDelegate;

    public int CurAnimIndex { get { return curAnimIndex; } }

    void Update()
    {
        if (animating) StepAnim(Time.deltaTime);
    }

    /// <summary>Recomputes the size from the frame's pixels; without images the size stays as set.</summary>
    public void CalcSize() { }

    /// <summary>Frees the sprite: it stops animating and is no longer drawn.</summary>
    public virtual void Delete()
    {
        deleted = true;
        animating = false;
    }

    public void SetAnimCompleteDelegate(AnimCompleteDelegate del) { animCompleteDelegate = del; }

    public UVAnimation GetAnim(string name)
    {
        for (int i = 0; i < animations.Length; i++)
            if (animations[i].name == name) return Anim(i);
        return null;
    }

    public UVAnimation GetCurAnim() { return curAnim; }

    public bool IsAnimating() { return animating; }

    public void PlayAnim(int index) { PlayAnim(Anim(index), 0); }

    UVAnimation Anim(int i)
    {
        animations[i].index = i;
        return animations[i];
    }

    public void PlayAnim(string name) { PlayAnim(name, 0); }

    public void PlayAnim(string name, int frame)
    {
        UVAnimation anim = GetAnim(name);
        if (anim == null) Debug.LogWarning("Could not find animation \"" + name + "\" on sprite " + this.name);
        else PlayAnim(anim, frame);
    }

    /// <summary>Plays the animation unless it is already playing.</summary>
    public void DoAnim(string name)
    {
        if (curAnim == null || curAnim.name != name || !animating) PlayAnim(name);
    }

    void PlayAnim(UVAnimation anim, int frame)
    {
        if (deleted) return;
        curAnim = anim;
        curAnimIndex = anim.index;
        anim.Reset();
        anim.SetCurrentFrame(frame - 1);
        timeBetweenAnimFrames = anim.framerate != 0f ? 1f / anim.framerate : 1f;
        timeSinceLastFrame = timeBetweenAnimFrames;
        if (anim.GetFrameCount() > 1 && anim.framerate != 0f)
        {
            animating = true;
            StepAnim(0f);
        }
        else
        {
            // A single frame ends at once.
            animating = false;
            if (animCompleteDelegate != null) animCompleteDelegate(this);
            anim.SetCurrentFrame(frame);
        }
    }

    public void PauseAnim() { animating = false; }

    public void UnpauseAnim()
    {
        if (curAnim != null && !deleted) animating = true;
    }

    /// <summary>Changes the frame rate of the animation that plays now.</summary>
    public void SetFramerate(float fps) { timeBetweenAnimFrames = 1f / fps; }

    void StepAnim(float time)
    {
        timeSinceLastFrame += time;
        while (animating && timeSinceLastFrame >= timeBetweenAnimFrames)
        {
            timeSinceLastFrame -= timeBetweenAnimFrames;
            if (!curAnim.GetNextFrame())
            {
                animating = false;
                if (animCompleteDelegate != null) animCompleteDelegate(this);
                return;
            }
        }
    }
}
