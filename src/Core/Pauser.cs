using System.Linq;
using Coroutines;
using UnityEngine;

namespace Core {
    /// <summary>
    /// The pause states of the game. Each sets which update layers and coroutine layers hold, the
    /// engine's time scale, and the input layer (Game; Pause for the pause menu and the map; Tippsie;
    /// Chest; None in cutscenes):
    /// - Game: nothing holds.
    /// - PauseMenu, Tippsie: every update layer but Always, Global, Main, Menu, UI and OutsideTime, and
    ///   every coroutine layer but Global and Menu; time scale 0.
    /// - Map: as PauseMenu, but the map's own World coroutine layer runs on.
    /// - Chest: the Player, World, Gameplay and Pause update layers and the Field coroutine layer.
    /// - PreCutscene: as Chest, the Gameplay coroutine layer, and what objects on the Default layer added: the
    ///   room's enemies and objects, as the world adds them (not the world, camera or HUD: the engine adds those).
    /// - Cutscene: as PreCutscene, and the Default coroutine layer, where a routine holds unless the object that
    ///   started it runs (the cutscene's own; PreCutscene leaves the layer to the routine that starts the cutscene).
    /// What objects on a held update layer added holds with them (the Ruby's minions, made by its bomb's blast).
    /// The Pause layer holds in every state but Game, so the pause menu can't open over another pause.
    /// </summary>
    public static class Pauser {
        static readonly UpdateLayer[] Everything = {
            UpdateLayer.Default, UpdateLayer.Camera, UpdateLayer.FinalizerWithTimeScale, UpdateLayer.GameUpdate,
            UpdateLayer.Gameplay, UpdateLayer.Pause, UpdateLayer.Player, UpdateLayer.Unscaled, UpdateLayer.World,
            UpdateLayer.WorldUnscaled,
        };
        static readonly UpdateLayer[] Play = { UpdateLayer.Player, UpdateLayer.World, UpdateLayer.Gameplay, UpdateLayer.Pause };
        static readonly UpdateLayer[] Room = { UpdateLayer.Default };
        static readonly CoroutineLayer[] AllCoroutines = {
            CoroutineLayer.Default, CoroutineLayer.Cutscene, CoroutineLayer.Dependent, CoroutineLayer.Field,
            CoroutineLayer.FinalizerWithTimeScale, CoroutineLayer.Gameplay, CoroutineLayer.Top, CoroutineLayer.World,
        };

        static CoroutineLayer[] pausedCoroutines = new CoroutineLayer[0];

        public static void Game() { Set(1f, Input.Layer.Game, new UpdateLayer[0]); }
        public static void PauseMenu() { Set(0f, Input.Layer.Pause, Everything, AllCoroutines); }
        public static void Tippsie() { Set(0f, Input.Layer.Tippsie, Everything, AllCoroutines); }
        public static void Map() { Set(0f, Input.Layer.Pause, Everything, AllCoroutines.Where(l => l != CoroutineLayer.World).ToArray()); }
        public static void Chest() { Set(1f, Input.Layer.Chest, Play, CoroutineLayer.Field); }
        public static void PreCutscene() { Set(1f, Input.Layer.None, Play, Room, CoroutineLayer.Field, CoroutineLayer.Gameplay); }
        public static void Cutscene() { Set(1f, Input.Layer.None, Play, Room, CoroutineLayer.Field, CoroutineLayer.Gameplay, CoroutineLayer.Default); }

        internal static bool IsPaused(CoroutineLayer layer) { return pausedCoroutines.Contains(layer); }

        static void Set(float timeScale, Input.Layer input, UpdateLayer[] layers, params CoroutineLayer[] coroutineLayers) {
            Set(timeScale, input, layers, new UpdateLayer[0], coroutineLayers);
        }

        static void Set(float timeScale, Input.Layer input, UpdateLayer[] layers, UpdateLayer[] makers, params CoroutineLayer[] coroutineLayers) {
            Time.timeScale = timeScale;
            Input.Manager.CurrentLayer = input;
            UpdateManager.SetPaused(layers, makers);
            pausedCoroutines = coroutineLayers;
        }
    }
}
