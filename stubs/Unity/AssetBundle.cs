// Stand-in for Unity's AssetBundle and Resources (engine, not rebuilt). A bundle here is UTF-8 JSON:
// {"assets": [ {"name", "type": "Sprite" | "Material" | "AudioClip" | "GameObject", …} ]}
//   Material: "shader", "tags" {k: v}, "colors" {k: [r,g,b,a]}, "keywords" [..].
//   GameObject: "position"/"rotation" (euler) [x,y,z], "children" [same shape],
//   "components" [ {"type": full type name, looked up in every loaded assembly, "fields": {name: value}} ].
//   Field values follow the field's type: numbers, bools, arrays, and a string naming another asset of the bundle
//   for an Object reference.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly List<Object> assets = [];

        /// <summary>
        /// Any malformed input throws here, from a cast, a missing key or a parse error. Unity's
        /// LoadFromMemory instead returns null and logs an error for data it cannot read.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var root = (Dictionary<string, object>)Json.Parse(Encoding.UTF8.GetString(binary));
            var b = new AssetBundle();
            var specs = ((List<object>)root["assets"]).Cast<Dictionary<string, object>>().ToList();
            foreach (var s in specs) b.assets.Add(b.Make(s));
            for (int i = 0; i < specs.Count; i++) if (b.assets[i] is GameObject g) b.Fill(g, specs[i]);
            return b;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type) => assets.FirstOrDefault(a => type.IsInstanceOfType(a) && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        static T Get<T>(Dictionary<string, object> d, string key, T fallback) => d.TryGetValue(key, out var v) ? (T)Convert(v, typeof(T), null) : fallback;

        Object Make(Dictionary<string, object> s)
        {
            var name = (string)s["name"];
            Object o;
            switch ((string)s["type"])
            {
                case "GameObject": o = Tree(s, null); break;
                // These sprites carry no texture, rect or pivot, unlike Unity's, which always have
                // them. Each clip is one channel and one sample at 44100 Hz, never the bundled
                // audio.
                case "Sprite": o = new Sprite(); break;
                case "AudioClip": o = AudioClip.Create(name, 1, 1, 44100, false); break;
                case "Material":
                    var m = new Material(Shader.Find(Get(s, "shader", "Standard")));
                    foreach (var p in Get(s, "tags", new Dictionary<string, object>())) m.SetOverrideTag(p.Key, (string)p.Value);
                    foreach (var p in Get(s, "colors", new Dictionary<string, object>())) m.SetColor(p.Key, (Color)Convert(p.Value, typeof(Color), null));
                    foreach (var k in Get(s, "keywords", new List<object>())) m.EnableKeyword((string)k);
                    o = m; break;
                default: throw new NotSupportedException("bundle asset type " + s["type"]);
            }
            o.name = name;
            return o;
        }

        /// <summary>A prefab asset: outside the scene, so nothing in it wakes until it is instantiated.</summary>
        static GameObject Tree(Dictionary<string, object> s, Transform parent)
        {
            var g = new GameObject((string)s["name"]) { asset = parent is null };
            var t = g.transform;
            t.Link(parent);
            t.localPosition = Get(s, "position", Vector3.zero);
            t.localRotation = Quaternion.Euler(Get(s, "rotation", Vector3.zero));
            foreach (Dictionary<string, object> k in Get(s, "children", new List<object>())) Tree(k, t);
            return g;
        }

        /// <summary>Components are added once every asset exists, so fields can name any of them.</summary>
        void Fill(GameObject g, Dictionary<string, object> s)
        {
            foreach (Dictionary<string, object> c in Get(s, "components", new List<object>()))
            {
                var name = (string)c["type"];
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null)
                    ?? throw new TypeLoadException("bundle component type " + name);
                var comp = g.GetComponent(type) ?? g.AddComponent(type);
                foreach (var f in Get(c, "fields", new Dictionary<string, object>()))
                {
                    var fi = type.GetField(f.Key) ?? throw new MissingMemberException(name, f.Key);
                    fi.SetValue(comp, Convert(f.Value, fi.FieldType, this));
                }
            }
            var kids = Get(s, "children", new List<object>());
            for (int i = 0; i < kids.Count; i++) Fill(g.transform.GetChild(i).gameObject, (Dictionary<string, object>)kids[i]);
        }

        static object Convert(object v, Type t, AssetBundle b)
        {
            if (t.IsInstanceOfType(v)) return v;
            if (typeof(Object).IsAssignableFrom(t)) return b.LoadAsset((string)v, t);
            if (v is not List<object> l) return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var a = Array.CreateInstance(t.GetElementType(), l.Count);
                for (int i = 0; i < a.Length; i++) a.SetValue(Convert(l[i], t.GetElementType(), b), i);
                return a;
            }
            var n = l.Select(x => System.Convert.ToSingle(x, CultureInfo.InvariantCulture)).ToArray();
            return t == typeof(Vector3) ? new Vector3(n[0], n[1], n[2]) : new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
        }
    }

    /// <summary>A small JSON reader: objects, arrays, strings (no escapes), numbers (double), bools.</summary>
    static class Json
    {
        internal static object Parse(string s) { int i = 0; return Value(s, ref i); }

        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Value(string s, ref int i)
        {
            Ws(s, ref i);
            switch (s[i])
            {
                case '{':
                    var d = new Dictionary<string, object>();
                    i++; Ws(s, ref i);
                    if (s[i] == '}') { i++; return d; }
                    while (true)
                    {
                        Ws(s, ref i);
                        var k = Str(s, ref i); Ws(s, ref i); i++; // ':'
                        d[k] = Value(s, ref i); Ws(s, ref i);
                        if (s[i++] == '}') return d;
                    }
                case '[':
                    var l = new List<object>();
                    i++; Ws(s, ref i);
                    if (s[i] == ']') { i++; return l; }
                    while (true)
                    {
                        l.Add(Value(s, ref i)); Ws(s, ref i);
                        if (s[i++] == ']') return l;
                    }
                case '"': return Str(s, ref i);
                case 't': i += 4; return true;
                case 'f': i += 5; return false;
                default:
                    int start = i;
                    while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                    return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
            }
        }

        static string Str(string s, ref int i)
        {
            int start = i + 1;
            i = s.IndexOf('"', start) + 1;
            return s.Substring(start, i - start - 1);
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, assets and prefabs included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.loaded.Values.OfType<T>().Where(o => o).ToArray();
    }
}
