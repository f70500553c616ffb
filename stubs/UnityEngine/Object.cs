// Stand-in for the Unity engine's Object: names, Unity's "fake null" for destroyed objects,
// Instantiate (deep clone of a GameObject hierarchy), Destroy, DontDestroyOnLoad and the Find calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        string _name = "";

        /// <summary>
        /// Still readable after Destroy here, while Unity throws a MissingReferenceException when a
        /// destroyed object is used.
        /// </summary>
        public virtual string name { get { return _name; } set { _name = value ?? ""; } }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject;
            var comp = original as Component;
            if (go == null && comp == null) return CloneAsset(original);
            var source = go ?? comp.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneHierarchy(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            copy.AttachToScene();
            return go != null ? copy : (Object)map[comp];
        }

        /// <summary>A copy of a hierarchy under a parent, its fields copied, not yet in the scene.</summary>
        internal static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = source.CloneTree(parent, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) Cloning.CopyFields(c, (Component)pair.Value, map);
            return copy;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var result = Instantiate(original);
            var t = result is GameObject g ? g.transform : (result as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return result;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            Cloning.CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), typeof(Object));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineHook.ScheduleDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineHook.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineHook.SceneObjects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    /// <summary>Field copying used by Instantiate: serialized fields, with references into the
    /// cloned hierarchy pointed at the copies, and serializable arrays, lists and classes copied deep.</summary>
    static class Cloning
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void CopyFields(object from, object to, Dictionary<object, object> map, Type stopAt = null)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (var t = from.GetType(); t != null && t != (stopAt ?? typeof(Component)) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object)) break;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engineType && !IsSerialized(f)) continue;
                    var raw = f.GetValue(from);
                    var value = CopyValue(raw, map);
                    if (value == Skip)
                    {
                        if (!engineType) continue;
                        value = raw is IDictionary d ? Activator.CreateInstance(raw.GetType(), d) : raw;
                    }
                    f.SetValue(to, value);
                }
            }
            if (from is Behaviour b) ((Behaviour)to).enabledSelf = b.enabledSelf;
        }

        public static bool IsSerialized(FieldInfo f)
        {
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        /// <summary>Marks a value that Unity does not serialize: the copy keeps its own initial value.</summary>
        public static readonly object Skip = new object();

        static object Element(object item, Dictionary<object, object> map)
        {
            var v = CopyValue(item, map);
            return v == Skip ? item : v;
        }

        public static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field of a serializable class type stays null in the copy here, while Unity's
            // serializer gives such a field a new instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Element(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Element(item, map));
                return copy;
            }
            if (type.IsSerializable && !(value is Delegate) && !type.FullName.StartsWith("System."))
            {
                var copy = Activator.CreateInstance(type, true);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(Fields))
                        if (!f.IsNotSerialized && !f.IsInitOnly && !f.IsLiteral && IsSerialized(f))
                        {
                            var v = CopyValue(f.GetValue(value), map);
                            if (v != Skip) f.SetValue(copy, v);
                        }
                return copy;
            }
            return Skip;
        }
    }
}
