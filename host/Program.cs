// The start of the program: plays the engine's part. Loads scene "Intro05", runs frames at the
// engine stand-in's fixed step, feeds it the input of a script, prints log lines and dumps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Host
{
    /// <summary>Each scene the code loads, and the prefabs (under Resources) that loading it instantiates.</summary>
    public static void RegisterScenes()
    {
        // The first scene of the build (no code names it) holds the Profile Manager, which lives on
        // through every scene; it goes on to the title menu (see Boot).
        EngineHook.Scenes["Boot"] = new[] { "Scenes/Intro05/Profile Manager" };
        EngineHook.Scenes["Intro05"] = new[] { "Scenes/Intro05/Camera", "Scenes/Intro05/All", "Audio/MenuSounds", "Scenes/Intro05/IntroAmbiance", "Scenes/Intro05/Main Menu", "Scenes/Intro05/Version" };
        EngineHook.Scenes["Load"] = new[] { "Scenes/Load/Load" };
        // Touch builds hold the HUD with its first-run controller choice.
        EngineHook.Scenes["World"] = new[] { Platform.HasTouch ? "Scenes/World/Touch/Services" : "Scenes/World/Services" };
        EngineHook.Scenes["Outro01"] = new string[0];
        // The first scenes of the iOS build (Game Center sign-in) and of the GDC demo build (straight to the world).
        EngineHook.Scenes["IOSStartup"] = new[] { "Scenes/IOSStartup/IOSStartup" };
        EngineHook.Scenes["GDC"] = new[] { "Audio/MenuSounds", "Scenes/GDC/GDC" };
        // Every cutscene the code starts by number and ending shows the one cutscene prefab.
        foreach (var cut in new[] { "1a", "1b", "8", "9", "10", "11", "12", "13", "14", "16", "17", "18", "19", "20", "21a", "21b", "21c", "22", "22a", "22b", "22c", "23", "23a", "23b", "23c", "24", "25", "26", "29", "30", "33", "34" })
            EngineHook.Scenes["Cut" + cut] = new[] { "Scenes/Cutscene/Cutscene" };
    }

    /// <summary>The start of the build: its first scene, then the title menu (or the iOS startup scene, or the GDC demo's).</summary>
    public static void Boot(string first = "Intro05")
    {
        RegisterScenes();
        EngineHook.LoadScene("Boot");
        EngineHook.LoadScene(first);
    }

    public static int Main(string[] args)
    {
        string script = null;
        int frames = -1;
        string scene = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data": EngineHook.PersistentDataPath = Path.GetFullPath(args[++i]); break;
                case "--platform": Platform.Current = Enum.Parse<Platform.Platforms>(args[++i], true); break;
                case "--language": EngineHook.Language = Enum.Parse<SystemLanguage>(args[++i], true); break;
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--scene": scene = args[++i]; break;
                default: script = args[i]; break;
            }
        }
        EngineHook.Logged += (text, type) => Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
        Boot(scene ?? (Platform.Current == Platform.Platforms.IOS ? "IOSStartup" : "Intro05"));
        var lines = script == null ? new string[0] : File.ReadAllLines(script);
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "dump") { Dump(); continue; }
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            bool press = words[0] == "press";
            int count = press ? 1 : int.TryParse(words[0], out var n) ? n : 1;
            var inputs = words.Skip(press || char.IsDigit(words[0][0]) ? 1 : 0).ToList();
            SetInputs(inputs, true);
            for (int f = 0; f < count && Running(frames); f++) EngineHook.Step();
            SetInputs(inputs, false);
            if (press && Running(frames)) EngineHook.Step();
        }
        while (frames >= 0 && Running(frames)) EngineHook.Step();
        EngineHook.Quit();
        return 0;
    }

    static bool Running(int frames) { return !EngineHook.QuitRequested && (frames < 0 || EngineHook.FrameCount < frames); }

    /// <summary>Input words: Axis=value, Key.Name (a KeyCode), mouse=x,y, mouse0 (left button), else a button name.</summary>
    static void SetInputs(List<string> inputs, bool on)
    {
        foreach (var word in inputs)
        {
            var eq = word.IndexOf('=');
            if (word.StartsWith("mouse="))
            {
                var xy = word.Substring(6).Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                EngineHook.SetMouse(new Vector3(xy[0], xy[1], 0f), UnityEngine.Input.GetMouseButton(0));
            }
            else if (word == "mouse0") EngineHook.SetKey(KeyCode.Mouse0, on);
            else if (word.StartsWith("Key.")) EngineHook.SetKey(Enum.Parse<KeyCode>(word.Substring(4)), on);
            else if (eq > 0) EngineHook.SetAxis(word.Substring(0, eq), on ? float.Parse(word.Substring(eq + 1), CultureInfo.InvariantCulture) : 0f);
            else EngineHook.SetButton(word, on);
        }
    }

    /// <summary>Prints the active objects with their positions, "hidden" after those whose renderer or camera is off,
    /// the text of every visible TextMesh, the picture (texture) a visible renderer shows, the animation each sprite shows, the particles each emitter has alive and each sound that plays; inactive objects are left out.</summary>
    static void Dump()
    {
        Console.WriteLine("--- dump at frame " + EngineHook.FrameCount);
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Where(o => ((GameObject)o).transform.parent == null))
            Dump(go.transform, 0);
        Console.WriteLine("---");
    }

    static void Dump(Transform t, int depth)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var p = t.position;
        bool hidden = t.renderer != null && !t.renderer.enabled || t.camera != null && !t.camera.enabled;
        Console.WriteLine(new string(' ', depth * 2) + t.name + string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##}, {2:0.##})", p.x, p.y, p.z) + (hidden ? " hidden" : ""));
        var text = t.GetComponent<TextMesh>();
        if (text != null && !hidden)
            Console.WriteLine(new string(' ', depth * 2 + 2) + "text \"" + text.text + "\"");
        var picture = t.renderer != null && t.renderer.sharedMaterial != null ? t.renderer.sharedMaterial.mainTexture : null;
        if (picture != null && !hidden)
            Console.WriteLine(new string(' ', depth * 2 + 2) + "picture \"" + picture.name + "\"");
        var sprite = t.GetComponent<SpriteBase>();
        if (sprite != null && sprite.GetCurAnim() != null)
            Console.WriteLine(new string(' ', depth * 2 + 2) + "sprite \"" + sprite.GetCurAnim().name + "\" frame " + sprite.GetCurAnim().GetCurPosition());
        var emitter = t.GetComponent<ParticleEmitter>();
        if (emitter != null && emitter.particleCount > 0)
            Console.WriteLine(new string(' ', depth * 2 + 2) + emitter.particleCount + " particles");
        var audio = t.GetComponent<AudioSource>();
        if (audio != null && audio.isPlaying)
            Console.WriteLine(new string(' ', depth * 2 + 2) + "playing");
        for (int i = 0; i < t.childCount; i++) Dump(t.GetChild(i), depth + 1);
    }
}
