using System.Collections.Generic;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// The assets of the forge bundle: the forge location prefab, its map icon, and our
    /// materials, each tagged with the name of the vanilla material it replaces.
    /// </summary>
    public static class ForgeAssets
    {
        private const string BundleName = "foe_location";
        private const string LocationPrefab = "foe_forge_location";

        /// <summary>The material tag holding the name of the vanilla material a material of ours replaces.</summary>
        public const string ValheimMaterialTag = "ValheimMaterial";

        private static readonly Dictionary<string, Material> s_ourMaterials = new Dictionary<string, Material>();
        private static bool s_loaded;
        private static GameObject s_location;
        private static Sprite s_mapIcon;
        private const string MapIconName = "mapicon_foe_forge";

        /// <summary>Our forge location prefab, or null when it is missing.</summary>
        public static GameObject Location
        {
            get
            {
                Load();
                return s_location;
            }
        }

        /// <summary>The location's own map icon, or null: vanilla's icon marks it then.</summary>
        public static Sprite MapIcon
        {
            get
            {
                Load();
                return s_mapIcon;
            }
        }

        /// <summary>Our counterpart of a vanilla material, or null.</summary>
        public static Material OurMaterialFor(string vanillaName)
        {
            Load();
            Material material;
            return s_ourMaterials.TryGetValue(vanillaName, out material) ? material : null;
        }

        /// <summary>
        /// Lazy: the first access to Location, MapIcon or OurMaterialFor loads everything at once.
        /// </summary>
        private static void Load()
        {
            if (s_loaded)
                return;
            // Set before loading, so a missing bundle or asset leaves its null in place and is
            // never retried.
            s_loaded = true;

            // Without the bundle, Location, MapIcon and every material lookup return null.
            AssetBundle bundle = EmbeddedBundles.Get(BundleName, "no forge location, no hunter look");
            if (bundle == null)
                return;
            s_location = bundle.LoadAsset<GameObject>(LocationPrefab);
            if (s_location == null)
                Plugin.Log.LogError("Bundle '" + BundleName + "' has no prefab '" + LocationPrefab + "'.");
            s_mapIcon = bundle.LoadAsset<Sprite>(MapIconName);
            if (s_mapIcon == null)
                Plugin.Log.LogWarning("Bundle '" + BundleName + "' has no sprite '" + MapIconName + "': the forge shows vanilla's map icon.");
            // Materials without the tag are ignored. When two share a tag, the one loaded last
            // wins.
            foreach (Material material in bundle.LoadAllAssets<Material>())
            {
                string replaces = material.GetTag(ValheimMaterialTag, false);
                if (!string.IsNullOrEmpty(replaces))
                    s_ourMaterials[replaces] = material;
            }
        }
    }
}
