using UnityEngine;

namespace Core {
    /// <summary>A countdown that advances by itself each UpdateManager step, on its layer (Default unless given).</summary>
    public class Timer {
        private readonly UpdateLayer layer;
        private float length;

        public Timer(float seconds) : this(seconds, UpdateLayer.Default) {}

        public Timer(float seconds, UpdateLayer layer) {
            this.layer = layer;
            Restart(seconds);
        }

        /// <summary>The seconds counted so far.</summary>
        public float CurrentTime { get; private set; }

        public bool Done { get { return CurrentTime >= length; } }

        /// <summary>From 0 to 1 over the timer's length; 1 for a zero-length timer.</summary>
        public float Percent { get { return length > 0f ? Mathf.Clamp01(CurrentTime / length) : 1f; } }

        public void Restart(float seconds) {
            length = seconds;
            CurrentTime = 0f;
            if (!Done)
                UpdateManager.AddTimer(this);
        }

        /// <summary>Stops the timer advancing.</summary>
        public void Destroy() {
            UpdateManager.RemoveTimer(this);
        }

        internal void Advance() {
            CurrentTime += UpdateManager.Elapsed(layer);
            if (Done)
                Destroy();
        }
    }
}
