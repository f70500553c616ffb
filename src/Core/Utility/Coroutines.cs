using System;
using System.Collections;

namespace Core.Utility {
    /// <summary>Routines to yield from inside a Coroutines.Manager routine.</summary>
    public static class Coroutines {
        public static IEnumerator WaitForTime(float seconds) {
            return WaitForTime(seconds, UpdateLayer.Default);
        }

        /// <summary>Waits the seconds as counted on the layer: not while it is paused, scaled as it says. Each step
        /// yields the layer, so a wait on a layer that runs counts on while its routine is held (Coroutines.Manager).</summary>
        public static IEnumerator WaitForTime(float seconds, UpdateLayer layer) {
            for (float time = 0f; time < seconds; time += UpdateManager.Elapsed(layer))
                yield return layer;
        }

        /// <summary>Calls action(t) each step with t going from 0 to 1 over the seconds, ending on 1.</summary>
        public static IEnumerator DoActionForTime(float seconds, Action<float> action) {
            for (float time = 0f; time < seconds; time += Constants.Elapsed) {
                action(time / seconds);
                yield return null;
            }
            action(1f);
        }
    }
}
