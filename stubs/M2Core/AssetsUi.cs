// Stand-in for M2Core's asset and UI helpers (outside library, small replacement).
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace M2Core.Assets
{
    public static class EmbeddedResources
    {
        /// <summary>The embedded resource whose name ends with name, as an AssetBundle; null when there is none.</summary>
        public static AssetBundle LoadBundle(Assembly assembly, string name)
        {
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name));
            if (resource == null) return null;
            using Stream stream = assembly.GetManifestResourceStream(resource);
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return AssetBundle.LoadFromMemory(bytes.ToArray());
        }
    }

    public static class AssetLookup
    {
        /// <summary>A loaded asset of that type and name, or null.</summary>
        public static T Find<T>(string name) where T : Object =>
            Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(a => a.name == name);
    }
}

namespace M2Core.UI
{
    public static class UiScene
    {
        /// <summary>True on a dedicated server, which has no screen; the host plays a client with one.</summary>
        public static bool IsHeadless;
    }

    public static class UiTheme
    {
        public static class Colors
        {
            public static readonly Color Orange = new(1f, 0.63f, 0.24f);
            public static readonly Color Beige = new(0.91f, 0.85f, 0.72f);
        }
    }
}
