using System.Collections.Generic;
using ForgeOfEnchantment.Integration;
using UnityEngine;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// The forge's sprites: the parts the code draws — a slot tile has no PNG of its own.
    /// Each comes out of its own bundle, loaded on first ask; a bundle with no asset of that name logs once.
    /// </summary>
    public static class ForgeSprites
    {
        private const string BundleName = "foe_vfx";
        private static readonly Dictionary<string, Sprite> s_sprites = new Dictionary<string, Sprite>();

        public static Sprite SlotGlow => Get("foe_slot_glow");            // the slot's edge glow
        public static Sprite SlotGlowCore => Get("foe_slot_glow_core");    // the glow's core
        public static Sprite SlotSparkle => Get("foe_slot_sparkle");       // the highlight's sparkle

        public static Sprite ReelOutline => Get("foe_reel_outline");       // the reel's drawn outline

        private static Sprite Get(string name)
        {
            // Missing sprites are cached as null too, so they are looked up only once.
            if (s_sprites.TryGetValue(name, out Sprite sprite)) return sprite;

            // A missing bundle yields null sprites without the per-sprite log below.
            AssetBundle bundle = EmbeddedBundles.Get(BundleName, "the slots' edge glow and the reels' outline are missing");
            sprite = bundle != null ? bundle.LoadAsset<Sprite>(name) : null;
            // Only a present bundle lacking the asset is logged, once per name thanks to the
            // cache.
            if (sprite == null && bundle != null) Plugin.Log.LogError($"Bundle '{BundleName}' has no sprite '{name}'.");
            s_sprites[name] = sprite;   // a missing sprite asked once, not every frame
            return sprite;
        }
    }
}
