// Stand-in for the LocalizationManager library (a plug-in's embedded translations into the game; small replacement).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace LocalizationManager
{
    public static class Localizer
    {
        /// <summary>The calling plug-in's embedded `*.translations.English.json` (flat key → text) into the game's Localization.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".translations.English.json"));
            if (resource == null) return;
            using var reader = new StreamReader(assembly.GetManifestResourceStream(resource));
            foreach (var word in ParseFlat(reader.ReadToEnd())) Localization.instance.AddWord(word.Key, word.Value);
        }

        /// <summary>A flat JSON object of strings.</summary>
        static Dictionary<string, string> ParseFlat(string json)
        {
            var words = new Dictionary<string, string>();
            int i = 0;
            string Next()
            {
                i = json.IndexOf('"', i) + 1;
                var sb = new StringBuilder();
                for (char c; (c = json[i++]) != '"';)
                    sb.Append(c != '\\' ? c : (c = json[i++]) switch
                    {
                        'n' => '\n', 't' => '\t', 'r' => '\r',
                        'u' => (char)Convert.ToInt32(json.Substring((i += 4) - 4, 4), 16),
                        _ => c,
                    });
                return sb.ToString();
            }
            while (json.IndexOf('"', i) >= 0) words[Next()] = Next();
            return words;
        }
    }
}
