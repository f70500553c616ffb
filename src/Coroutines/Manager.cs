using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Coroutines {
    /// <summary>
    /// Runs routines, one step per Tick: a routine runs until it yields null (or anything but an
    /// IEnumerator); a yielded IEnumerator runs nested, at once, and the routine goes on when it is
    /// done. A routine first runs on the Tick after StartCoroutine. It is held while paused through its
    /// ID or while Core.Pauser holds its layer, unless the object that started it (or started the
    /// routine that did) runs, or it waits on an update layer that runs (WaitForTime on a layer but Default,
    /// the routine's own time): such a wait counts, and the routine runs on to its next step. Its finalizer
    /// runs when it finishes or is stopped.
    /// </summary>
    public class Manager : IDisposable {
        private readonly string name;
        private readonly List<Routine> routines = new List<Routine>();

        public Manager(string name) {
            this.name = name;
        }

        public int RunningCount { get { return routines.Count(r => r.Active); } }

        public ICoroutineID StartCoroutine(IEnumerator routine) {
            return StartCoroutine(routine, null, CoroutineLayer.Default);
        }

        public ICoroutineID StartCoroutine(IEnumerator routine, Finalizer finalizer) {
            return StartCoroutine(routine, finalizer, CoroutineLayer.Default);
        }

        public ICoroutineID StartCoroutine(IEnumerator routine, CoroutineLayer layer) {
            return StartCoroutine(routine, null, layer);
        }

        public ICoroutineID StartCoroutine(IEnumerator routine, Finalizer finalizer, CoroutineLayer layer) {
            ICoroutineID id = CreateID();
            EnterID(id, routine, finalizer, layer);
            return id;
        }

        /// <summary>A handle to start a routine under later with EnterID, so the routine can be given its own ID.</summary>
        public ICoroutineID CreateID() {
            return new Routine(this);
        }

        public void EnterID(ICoroutineID id, IEnumerator routine, Finalizer finalizer, CoroutineLayer layer) {
            var entered = (Routine)id;
            entered.Enter(routine, finalizer, layer);
            routines.Add(entered);
        }

        public void Tick() {
            foreach (var routine in routines.ToList())
                routine.Tick();
            routines.RemoveAll(r => !r.Active);
        }

        /// <summary>Drops every routine, without their finalizers.</summary>
        public void Dispose() {
            foreach (var routine in routines)
                routine.Drop();
            routines.Clear();
        }

        internal sealed class Routine : ICoroutineID {
            private readonly Manager manager;
            private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            private Finalizer finalizer;
            private CoroutineLayer layer;
            private Core.UpdateManager.Entry owner;
            private bool paused;
            private float scaledSteps;

            public Routine(Manager manager) {
                this.manager = manager;
            }

            public bool Active { get; private set; }

            public void Pause() { paused = true; }

            public void Resume() { paused = false; }

            internal void Enter(IEnumerator routine, Finalizer finalizer, CoroutineLayer layer) {
                stack.Push(routine);
                this.finalizer = finalizer;
                this.layer = layer;
                owner = Core.UpdateManager.Current;
                Active = true;
            }

            internal void Tick() {
                if (!Active || paused || Core.Pauser.IsPaused(layer) && (owner == null || owner.Held) && !WaitsOnARunningLayer)
                    return;
                Core.UpdateManager.Current = owner;
                if (layer != CoroutineLayer.FinalizerWithTimeScale)
                    Step();
                else
                    for (scaledSteps += Time.timeScale; scaledSteps >= 1f && Active; scaledSteps -= 1f)
                        Step();
                Core.UpdateManager.Current = null;
            }

            private bool WaitsOnARunningLayer {
                get {
                    return stack.Peek().Current is Core.UpdateLayer waitedOn && waitedOn != Core.UpdateLayer.Default
                        && !Core.UpdateManager.GetPause(waitedOn);
                }
            }

            public bool Step() {
                while (Active) {
                    IEnumerator top = stack.Peek();
                    bool more;
                    try {
                        more = top.MoveNext();
                    }
                    catch (Exception e) {
                        Debug.LogError("Coroutine in " + manager.name + " failed: " + e);
                        End();
                        return false;
                    }
                    if (!Active)
                        return false;
                    if (!more) {
                        stack.Pop();
                        if (stack.Count == 0)
                            End();
                    }
                    else if (top.Current is IEnumerator)
                        stack.Push((IEnumerator)top.Current);
                    else
                        return true;
                }
                return false;
            }

            internal void Stop() {
                if (Active)
                    End();
            }

            internal void Drop() {
                Active = false;
                stack.Clear();
            }

            private void End() {
                Drop();
                Finalizer ended = finalizer;
                finalizer = null;
                if (ended != null)
                    ended(this);
            }
        }
    }
}
