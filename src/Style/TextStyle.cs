/*
 * Holds shared rich-text color constants and helpers. Colored wraps text in a color tag, so
 * Colored(Grey, "x") gives "<color=#888888>x</color>". Heading localizes a key, colors it orange
 * and ends it with a newline. L localizes text with optional substitution words.
 */
using UnityEngine;

namespace ForgeOfEnchantment.Style;

public static class TextStyle
{
    public const string Grey = "#888888";
    public const string Orange = "orange";
    public const string Yellow = "yellow";
    public const string Value = "#ffc84a";
    public const string Favored = "#ffd24a";
    public const string Description = "#9a9a9a";
    public const string Header = "#8a8a8a";

    /// <summary>
    /// The same grey as the Grey hex string, as a Color for code that needs a Color value.
    /// </summary>
    public static readonly Color GreyColor = new Color32(0x88, 0x88, 0x88, 0xff);

    public static string L(string text, params string[] words) => Localization.instance.Localize(text, words);

    public static string Colored(string color, string text) => "<color=" + color + ">" + text + "</color>";

    public static string Heading(string key) => Colored(Orange, L(key)) + "\n";
}
