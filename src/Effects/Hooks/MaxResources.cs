/*
 * Adds the health, stamina and eitr effect values to the totals GetTotalFoodValue computes for the
 * local player, so the amounts the game reads from it rise by those values; other characters are
 * unaffected.
 */
using HarmonyLib;

namespace ForgeOfEnchantment.Effects.Hooks
{
    [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
    public static class MaxResources
    {
        private static readonly EffectHandle Health = new EffectHandle("health");
        private static readonly EffectHandle Stamina = new EffectHandle("stamina");
        private static readonly EffectHandle Eitr = new EffectHandle("eitr");

        [HarmonyPostfix]
        private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
        {
            if (__instance != Player.m_localPlayer) return;
            hp += Health.Value;
            stamina += Stamina.Value;
            eitr += Eitr.Value;
        }
    }
}
