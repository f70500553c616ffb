/*
 * Wraps a PackedSprite behind IAnimatedObject, forwarding playback, color and size to it. The
 * sprite's completion callback sets IsDone and raises ReachedEnd; each play call clears IsDone
 * again. Settings exposes a single UVAnimation's framerate and looping, where a loopCycles value
 * of -1 means endless looping.
 */
using System;
using Core;
using UnityEngine;

/// <summary>
/// Wrapper for a sprite animation.
/// Provides ways to control playback and subscribe to a played animation.
/// </summary>
public class SpriteAnimation : IAnimatedObject
{
    private PackedSprite sprite;

    // instances should always be created by the SpriteAnimationManager!
    public SpriteAnimation( PackedSprite s )
    {
        sprite = s;
        // Registering here lets IsDone track completion without polling.
        s.SetAnimCompleteDelegate( AnimationCompleted );
        IsDone = false;
    }

    public GameObject GameObject { get { return sprite.gameObject; } }

    public Transform Transform { get { return sprite.transform; } }

    public PackedSprite PackedSprite { get { return sprite; } }

    public bool IsAlive { get { return sprite != null; } }

    public bool Visible
    {
        get { return GameObject.active; }
        set { GameObject.active = value; }
    }

    /// <summary>The color of the sprite's material.</summary>
    public Color Color
    {
        // Reading renderer.material gives this renderer its own material instance, which Destroy
        // later releases.
        get { return sprite.renderer.material.color; }
        set { sprite.renderer.material.color = value; }
    }

    public Material Material { get { return sprite.renderer.material; } }

    public float Alpha
    {
        get { return Color.a; }
        set
        {
            // Color is a struct, so it is copied, changed and assigned back.
            var color = Color;
            color.a = value;
            Color = color;
        }
    }

    public Vector3 Offset
    {
        get { return sprite.offset; }
        set
        {
            sprite.offset = value;
            // Auto-resizing or pixel-perfect sprites must recompute their size after the offset
            // changes.
            if (sprite.autoResize || sprite.pixelPerfect)
            {
                sprite.CalcSize();
            }
        }
    }

    public float Width { get { return sprite.width; } }

    public float Height { get { return sprite.height; } }

    public bool IsDone { get; private set; }

    public bool Paused
    {
        // Any state that is not animating, including a finished animation, reads as paused.
        get { return !sprite.IsAnimating(); }
        set
        {
            if (value)
            {
                sprite.PauseAnim();
            }
            else
            {
                sprite.UnpauseAnim();
            }
        }
    }

    // event stuff
    public event Action<IAnimatedObject> ReachedEnd;

    private void AnimationCompleted( SpriteBase sprite )
    {
        IsDone = true;
        // IsDone is set for any completion, but the event fires only when the completed sprite is
        // the wrapped one.
        if ((ReachedEnd != null) && (sprite == this.sprite))
        {
            ReachedEnd.Invoke( this );
        }
    }

    // playback control
    public IAnimationSettings GetAnimation( string id )
    {
        return new SpriteAnimation.Settings( sprite.GetAnim( id ) );
    }

    public void PlayLoop( string id )
    {
        // Changes the stored animation's loop count, so later plays of the same id keep looping
        // until it is reset.
        sprite.GetAnim( id ).loopCycles = -1;
        sprite.PlayAnim( id );
        IsDone = false;
    }

    public void PlayCycles( string id, int nr )
    {
        sprite.GetAnim( id ).loopCycles = nr;
        sprite.PlayAnim( id );
        IsDone = false;
    }

    public void Play( string id )
    {
        sprite.DoAnim( id );
        IsDone = false;
    }

    public void Restart( string id )
    {
        sprite.PlayAnim( id );
        IsDone = false;
    }

    public void PlaySingleFrame( string id, int frame )
    {
        // Jumps to the frame, resizes if needed, then pauses so it stays on that frame.
        sprite.PlayAnim( id, frame );
        if (sprite.autoResize || sprite.pixelPerfect)
        {
            sprite.CalcSize();
        }
        sprite.PauseAnim();
        IsDone = false;
    }

    public void Destroy()
    {
        // Release the material instance we created
        UnityEngine.Object.Destroy(sprite.gameObject.renderer.material);
        sprite.Delete();
    }

    public class Settings : IAnimationSettings
    {
        private UVAnimation uvanim;

        public Settings( UVAnimation uva )
        {
            uvanim = uva;
        }

        #region IAnimationSettings Members

        public float FPS { get { return uvanim.framerate; } set { uvanim.framerate = value; } }

        public bool Loop
        {
            get { return uvanim.loopCycles == -1; }
            set
            {
                if ( value )
                {
                    uvanim.loopCycles = -1;
                }
                else
                {
                    // Turning looping off sets exactly one cycle, not the previous count.
                    uvanim.loopCycles = 1;
                }
            }
        }

        public bool PingPong { get { return uvanim.loopReverse; } set { uvanim.loopReverse = value; } }

        public int LoopCycles { get { return uvanim.loopCycles; } set { uvanim.loopCycles = value; } }

        public int CurrentFrame { get { return uvanim.GetCurPosition(); } set { uvanim.SetCurrentFrame(value); } }

        public int FrameCount { get { return uvanim.GetFrameCount(); } }

        public float Length { get { return uvanim.GetLength(); } }

        #endregion
    }
}
