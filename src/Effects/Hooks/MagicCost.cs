/*
 * Reduces the eitr and health costs of the local player's attacks by multiplying each positive
 * cost by one minus its reduction; reduction 0.25 turns a 20 eitr cost into 15. Zero costs and
 * other characters' attacks are untouched.
 */
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    [HarmonyPatch]
    public static class MagicCost
    {
        private static readonly EffectHandle Eitr = new EffectHandle("eitr_cost");
        private static readonly EffectHandle Blood = new EffectHandle("blood_cost");

        [HarmonyPatch(typeof(Attack), "GetAttackEitr", typeof(Character), typeof(ItemDrop.ItemData))]
        [HarmonyPostfix]
        private static void EitrPostfix(Character character, ref float __result)
        {
            if (__result <= 0f || character != Player.m_localPlayer) return;
            __result *= 1f - Eitr.Reduction;
        }

        [HarmonyPatch(typeof(Attack), "GetAttackHealth")]
        [HarmonyPostfix]
        private static void BloodPostfix(Attack __instance, ref float __result)
        {
            if (__result <= 0f || __instance.m_character != Player.m_localPlayer) return;
            __result *= 1f - Blood.Reduction;
        }
    }
}
