// Stand-in for Unity's Object.Instantiate copying (engine, not rebuilt): a GameObject tree is copied,
// serialized fields copied and pointers into the copied tree pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject tree in two passes: Make builds the objects and their live components
    /// and maps each original to its copy, then Fields copies the components' serialized fields,
    /// swapping references to mapped originals for their copies. Unity does not copy serializable
    /// System types it cannot serialize, such as Dictionary; this stub gives the copy the same
    /// instance.
    /// </summary>
    static class Clone
    {
        internal const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Copies the tree under <paramref name="src"/>; returns original → copy for every object and component.</summary>
        internal static Dictionary<Object, Object> Tree(GameObject src)
        {
            var map = new Dictionary<Object, Object>();
            Make(src, map);
            foreach (var pair in map) if (pair.Key is Component c) Fields(c, pair.Value, c.GetType(), map, 0);
            return map;
        }

        static GameObject Make(GameObject s, Dictionary<Object, Object> map)
        {
            var st = s.transform;
            var g = new GameObject(s.name, st is RectTransform ? new RectTransform() : new Transform()) { active = s.active, layer = s.layer };
            map[s] = g; map[st] = g.transform;
            foreach (var c in s.comps)
            {
                if (c == st || c.dead) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n); map[c] = n;
            }
            foreach (var k in st.kids) Make(k.go, map).transform.Link(g.transform);
            return g;
        }

        static bool Serialized(FieldInfo f) => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static void Fields(object src, object dst, Type t, Dictionary<Object, Object> map, int depth)
        {
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                    if (Serialized(f)) f.SetValue(dst, Value(f.GetValue(src), map, depth));
        }

        static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null or string: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) na.SetValue(Value(a.GetValue(i), map, depth), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) l.Add(Value(e, map, depth));
                return l;
            }
            // [Serializable] plain classes are copied by value, as Unity's serializer does (to its depth limit).
            if (!t.IsSerializable || depth >= 10 || t.Namespace?.StartsWith("System") == true) return v;
            var copy = t.GetConstructor(All, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            Fields(v, copy, t, map, depth + 1);
            return copy;
        }
    }
}
