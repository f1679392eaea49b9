// Stand-in for the ServerSync library (server values reach clients and stay locked there; small replacement).
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace ServerSync
{
    public sealed class SyncedConfigEntry<T>;

    public sealed class ConfigSync
    {
        static readonly List<ConfigSync> s_all = new();
        static readonly ManualLogSource Log = new("ServerSync");
        readonly Dictionary<string, ConfigEntryBase> _entries = new();
        readonly Dictionary<ConfigEntryBase, object> _server = new();
        public string DisplayName, CurrentVersion, MinimumRequiredVersion;
        public bool ModRequired, IsLocked;

        public ConfigSync(string name) => s_all.Add(this);

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> entry)
        {
            _entries[entry.Definition.Section + "/" + entry.Definition.Key] = entry;
            // While locked, a local change to a value the server sent is put back.
            entry.SettingChanged += (_, _) =>
            {
                if (IsLocked && _server.TryGetValue(entry, out object v) && !Equals(entry.BoxedValue, v)) entry.BoxedValue = v;
            };
            return new SyncedConfigEntry<T>();
        }

        /// <summary>This host as a client receiving the server's values ("section/key" → value). False (logged) when
        /// this client's version is below the server's minimum or the server's below this client's.</summary>
        public static bool ApplyFromServer(IDictionary<string, string> values, string serverVersion, string serverMinimumVersion)
        {
            foreach (ConfigSync sync in s_all)
                if (new Version(sync.CurrentVersion) < new Version(serverMinimumVersion) || new Version(serverVersion) < new Version(sync.MinimumRequiredVersion))
                {
                    Log.LogError($"{sync.DisplayName} {sync.CurrentVersion} refused: the server has {serverVersion} and needs {serverMinimumVersion}, this client needs {sync.MinimumRequiredVersion}.");
                    return false;
                }
            int received = 0;
            foreach (ConfigSync sync in s_all)
                foreach (var kv in values)
                    if (sync._entries.TryGetValue(kv.Key, out ConfigEntryBase entry))
                    {
                        sync._server.Remove(entry);
                        entry.Kept ??= entry.GetSerializedValue();
                        entry.SetSerializedValue(kv.Value);
                        sync._server[entry] = entry.BoxedValue;
                        received++;
                    }
            Log.LogInfo($"Received {received} configs from the server.");
            return true;
        }

        /// <summary>The connection to the server ends: the local values come back, unlocked.</summary>
        public static void Disconnect()
        {
            foreach (ConfigSync sync in s_all)
            {
                var held = new List<ConfigEntryBase>(sync._server.Keys);
                sync._server.Clear();
                foreach (ConfigEntryBase entry in held)
                {
                    string kept = entry.Kept;
                    entry.Kept = null;
                    entry.SetSerializedValue(kept);
                }
            }
        }
    }
}
