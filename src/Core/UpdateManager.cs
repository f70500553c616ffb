using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core {
    /// <summary>
    /// The game's frame driver, at the fixed step Constants.Elapsed. Each step: objects added since the
    /// last step get Initialize (in StartOrder), timers advance, every object on a layer that isn't
    /// paused gets Tick (in UpdateOrder), the coroutine manager ticks (as Unity resumes coroutines
    /// after Update), the collision pass runs, and the same objects get LateTick; a disabled behaviour gets neither. Remove leads to Cleanup once the removing call returns and is safe during a step; an object
    /// whose GameObject is destroyed is dropped without Cleanup. The steps are run by a hidden object made
    /// on first use, from the engine's real time, so they go on while Time.timeScale is 0.
    /// </summary>
    public static class UpdateManager {
        internal sealed class Entry {
            public IUpdatable Updatable;
            public UpdateLayer Layer;
            public UpdateLayer? Maker;
            /// <summary>Whether the object is held: its layer, or the layer of the object that added it, where that layer
            /// or what objects on it add holds.</summary>
            public bool Held { get { return GetPause(Layer) || Maker.HasValue && (GetPause(Maker.Value) || pausedMakers.Contains(Maker.Value)); } }
            public bool Initialized;
            public bool Removed;
        }

        /// <summary>Runs UpdateManager's steps from the engine's Update, one per Constants.Elapsed of real time.</summary>
        sealed class Driver : MonoBehaviour {
            private float last;
            private float unstepped;

            private void Awake() {
                last = Time.realtimeSinceStartup;
            }

            private void Update() {
                unstepped += Time.realtimeSinceStartup - last;
                last = Time.realtimeSinceStartup;
                // Half a step is the threshold, so rounding in the frame time neither skips nor doubles a step.
                while (unstepped >= Constants.Elapsed / 2f) {
                    unstepped -= Constants.Elapsed;
                    Step();
                }
            }
        }

        static readonly List<Entry> entries = new List<Entry>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<IUpdatable> cleanups = new List<IUpdatable>();
        static UpdateLayer[] paused = new UpdateLayer[0];
        static UpdateLayer[] pausedMakers = new UpdateLayer[0];
        static IUpdatable coroutines;
        static Driver driver;

        /// <summary>The entry of the object being initialized or ticked, or of the one that started the routine
        /// running (Coroutines.Manager sets it); null between them, as while the engine calls Awake or Start.</summary>
        internal static Entry Current;

        /// <summary>The collision pass, run between Tick and LateTick (set by the collision manager).</summary>
        internal static Action CollisionPass;

        /// <summary>The coroutine manager: it only gets Tick, once each step, before the objects' Ticks.</summary>
        public static IUpdatable Coroutines {
            set {
                coroutines = value;
                Drive();
            }
        }

        /// <summary>Adds on the Default layer, as made by the object that adds it (Current): so the world's rooms make their enemies.</summary>
        public static void Add(IUpdatable updatable) {
            Add(updatable, UpdateLayer.Default, Current == null ? (UpdateLayer?)null : Current.Layer);
        }

        public static void Add(IUpdatable updatable, UpdateLayer layer) {
            Add(updatable, layer, null);
        }

        static void Add(IUpdatable updatable, UpdateLayer layer, UpdateLayer? maker) {
            Drive();
            if (!entries.Any(e => e.Updatable == updatable && !e.Removed))
                entries.Add(new Entry { Updatable = updatable, Layer = layer, Maker = maker });
        }

        public static void Remove(IUpdatable updatable) {
            Remove(entries.FirstOrDefault(e => e.Updatable == updatable && !e.Removed));
        }

        public static void Remove(IUpdatable updatable, UpdateLayer layer) {
            Remove(entries.FirstOrDefault(e => e.Updatable == updatable && e.Layer == layer && !e.Removed));
        }

        public static bool GetPause(UpdateLayer layer) {
            return paused.Contains(layer);
        }

        /// <summary>Holds the layers, and the objects that objects on these or the maker layers added (the engine adds none).</summary>
        internal static void SetPaused(UpdateLayer[] layers, UpdateLayer[] makers) {
            paused = layers;
            pausedMakers = makers;
        }

        /// <summary>The time one step advances on a layer: none while it is paused, scaled unless it ignores time scale.</summary>
        internal static float Elapsed(UpdateLayer layer) {
            if (GetPause(layer))
                return 0f;
            switch (layer) {
                case UpdateLayer.Always: case UpdateLayer.Global: case UpdateLayer.Main: case UpdateLayer.Menu:
                case UpdateLayer.UI: case UpdateLayer.OutsideTime: case UpdateLayer.Unscaled: case UpdateLayer.WorldUnscaled:
                    return Constants.Elapsed;
                default:
                    return Constants.Elapsed * Time.timeScale;
            }
        }

        internal static void AddTimer(Timer timer) {
            Drive();
            if (!timers.Contains(timer))
                timers.Add(timer);
        }

        internal static void RemoveTimer(Timer timer) {
            timers.Remove(timer);
        }

        static void Remove(Entry entry) {
            if (entry == null)
                return;
            entry.Removed = true;
            if (entry.Initialized)
                cleanups.Add(entry.Updatable);
        }

        /// <summary>
        /// Cleanup runs once the call that removed the object returns (a Tick, the collision pass, a
        /// coroutine step), so the caller may go on using what Cleanup tears down.
        /// </summary>
        static void CleanUp() {
            while (cleanups.Count > 0) {
                var updatable = cleanups[0];
                cleanups.RemoveAt(0);
                updatable.Cleanup();
            }
        }

        static bool Destroyed(object o) {
            return o is UnityEngine.Object && (UnityEngine.Object)o == null;
        }

        static void Drive() {
            if (driver == null) {
                var go = new GameObject("UpdateManager");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<Driver>();
            }
        }

        static void Step() {
            // An object destroyed with its GameObject (a scene change) is dropped without Cleanup:
            // what Cleanup would tear down is gone with it.
            foreach (var e in entries.Where(e => !e.Removed && Destroyed(e.Updatable)))
                e.Removed = true;
            CleanUp();

            List<Entry> fresh;
            while ((fresh = entries.Where(e => !e.Initialized && !e.Removed).OrderBy(e => e.Updatable.StartOrder).ToList()).Count > 0) {
                foreach (var e in fresh) {
                    if (e.Removed)
                        continue;
                    e.Initialized = true;
                    Current = e;
                    e.Updatable.Initialize();
                    Current = null;
                    CleanUp();
                }
            }

            foreach (var timer in timers.ToList())
                timer.Advance();

            // A disabled behaviour is not ticked, as the engine does not update it.
            var ticking = entries.Where(e => e.Initialized && !e.Removed && !(e.Updatable is Behaviour && !((Behaviour)e.Updatable).enabled))
                .OrderBy(e => e.Updatable.UpdateOrder).ToList();
            foreach (var e in ticking)
                if (!e.Removed && !e.Held) {
                    Current = e;
                    e.Updatable.Tick();
                    Current = null;
                    CleanUp();
                }
            if (coroutines != null && !Destroyed(coroutines))
                coroutines.Tick();
            CleanUp();
            if (CollisionPass != null)
                CollisionPass();
            CleanUp();
            foreach (var e in ticking)
                if (!e.Removed && !e.Held) {
                    Current = e;
                    e.Updatable.LateTick();
                    Current = null;
                    CleanUp();
                }
            entries.RemoveAll(e => e.Removed);
        }
    }
}
