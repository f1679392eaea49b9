using M2Core.Content;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// Forge of Enchantment degrades when Skills Reworked is absent; it never depends on it.
    /// </summary>
    public static class SkillsReworkedCompat
    {
        public const string PluginGuid = "M2Valheim.SkillsReworked";

        private static bool? s_present;

        /// <summary>
        /// Checked on first read, then cached. Later reads never consult the chainloader again.
        /// </summary>
        public static bool Present =>
            s_present ??= BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(PluginGuid);
    }
}
