using System.Collections;
using UnityEngine;

/// <summary>The music tracks MusicPlayer plays.</summary>
public static class Tracks {
    /// <summary>Seconds a track takes to fade out.</summary>
    public const float FadeTime = 1f;

    /// <summary>
    /// One looping music track on its own source (AudioManager.CreateMusicSource): played from the
    /// start, stopped at once or with a fade, at the volume MusicPlayer.MusicMultiplier.
    /// </summary>
    public class Base {
        private readonly AudioSource source;
        private float startTime;
        private int fade;

        public Base(string name, AudioSource source) {
            Name = name;
            this.source = source;
            source.loop = true;
            UpdateVolume();
        }

        public string Name { get; private set; }

        public bool IsPlaying { get { return source.isPlaying; } }

        /// <summary>The position in the track in seconds: the time since it started (a blank clip's short
        /// length does not wrap it, so a boss that keeps to the music's measures keeps their length).</summary>
        public float CurrentTime {
            get { return Time.realtimeSinceStartup - startTime; }
        }

        public void Play() {
            // A new start cancels a fade that is running.
            fade++;
            UpdateVolume();
            source.Stop();
            source.Play();
            startTime = Time.realtimeSinceStartup;
        }

        public void Stop(bool fadeOut) {
            fade++;
            if (fadeOut && source.isPlaying) {
                Services.AudioManager.StartCoroutine(FadeOut(fade));
            }
            else {
                source.Stop();
            }
        }

        public void UpdateVolume() {
            source.volume = MusicPlayer.MusicMultiplier;
        }

        public void Destroy() {
            Object.Destroy(source.gameObject);
        }

        private IEnumerator FadeOut(int id) {
            float start = Time.realtimeSinceStartup;
            float t;
            while (id == fade && (t = (Time.realtimeSinceStartup - start) / FadeTime) < 1f) {
                source.volume = MusicPlayer.MusicMultiplier * (1f - t);
                yield return null;
            }
            if (id == fade) {
                source.Stop();
                UpdateVolume();
            }
        }
    }
}
