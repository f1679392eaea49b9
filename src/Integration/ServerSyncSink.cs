/*
 * Adapts the config sync interface to ServerSync: each config entry passed to Add is registered on
 * the ConfigSync given at construction.
 */
using BepInEx.Configuration;
using M2Core.Config;
using ServerSync;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// Hands the config entries to ServerSync.
    /// </summary>
    internal sealed class ServerSyncSink : IConfigSyncSink
    {
        private readonly ConfigSync _sync;

        public ServerSyncSink(ConfigSync sync) => _sync = sync;

        public void Add<T>(ConfigEntry<T> entry) => _sync.AddConfigEntry(entry);
    }
}
