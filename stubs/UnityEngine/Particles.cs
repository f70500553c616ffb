// Stand-in for the Unity engine's particle parts (legacy ParticleEmitter, Shuriken ParticleSystem): settings and counts, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Legacy emitter: keeps its settings and the particles emitted by the Emit calls (each alive for its energy in seconds
    /// of Time.time); continuous emission while `emit` is on is not simulated.</summary>
    public class ParticleEmitter : Component
    {
        [NonSerialized] List<float> _deaths = new List<float>();

        public bool emit { get; set; } = true;
        public float minSize { get; set; } = 0.1f;
        public float maxSize { get; set; } = 0.1f;
        public float minEnergy { get; set; } = 3f;
        public float maxEnergy { get; set; } = 3f;
        public float minEmission { get; set; } = 50f;
        public float maxEmission { get; set; } = 50f;
        public bool rndRotation { get; set; }
        public float rndAngularVelocity { get; set; }

        public int particleCount { get { return Particles.Alive(ref _deaths); } }

        public void ClearParticles() { Particles.Alive(ref _deaths); _deaths.Clear(); }

        /// <summary>Emits the mean of minEmission and maxEmission particles, living the mean energy (no randomness is drawn).</summary>
        public void Emit() { Emit((int)Math.Round((minEmission + maxEmission) / 2f)); }

        public void Emit(int count) { Particles.Add(ref _deaths, count, (minEnergy + maxEnergy) / 2f); }

        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity)
        {
            Particles.Add(ref _deaths, 1, energy);
        }
    }

    /// <summary>Shuriken particle system: isPlaying from Play() until Stop(), or until duration + startLifetime when not looping;
    /// time is the playback position from Time.time (wrapped by duration when looping, held at duration otherwise).</summary>
    public class ParticleSystem : Component, IAutoPlay
    {
        [NonSerialized] bool _playing, _paused;
        [NonSerialized] float _startTime, _pausedTime;
        [NonSerialized] List<float> _deaths = new List<float>();

        public bool enableEmission { get; set; } = true;
        public float startLifetime { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;

        float Elapsed { get { return _playing ? Time.time - _startTime : _paused ? _pausedTime : 0f; } }

        public bool isPlaying { get { return _playing && (loop || Elapsed < duration + startLifetime); } }
        public bool isStopped { get { return !isPlaying && !_paused; } }
        public int particleCount { get { return Particles.Alive(ref _deaths); } }

        public float time
        {
            get
            {
                if (!_playing && !_paused) return 0f;
                float e = Elapsed;
                if (loop) return duration > 0f ? e % duration : 0f;
                return Math.Min(e, duration);
            }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var s in Systems(withChildren)) s.PlaySelf(); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var s in Systems(withChildren)) { s._playing = false; s._paused = false; } }
        public void Pause() { foreach (var s in Systems(true)) s.PauseSelf(); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var s in Systems(withChildren)) s._deaths.Clear(); }
        public void Emit(int count) { Particles.Add(ref _deaths, count, startLifetime); }

        void PlaySelf()
        {
            if (_paused) _startTime = Time.time - _pausedTime;
            else if (!isPlaying) _startTime = Time.time;
            _playing = true;
            _paused = false;
        }

        void PauseSelf()
        {
            if (!_playing) return;
            _pausedTime = Elapsed;
            _paused = true;
            _playing = false;
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            var list = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true));
            if (!list.Contains(this)) list.Insert(0, this);
            return list;
        }

        void IAutoPlay.AutoPlay() { if (playOnAwake) PlaySelf(); }
    }

    /// <summary>Particle bookkeeping shared by the two particle components: a list of death times.</summary>
    static class Particles
    {
        public static int Alive(ref List<float> deaths)
        {
            if (deaths == null) deaths = new List<float>();
            float now = Time.time;
            deaths.RemoveAll(d => d <= now);
            return deaths.Count;
        }

        public static void Add(ref List<float> deaths, int count, float lifetime)
        {
            Alive(ref deaths);
            for (int i = 0; i < count; i++) deaths.Add(Time.time + lifetime);
        }
    }
}
