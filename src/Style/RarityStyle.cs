/*
 * Maps rarity levels to localization keys, hex strings, display colors and effect colors. Every
 * lookup first clamps the rarity to the RarityRoll range, then subtracts 1, so the tables are read
 * as if rarity 1 were the first entry. Effect colors are derived from the display colors.
 * EffectStep gives a 0 to 1 intensity.
 */
using System.Linq;
using ForgeOfEnchantment.Core;
using UnityEngine;

namespace ForgeOfEnchantment.Style;

public static class RarityStyle
{
    private const float EffectSaturation = 0.9f;

    private static readonly string[] Hex = { "#bdb3a3", "#a3cf7f", "#8fb6ec", "#bf9be8", "#f2d58a", "#ff7558" };

    private static readonly Color[] Colors = BuildColors();

    /// <summary>
    /// Static field initializers run in textual order, so this must stay after Hex and Colors,
    /// which it reads through Saturated.
    /// </summary>
    private static readonly Color[] EffectColors = Colors.Select(Saturated).ToArray();

    public static string NameKey(int rarity) => "$foe_rarity_" + Clamp(rarity);
    public static string ColorHex(int rarity) => Hex[Clamp(rarity) - 1];
    public static Color Color(int rarity) => Colors[Clamp(rarity) - 1];
    public static Color EffectColor(int rarity) => EffectColors[Clamp(rarity) - 1];
    /// <summary>
    /// No clamping here. Rarity 2 or less gives 0, rarity 6 or more gives 1, and values in between
    /// are linear, so rarity 4 gives 0.5.
    /// </summary>
    public static float EffectStep(int rarity) => Mathf.InverseLerp(2f, 6f, rarity);

    public static string ColoredName(int rarity) => Colored(rarity, NameKey(rarity));

    public static string Colored(int rarity, string text) => TextStyle.Colored(ColorHex(rarity), text);

    private static int Clamp(int rarity) => Mathf.Clamp(rarity, RarityRoll.Lowest, RarityRoll.Highest);

    private static Color Saturated(Color color)
    {
        float hue, saturation, value;
        UnityEngine.Color.RGBToHSV(color, out hue, out saturation, out value);
        // Near-grey colors (saturation below 0.2) become white. All others keep their hue and are
        // pushed to saturation 0.9 at full brightness.
        return saturation < 0.2f ? UnityEngine.Color.white : UnityEngine.Color.HSVToRGB(hue, EffectSaturation, 1f);
    }

    private static Color[] BuildColors()
    {
        Color[] result = new Color[Hex.Length];
        for (int i = 0; i < Hex.Length; i++)
        {
            Color c;
            // A hex string that fails to parse falls back to white.
            result[i] = ColorUtility.TryParseHtmlString(Hex[i], out c) ? c : UnityEngine.Color.white;
        }
        return result;
    }
}
