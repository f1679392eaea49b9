using ForgeOfEnchantment.Core;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// reload_time shortens the crossbow reload - a postfix on the one value the reload waits out, and only for a
    /// weapon you have equipped.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetWeaponLoadingTime")]
    public static class ReloadTime
    {
        private static readonly EffectHandle Effect = new EffectHandle("reload_time");

        [HarmonyPostfix]
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            // Weapons without a reload keep their timing.
            if (!__instance.m_shared.m_attack.m_requiresReload) return;   // nothing to load between shots
            Player player = Player.m_localPlayer;
            // Only a weapon the local player has equipped is sped up.
            if (player == null || !player.IsItemEquiped(__instance)) return;
            float value = Effect.Reduction;
            // A reduction of 0.2 leaves 80% of the loading time.
            if (value != 0f) __result *= 1f - value;
        }
    }
}
