/*
 * Harmony postfix on ItemData.GetBlockPower that raises an item's block power, when the local
 * player has it equipped, by block_pct as a fraction plus block_flat: 40 with 0.25 and 5 gives 40
 * + 10 + 5 = 55. In every other case the result is unchanged.
 */
using HarmonyLib;

namespace ForgeOfEnchantment.Effects.Hooks
{
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower), typeof(int), typeof(float))]
    public static class BlockPower
    {
        private static readonly EffectHandle Percent = new EffectHandle("block_pct");
        private static readonly EffectHandle Flat = new EffectHandle("block_flat");

        [HarmonyPostfix]
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            var player = Player.m_localPlayer;
            if (player == null || !__instance.m_equipped || !player.IsItemEquiped(__instance)) return;

            float percent = Percent.Value;
            float flat = Flat.Value;
            if (percent == 0f && flat == 0f) return;

            __result += (__result * percent) + flat;
        }
    }
}
