using UnityEngine;
using TMPro;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// The discovery titles (biome found, boss defeated: the prefab's "Title" -- the screen text's) held to
    /// one line: long names, long ones again in the other language, which is how the character spills onto
    /// the screen's edge. One tier down, never all the way: further than 60% that stops being discovery and
    /// starts being small print.
    /// </summary>
    public static class DiscoveryTitle
    {
        private const float SmallestShare = 0.6f;   // of the prefab's size, never below

        public static void FitOneLine(MessageHud hud)
        {
            // Without the prefab there is no title to adjust.
            if (hud == null || hud.m_biomeFoundPrefab == null) return;

            var t = Utils.FindChild(hud.m_biomeFoundPrefab.transform, "Title");
            TMP_Text title = t != null ? t.GetComponent<TMP_Text>() : null;
            // TMP's own auto sizing: whoever already switched it on set their own range.
            if (title == null || title.enableAutoSizing) return;
            // Read before auto sizing is on, so the maximum is the prefab's own size. At 48 the
            // range is 28.8 to 48.
            float f = title.fontSize;
            title.textWrappingMode = TextWrappingModes.NoWrap;   // wrapping is what two lines are made of
            title.fontSizeMax = f;
            title.fontSizeMin = f * SmallestShare;
            // Switched on last, which also makes a second call return early at the check above.
            title.enableAutoSizing = true;
        }
    }
}
