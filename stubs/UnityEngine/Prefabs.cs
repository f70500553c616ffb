// Stand-in for the Unity engine's prefab and asset files: reads the plain JSON descriptions in
// Resources (objects, components by type name, serialized field values, references).
//   { "name", "active", "tag", "layer", "position": [x,y,z], "rotation": [x,y,z] (Euler), "scale": [x,y,z],
//     "components": [ { "type": "Name", "enabled": true, "fields": { "_field": value, ... } } ],
//     "children": [ { ...the same... } or { "prefab": "Path", "name", "position", "active", ... } ],
//     "modifications" (of a prefab instance): { "Child/Path": [ { "type": "Name", "fields": { ... } } ] } }
// A value is a number, string (also an enum name), bool, array (also a Vector2/3, Color or Rect),
// an object (a serializable class), or a reference: { "ref": "Child/Path" } (inside the prefab,
// "" is its root), { "prefab": "Path" } (another prefab), { "asset": "Path" } (Resources.Load).
// An .asset file is { "type": "Name", "fields": { ... } } and gives a ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    static class Prefabs
    {
        static readonly JsonDocumentOptions Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static GameObject Load(string file)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), Options))
            {
                var pending = new List<Action<GameObject>>();
                var root = Build(doc.RootElement, null, Path.GetFileNameWithoutExtension(file), pending);
                foreach (var set in pending) set(root);
                return root;
            }
        }

        public static ScriptableObject LoadAsset(string file)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), Options))
            {
                var type = Lifecycle.FindType(doc.RootElement.GetProperty("type").GetString());
                var asset = (ScriptableObject)Activator.CreateInstance(type, true);
                if (doc.RootElement.TryGetProperty("fields", out var fields))
                    foreach (var f in fields.EnumerateObject()) SetMember(asset, f.Name, f.Value, null);
                return asset;
            }
        }

        static GameObject Build(JsonElement e, Transform parent, string defaultName, List<Action<GameObject>> pending)
        {
            GameObject go;
            if (e.TryGetProperty("prefab", out var inner))
            {
                var prefab = Resources.Load(inner.GetString()) as GameObject
                    ?? throw new FileNotFoundException("No prefab " + inner.GetString());
                go = Object.CloneHierarchy(prefab, parent, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            }
            else
            {
                go = new GameObject(defaultName, false);
                go.transform.SetParentRaw(parent);
            }
            if (e.TryGetProperty("name", out var name)) go.name = name.GetString();
            if (e.TryGetProperty("active", out var active)) go.activeSelf = active.GetBoolean();
            if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("layer", out var layer)) go.layer = layer.GetInt32();
            if (e.TryGetProperty("position", out var p)) go.transform.localPosition = (Vector3)Convert(p, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out var r)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(r, typeof(Vector3), null));
            if (e.TryGetProperty("scale", out var s)) go.transform.localScale = (Vector3)Convert(s, typeof(Vector3), null);
            if (e.TryGetProperty("components", out var comps))
                foreach (var ce in comps.EnumerateArray())
                {
                    var typeName = ce.GetProperty("type").GetString();
                    var type = Lifecycle.FindType(typeName) ?? throw new TypeLoadException("No component type " + typeName);
                    var c = go.GetComponent(type);
                    if (c == null || type != c.GetType()) c = go.AddComponent(type);
                    if (ce.TryGetProperty("enabled", out var en) && c is Behaviour b) b.enabledSelf = en.GetBoolean();
                    if (ce.TryGetProperty("fields", out var fields))
                    {
                        var values = fields.Clone();
                        pending.Add(root => { foreach (var f in values.EnumerateObject()) SetMember(c, f.Name, f.Value, root); });
                    }
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) Build(ch, go.transform, "GameObject", pending);
            // A prefab instance's modifications, as a scene holds them: "Child/Path": [ { "type", "fields" } ].
            if (e.TryGetProperty("modifications", out var mods))
                foreach (var m in mods.EnumerateObject())
                {
                    var target = go.transform.Find(m.Name) ?? throw new ArgumentException("No " + m.Name + " in " + go.name);
                    foreach (var ce in m.Value.EnumerateArray())
                    {
                        var c = target.GetComponent(Lifecycle.FindType(ce.GetProperty("type").GetString()));
                        var values = ce.GetProperty("fields").Clone();
                        pending.Add(root => { foreach (var f in values.EnumerateObject()) SetMember(c, f.Name, f.Value, root); });
                    }
                }
            return go;
        }

        /// <summary>
        /// Any field, public or private and with or without SerializeField, and any writable
        /// property can be set here by name; Unity's serializer fills only serializable fields and
        /// never properties.
        /// </summary>
        static void SetMember(object target, string name, JsonElement value, GameObject root)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
                var p = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
            }
            // A name that matches no field or property throws here, whereas Unity's deserializer
            // quietly drops serialized values that have no matching field.
            throw new MissingMemberException(target.GetType().Name, name);
        }

        static object Convert(JsonElement e, Type type, GameObject root)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) type = nullable;
            if (typeof(Object).IsAssignableFrom(type)) return Reference(e, type, root);
            if (type.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            if (type == typeof(string)) return e.GetString();
            if (type == typeof(bool)) return e.GetBoolean();
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
            if (e.ValueKind == JsonValueKind.Array)
            {
                var items = e.EnumerateArray().ToList();
                float F(int i) => i < items.Count ? items[i].GetSingle() : 0f;
                if (type == typeof(Vector2)) return new Vector2(F(0), F(1));
                if (type == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
                if (type == typeof(Color)) return new Color(F(0), F(1), F(2), items.Count > 3 ? F(3) : 1f);
                if (type == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
                // A Quaternion array is read as Euler degrees, not as the x, y, z, w components
                // that Unity writes for a serialized rotation.
                if (type == typeof(Quaternion)) return Quaternion.Euler(F(0), F(1), F(2));
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], type.GetElementType(), root), i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                var element = type.GetGenericArguments()[0];
                foreach (var item in items) list.Add(Convert(item, element, root));
                return list;
            }
            var obj = Activator.CreateInstance(type, true);
            foreach (var f in e.EnumerateObject()) SetMember(obj, f.Name, f.Value, root);
            return obj;
        }

        static Object Reference(JsonElement e, Type type, GameObject root)
        {
            if (e.TryGetProperty("asset", out var asset)) return Resources.Load(asset.GetString(), type);
            GameObject go;
            if (e.TryGetProperty("prefab", out var prefab))
                go = Resources.Load(prefab.GetString()) as GameObject ?? throw new FileNotFoundException("No prefab " + prefab.GetString());
            else
            {
                var path = e.GetProperty("ref").GetString();
                var t = path == "" ? root.transform : root.transform.Find(path);
                go = t?.gameObject ?? throw new ArgumentException("No object " + path + " in " + root.name);
            }
            if (type == typeof(GameObject) || type == typeof(Object)) return go;
            return go.GetComponent(type) ?? throw new ArgumentException("No " + type.Name + " on " + go.name);
        }
    }
}
