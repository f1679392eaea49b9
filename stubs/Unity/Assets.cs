// Stand-in for Unity's asset types: textures, sprites, shaders, materials (engine, not rebuilt; plain data, no rendering).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }

    /// <summary>
    /// The width and height are dropped. Unity's Texture2D keeps them and reports them through its
    /// width and height properties.
    /// </summary>
    public class Texture2D(int width, int height) : Texture;

    public sealed class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored and a blank sprite is returned. Unity builds the
        /// sprite from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new();
    }

    public partial struct Bounds(Vector3 center, Vector3 size)
    {
        public Vector3 center = center, size = size;
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public sealed class Shader : Object
    {
        internal static readonly Dictionary<string, Shader> known = [];
        /// <summary>
        /// Any name gives a shader, made and cached on first request. Unity's Shader.Find returns
        /// null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { if (!known.TryGetValue(name, out var s)) known[name] = s = new Shader { name = name }; return s; }
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> props = [];
        internal readonly Dictionary<string, string> tags = [];
        internal readonly HashSet<string> keywords = [];
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) : this(source.shader) { Take(source); name = source.name; }
        void Take(Material s)
        {
            renderQueue = s.renderQueue;
            foreach (var p in s.props) props[p.Key] = p.Value;
            foreach (var t in s.tags) tags[t.Key] = t.Value;
            keywords.UnionWith(s.keywords);
        }
        internal override Object Copy() => new Material(this);
        public void CopyPropertiesFromMaterial(Material mat) => Take(mat);

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => props.TryGetValue("_MainTex_Scale", out var v) ? (Vector2)v : Vector2.one; set => props["_MainTex_Scale"] = value; }
        public Vector2 mainTextureOffset { get => props.TryGetValue("_MainTex_Offset", out var v) ? (Vector2)v : Vector2.zero; set => props["_MainTex_Offset"] = value; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;
        /// <summary>Properties the material has: those set on it (a blank shader declares none).</summary>
        public bool HasProperty(string name) => props.ContainsKey(name);
        T Get<T>(string n) => props.TryGetValue(n, out var v) && v is T t ? t : default;
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.clear;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public string GetTag(string tag, bool searchFallbacks) => tags.TryGetValue(tag, out var v) ? v : "";
        public void SetOverrideTag(string tag, string val) => tags[tag] = val;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(System.Type type) { var o = (ScriptableObject)System.Activator.CreateInstance(type, true); o.name = ""; return o; }
    }
}
