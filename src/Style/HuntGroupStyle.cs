/*
 * Maps hunt groups to localization keys and display colors. NameKey appends the lowercased enum
 * name, so Wildlife gives "$foe_huntgroup_wildlife". Colors are parsed from the hex table on first
 * use and cached, and a hex string that fails to parse falls back to white.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;
using UnityEngine;

namespace ForgeOfEnchantment.Style;

public static class HuntGroupStyle
{
    public const string BossHex = "#F08A24";

    private static readonly Dictionary<HuntGroup, string> Hex = new Dictionary<HuntGroup, string>
    {
        { HuntGroup.Wildlife, "#5FA05A" },
        { HuntGroup.Brutes, "#C27C3E" },
        { HuntGroup.Warriors, "#C8504A" },
        { HuntGroup.Mystics, "#5B86D6" },
        { HuntGroup.Blight, "#A3A83A" },
    };

    private static readonly Dictionary<HuntGroup, Color> Colors = new Dictionary<HuntGroup, Color>();

    public static string NameKey(HuntGroup group) => "$foe_huntgroup_" + group.ToString().ToLowerInvariant();
    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a group that has no entry in Hex.
    /// </summary>
    public static string ColorHex(HuntGroup group) => Hex[group];

    public static Color Color(HuntGroup group)
    {
        Color color;
        // Each group's hex is parsed at most once, and later calls read the cache.
        if (!Colors.TryGetValue(group, out color))
        {
            Color c;
            Colors[group] = color = ColorUtility.TryParseHtmlString(Hex[group], out c) ? c : UnityEngine.Color.white;
        }
        return color;
    }
}
