// Stand-in for the Unity engine's Resources: reads the Resources folder beside the build.
// A text file gives a TextAsset, a prefab description (<path>.prefab, JSON) a GameObject, an asset
// description (<path>.asset, JSON) a ScriptableObject, and any other file a blank placeholder of the
// asked type (art and sound). No file at the path gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();
        static readonly string[] TextExtensions = { ".txt", ".bytes", ".xml", ".json", ".csv", ".html", ".htm", ".yaml" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            var key = path + "|" + type.FullName;
            if (Loaded.TryGetValue(key, out var cached) && !cached.destroyed) return cached;
            var result = Read(path, type);
            if (result != null) { result.name = Path.GetFileName(path); Loaded[key] = result; }
            return result;
        }

        static Object Read(string path, Type type)
        {
            var file = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(file);
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir, Path.GetFileName(file) + ".*").OrderBy(f => f).ToList();
            var prefab = files.FirstOrDefault(f => f.EndsWith(".prefab"));
            var asset = files.FirstOrDefault(f => f.EndsWith(".asset"));
            var text = files.FirstOrDefault(f => TextExtensions.Contains(Path.GetExtension(f)));
            var any = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(file));

            if (prefab != null && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                var go = Prefabs.Load(prefab);
                return type == typeof(Object) || type == typeof(GameObject) ? go : go.GetComponent(type);
            }
            if (asset != null && (type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type)))
                return Prefabs.LoadAsset(asset);
            if (text != null && (type == typeof(Object) || type == typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(text));
            if (any == null || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return null;
            if (type == typeof(Object)) type = Placeholder(Path.GetExtension(any));
            return type.IsAbstract ? null : (Object)Activator.CreateInstance(type, true);
        }

        static Type Placeholder(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
                case ".mat": return typeof(Material);
                case ".obj": case ".fbx": case ".mesh": return typeof(Mesh);
                case ".ttf": case ".fontsettings": return typeof(Font);
                default: return typeof(Texture2D);
            }
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Here unloading only drops the cache entries that hold this exact object, so the next
            // Load reads the file again while the old object stays usable; Unity instead frees the
            // asset's loaded data.
            foreach (var key in Loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
                Loaded.Remove(key);
        }

        /// <summary>
        /// Returns a new operation and frees nothing, not even cache entries; Unity unloads assets
        /// that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
