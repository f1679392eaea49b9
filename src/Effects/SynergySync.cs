using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Effects
{
    /// <summary>
    /// Publishes a player's evaluated synergy through its ZDO, where every client reads it
    /// instead of evaluating the equipment itself.
    /// </summary>
    public static class SynergySync
    {
        public const string Key = "foe_synergies";

        public static string HuntGroupKey(HuntGroup group)
        {
            if (!HuntGroupKeys.TryGetValue(group, out var key))
                HuntGroupKeys[group] = key = "foe_hunt_" + group.ToString().ToLowerInvariant();
            return key;
        }

        private static readonly Dictionary<HuntGroup, string> HuntGroupKeys = new Dictionary<HuntGroup, string>();

        public static void Publish(Player player, EffectState totals)
        {
            var zdo = ZdoValues.Owned(player.m_nview);
            // Writes only to a ZDO this client owns.
            if (zdo == null) return;

            // An empty string means no synergy is met.
            ZdoValues.Set(zdo, Key, totals.SynergyMet ? totals.Synergy.Id : "");
            // Every group is written, zero included, so a lost bonus overwrites the old value.
            foreach (HuntGroup group in System.Enum.GetValues(typeof(HuntGroup)))
            {
                ZdoValues.Set(zdo, HuntGroupKey(group), totals.HuntGroups.Bonus(group));
            }
        }

        /// <summary>
        /// The attacker's hunt bonus against the creature whose trophy prefab is given.
        /// </summary>
        public static float HuntGroupBonusOf(ZDOID attacker, string trophyPrefab)
        {
            // A creature without a hunt group, or an attacker with no readable ZDO, gives 0.
            if (!ForgeCatalog.Current.TryGetHuntGroup(trophyPrefab, out var group)) return 0f;
            return ZdoValues.Of(attacker)?.GetFloat(HuntGroupKey(group), 0f) ?? 0f;
        }
    }
}
