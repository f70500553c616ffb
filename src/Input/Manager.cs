/*
 * Each frame, Update hands the engine's input to callbacks kept in three static lists, always in
 * the same order: movement, then actions, then the mouse. Bind, BindMouse and BindMovement can run
 * before any Manager exists, since the lists are static. The Manager that last ran Awake owns the
 * lists, and its OnDestroy clears all of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Input {
    /// <summary>
    /// Reads the engine's input each frame and calls back what is bound on the current layer or on GUI
    /// (the overlay, on every layer): movement (the Horizontal and Vertical axes), bound actions (the
    /// button of the action's name going down) and the mouse (left button), by priority, highest first,
    /// until a handler takes the event. A layer change ends the frame's calls. The bindings go with the
    /// instance.
    /// </summary>
    public class Manager : MonoBehaviour {
        /// <summary>
        /// Only mouse bindings are sorted by Priority; action and movement bindings keep the
        /// default 0.
        /// </summary>
        private class Binding<T> {
            public string Action;
            public T Callback;
            public Layer Layer;
            public int Priority;
        }

        /// <summary>
        /// Only this instance clears the lists on destroy; destroying any other Manager leaves them
        /// intact.
        /// </summary>
        private static Manager instance;
        private static readonly List<Binding<InputCallback>> actions = new List<Binding<InputCallback>>();
        private static readonly List<Binding<MouseInputCallback>> mice = new List<Binding<MouseInputCallback>>();
        private static readonly List<Binding<MovementInputCallback>> movements = new List<Binding<MovementInputCallback>>();

        public static bool IsValid { get { return instance != null; } }
        public static Layer CurrentLayer { get; set; }

        public static void Bind(string actionName, InputCallback callback, Layer layer) {
            actions.Add(new Binding<InputCallback> { Action = actionName, Callback = callback, Layer = layer });
        }

        public static void Unbind(string actionName, InputCallback callback) {
            // Removes every binding with this name and callback on all layers, duplicates
            // included.
            actions.RemoveAll(b => b.Action == actionName && b.Callback == callback);
        }

        public static void BindMouse(MouseInputCallback callback, Layer layer, int priority) {
            mice.Add(new Binding<MouseInputCallback> { Callback = callback, Layer = layer, Priority = priority });
        }

        public static void UnbindMouse(MouseInputCallback callback) {
            mice.RemoveAll(b => b.Callback == callback);
        }

        public static void BindMovement(MovementInputCallback callback, Layer layer) {
            movements.Add(new Binding<MovementInputCallback> { Callback = callback, Layer = layer });
        }

        private void Awake() {
            instance = this;
        }

        private void OnDestroy() {
            if (instance == this) {
                instance = null;
                actions.Clear();
                mice.Clear();
                movements.Clear();
            }
        }

        /// <summary>
        /// A GUI binding matches any current layer, for example while CurrentLayer is Pause.
        /// </summary>
        private static bool On(Layer bound, Layer current) {
            return bound == current || bound == Layer.GUI;
        }

        private void Update() {
            // The layer is read once per frame; if a callback switches CurrentLayer, the next
            // check returns, so the new layer's bindings get no input until the next frame.
            Layer layer = CurrentLayer;
            // The vertical axis is negated because world y grows downward. Strength clamps the
            // magnitude, so a diagonal of (1, 1), length about 1.41, gives a strength of 1.
            var move = new Vector2(UnityEngine.Input.GetAxis("Horizontal"), -UnityEngine.Input.GetAxis("Vertical"));
            // ToList takes a snapshot, so callbacks may Bind or Unbind without changing the list
            // while it is enumerated.
            foreach (var b in movements.Where(b => On(b.Layer, layer)).ToList()) {
                if (CurrentLayer != layer) return;
                b.Callback(move, Mathf.Clamp01(move.magnitude));
            }
            foreach (var b in actions.Where(b => On(b.Layer, layer)).ToList()) {
                if (CurrentLayer != layer) return;
                // Every matching binding for a pressed button is called, not only the first.
                if (UnityEngine.Input.GetButtonDown(b.Action)) b.Callback(InputAction.ButtonPress);
            }
            MouseMode mode;
            // Down takes precedence over Up in the same frame; with the button not held, the mouse
            // step is skipped.
            if (UnityEngine.Input.GetMouseButtonDown(0)) mode = MouseMode.Down;
            else if (UnityEngine.Input.GetMouseButtonUp(0)) mode = MouseMode.Up;
            else if (UnityEngine.Input.GetMouseButton(0)) mode = MouseMode.Move;
            else return;
            Vector2 position = UnityEngine.Input.mousePosition;
            // OrderByDescending is stable, so bindings of equal priority run in the order they
            // were bound.
            foreach (var b in mice.Where(b => On(b.Layer, layer)).OrderByDescending(b => b.Priority).ToList()) {
                if (CurrentLayer != layer || b.Callback(mode, position)) return;
            }
        }
    }
}
