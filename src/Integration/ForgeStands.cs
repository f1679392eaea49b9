using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// What each armor stand grants the forge.
    /// </summary>
    public static class ForgeStands
    {
        /// <summary>
        /// Global and per-player keys share this one name, so either kind of key means the same
        /// stand.
        /// </summary>
        public const string KeyPrefix = "foe_stand_";

        /// <summary>How near a mount a player must stand to get the stand's per-player key.</summary>
        public const float ShareRadius = 50f;

        public static string Key(ForgeStandDefinition stand) => KeyPrefix + stand.Id;

        /// <summary>Mounted for whoever is sitting at this forge.</summary>
        public static bool IsMounted(ForgeStandDefinition stand)
        {
            // Mount always raises the global key as well, so turning this setting off makes every
            // stand ever mounted count.
            if (ForgeConfig.StandsPerPlayer)
                return Player.m_localPlayer != null && Player.m_localPlayer.HaveUniqueKey(Key(stand));
            return ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(Key(stand));
        }

        /// <summary>
        /// Raises the stand's global key and tells every client, so that players
        /// near the mount get their own key as well.
        /// </summary>
        public static void Mount(ForgeStandDefinition stand, Vector3 position)
        {
            if (ZoneSystem.instance != null)
                ZoneSystem.instance.SetGlobalKey(Key(stand));
            if (ZRoutedRpc.instance != null)
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcStandMounted, stand.Id, position);
        }

        public const string RpcStandMounted = "foe_StandMounted";

        /// <summary>
        /// Runs on every client. A client with no local player, or whose catalog lacks the stand
        /// id, ignores it.
        /// </summary>
        public static void OnStandMounted(long sender, string standId, Vector3 position)
        {
            Player local = Player.m_localPlayer;
            if (local == null) return;
            ForgeStandDefinition stand = ForgeCatalog.Current.FindStand(standId);
            if (stand == null) return;

            // Global keys reach everyone; a per-player key only counts for those
            // standing near the mount.
            if ((local.transform.position - position).sqrMagnitude > ShareRadius * ShareRadius) return;

            AddPlayerKey(local, stand);
        }

        static void AddPlayerKey(Player player, ForgeStandDefinition stand)
        {
            // The key is only added when the player does not already have it.
            if (!player.HaveUniqueKey(Key(stand))) player.AddUniqueKey(Key(stand));
        }

        /// <summary>Sets or clears a stand's keys, both the local player's and the global one.</summary>
        public static void Set(ForgeStandDefinition stand, bool mounted)
        {
            Player player = Player.m_localPlayer;
            if (player != null)
            {
                if (mounted) AddPlayerKey(player, stand);
                else player.RemoveUniqueKey(Key(stand));
            }
            // With no zone system, only the local player's key changes.
            if (ZoneSystem.instance == null) return;
            if (mounted) ZoneSystem.instance.SetGlobalKey(Key(stand));
            else ZoneSystem.instance.RemoveGlobalKey(Key(stand));
        }

        public static string LeverText(StandLever lever) =>
            "$foe_stand_lever_" + lever.ToString().ToLowerInvariant();

        public static int MountedCount()
        {
            int n = 0;
            foreach (ForgeStandDefinition stand in ForgeCatalog.Current.Stands)
                if (IsMounted(stand)) n++;
            return n;
        }

        /// <summary>
        /// Only Reels scales with this count. The other levers only check for at least one stand,
        /// so extra stands on them add nothing.
        /// </summary>
        public static int Mounted(StandLever lever)
        {
            int n = 0;
            foreach (ForgeStandDefinition stand in ForgeCatalog.Current.Stands)
                if (stand.Lever == lever && IsMounted(stand)) n++;
            return n;
        }

        public static int Reels() => ForgeStandMath.Reels(ForgeConfig.BaseReels, ForgeConfig.ReelsPerStand, Mounted(StandLever.Reels));

        /// <summary>
        /// The configured per-socket odds with the synergy gift added, capped at one.
        /// </summary>
        public static SocketOdds SocketOdds(int socketIndex)
        {
            // For example, odds of 0.9 plus a gift of 0.2 give 1.1, which is capped to 1.
            float chance = Mathf.Min(1f, ForgeConfig.OddsFor(socketIndex).SuccessChance + Effects.Hooks.SynergyGift.Value("forge_odds"));
            // The fail band is all or nothing: one SocketFail stand gives the full configured
            // band.
            return new SocketOdds(chance, Mounted(StandLever.SocketFail) > 0 ? ForgeConfig.SocketFailBand : 0f);
        }

        public static SocketOdds MergeOdds(int scars)
        {
            // Merge odds get no synergy gift.
            float chance = ForgeConfig.MergeOdds(scars).SuccessChance;
            return new SocketOdds(chance, Mounted(StandLever.MergeFail) > 0 ? ForgeConfig.MergeFailBand : 0f);
        }

        public static float ScarSkipChance() => Mounted(StandLever.ScarSkip) > 0 ? ForgeConfig.ScarlessMergeChance : 0f;
    }
}
