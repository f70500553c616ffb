// Stand-in for the Unity engine's legacy animation parts (Animation, AnimationState, AnimationClip) and AnimationCurve/Keyframe: nothing is animated, state times follow Time.time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class TrackedReference
    {
        internal TrackedReference() { }
    }

    public class AnimationClip : Object
    {
        public AnimationClip() { }
        public float length { get; set; }
    }

    /// <summary>A clip's playing state; while enabled its time runs with Time.time times speed, from where it was last set.</summary>
    public sealed class AnimationState : TrackedReference
    {
        float _baseTime, _baseClock, _speed = 1f;
        bool _enabled;

        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float weight { get; set; }

        public float time
        {
            get { return _enabled ? _baseTime + (Time.time - _baseClock) * _speed : _baseTime; }
            set { _baseTime = value; _baseClock = Time.time; }
        }

        public float speed { get { return _speed; } set { time = time; _speed = value; } }
        public bool enabled { get { return _enabled; } set { time = time; _enabled = value; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        /// <summary>Enabled and not past its end (past 0 when running backwards).</summary>
        internal bool Running { get { return _enabled && (_speed >= 0f ? time < length : time > 0f); } }
    }

    /// <summary>Legacy animation component: a state per clip (the default `clip` and `clips`), played by name; nothing moves.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        AnimationClip _clip;
        AnimationClip[] _clips = new AnimationClip[0];
        [NonSerialized] List<AnimationState> _states;

        /// <summary>The default clip, played by Play().</summary>
        public AnimationClip clip { get { return _clip; } set { _clip = value; _states = null; } }

        List<AnimationState> States
        {
            get
            {
                if (_states != null) return _states;
                _states = new List<AnimationState>();
                foreach (var c in new[] { _clip }.Concat(_clips ?? new AnimationClip[0]))
                    if (c != null && !_states.Any(s => s.name == c.name)) _states.Add(new AnimationState(c, c.name));
                return _states;
            }
        }

        public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }
        public bool isPlaying { get { return States.Any(s => s.Running); } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.Running; }

        public bool Play() { return _clip != null && Play(_clip.name); }

        /// <summary>Stops the other states and plays this one (from the start unless it is running); false for an unknown name.</summary>
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null) return false;
            foreach (var s in States.Where(s => s != state)) { s.enabled = false; s.time = 0f; }
            if (!state.Running) state.time = 0f;
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        public void Stop() { foreach (var s in States) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (var s in States) s.time = 0f; }
        public void Sample() { }

        /// <summary>Adds a state for the clip under the name (replacing one of that name); the state is not copied by Instantiate.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            States.RemoveAll(s => s.name == newName);
            States.Add(new AnimationState(clip, newName));
        }

        public IEnumerator GetEnumerator() { return States.ToList().GetEnumerator(); }
    }

    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    /// <summary>A curve through keys. Plain: Evaluate interpolates linearly between keys and holds the end values outside them
    /// (tangents are kept but not used, so EaseInOut evaluates as a straight line too).</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] _keys = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])_keys.Clone(); }
            set { _keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        }

        public float Evaluate(float time)
        {
            if (_keys.Length == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            for (int i = 1; i < _keys.Length; i++)
            {
                Keyframe a = _keys[i - 1], b = _keys[i];
                if (time <= b.time)
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
            }
            return _keys[_keys.Length - 1].value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
