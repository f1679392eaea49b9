// Stand-in for the LocalizationManager library (a plug-in's embedded translations into the game; small replacement).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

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

        /// <summary>A flat JSON object of strings (no escapes).</summary>
        static Dictionary<string, string> ParseFlat(string json)
        {
            var words = new Dictionary<string, string>();
            int i = 0;
            string Next()
            {
                int start = json.IndexOf('"', i) + 1;
                i = json.IndexOf('"', start) + 1;
                return json.Substring(start, i - start - 1);
            }
            while (json.IndexOf('"', i) >= 0) words[Next()] = Next();
            return words;
        }
    }
}
