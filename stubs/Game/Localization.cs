// Stand-in for the game's Localization (translation table, $key and $1 replacement).
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance = new();
    public Dictionary<string, string> m_translations = new();

    public void AddWord(string key, string text) => m_translations[key] = text;

    /// <summary>Every `$key` token translated; an unknown key shows as `[key]`.</summary>
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$([A-Za-z_]\w*)", m => m_translations.TryGetValue(m.Groups[1].Value, out string t) ? t : "[" + m.Groups[1].Value + "]");

    /// <summary>As Localize(text), then `$1`, `$2`, … take the localized words.</summary>
    public string Localize(string text, params string[] words)
    {
        string s = Localize(text);
        for (int i = words.Length; i > 0; i--) s = s.Replace("$" + i, Localize(words[i - 1]));
        return s;
    }
}
