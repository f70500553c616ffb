// Stand-in for the Unity engine's audio parts (audio sources, clips, reverb zones): nothing is played, the playing state follows Time.time.
using System;

namespace UnityEngine
{
    /// <summary>A sound source that plays nothing (on awake only where its data sets playOnAwake): isPlaying is true from Play() until clip.length seconds of Time.time have passed
    /// (forever when looping); Stop ends it, Pause keeps the position so that Play resumes.</summary>
    public class AudioSource : Behaviour, IAutoPlay
    {
        AudioClip _clip;
        float _volume = 1f;
        float _pitch = 1f;
        bool _loop, _mute, _playOnAwake;
        [NonSerialized] bool _playing, _resume;
        [NonSerialized] float _startTime, _resumeAt;

        public AudioClip clip { get { return _clip; } set { _clip = value; } }
        public float volume { get { return _volume; } set { _volume = Math.Clamp(value, 0f, 1f); } }
        public float pitch { get { return _pitch; } set { _pitch = value; } }
        public bool loop { get { return _loop; } set { _loop = value; } }
        public bool mute { get { return _mute; } set { _mute = value; } }
        public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }

        float Length { get { return _clip != null ? _clip.length : 0f; } }
        float Elapsed { get { return Time.time - _startTime; } }

        public bool isPlaying { get { return _playing && _clip != null && (_loop || Elapsed < Length); } }

        /// <summary>Playback position in seconds; 0 when stopped or finished.</summary>
        public float time
        {
            get
            {
                if (isPlaying) return _loop ? (Length > 0f ? Elapsed % Length : 0f) : Elapsed;
                return _resume ? _resumeAt : 0f;
            }
            set
            {
                if (isPlaying) _startTime = Time.time - value;
                else { _resumeAt = value; _resume = true; _playing = false; }
            }
        }

        public void Play()
        {
            if (_clip == null) return;
            _startTime = _resume ? Time.time - _resumeAt : Time.time;
            _resume = false;
            _playing = true;
        }

        public void Stop() { _playing = false; _resume = false; _resumeAt = 0f; }

        public void Pause()
        {
            if (!isPlaying) return;
            _resumeAt = time;
            _resume = true;
            _playing = false;
        }

        void IAutoPlay.AutoPlay() { if (_playOnAwake && enabled) Play(); }
    }

    /// <summary>A blank sound: only its length, settable for tests and data (a short silence, 0.5 s, by default).</summary>
    public class AudioClip : Object
    {
        public AudioClip() { }
        public float length { get; set; } = 0.5f;
    }

    public class AudioReverbZone : Behaviour { }
}
