// Stand-in for M2Core's config helpers (outside library, small replacement).
using BepInEx.Configuration;

namespace M2Core.Config
{
    /// <summary>Takes the entries that the server syncs.</summary>
    public interface IConfigSyncSink
    {
        void Add<T>(ConfigEntry<T> entry);
    }

    /// <summary>Binds settings in the order given; synced ones go to the sink.</summary>
    public sealed class OrderedConfig(ConfigFile file, IConfigSyncSink sync)
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description, bool synced, AcceptableValueBase range)
        {
            ConfigEntry<T> entry = file.Bind(section, key, defaultValue, new ConfigDescription(description, range));
            if (synced) sync.Add(entry);
            return entry;
        }
    }

    public static class ModVersion
    {
        /// <summary>"1.1.3" gives "1.1.0": same major and minor, patch 0.</summary>
        public static string SameMinorMinimum(string version)
        {
            string[] parts = version.Split('.');
            return parts[0] + "." + parts[1] + ".0";
        }
    }
}
