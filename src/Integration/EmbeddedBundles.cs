using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using M2Core.Assets;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// Asset bundles embedded in the assembly: loaded once per name, a missing bundle
    /// is logged and answered with null.
    /// </summary>
    public static class EmbeddedBundles
    {
        private static readonly Dictionary<string, AssetBundle> s_loaded = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// withoutIt says what goes missing without the bundle. It is used only in the log message.
        /// </summary>
        public static AssetBundle Get(string name, string withoutIt)
        {
            AssetBundle bundle;
            if (s_loaded.TryGetValue(name, out bundle))
                return bundle;

            bundle = EmbeddedResources.LoadBundle(Assembly.GetExecutingAssembly(), name);
            if (bundle == null)
                Plugin.Log.LogError("Embedded bundle '" + name + "' missing: " + withoutIt + ".");
            // A null is cached too, so a missing bundle is logged once and never loaded again.
            s_loaded[name] = bundle;
            return bundle;
        }
    }
}
