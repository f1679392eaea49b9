/*
 * Slows food decay for the local player by shrinking the time step UpdateFood receives; with
 * gourmet 0.25 each second counts as 0.8, so food lasts 25% longer.
 */
using ForgeOfEnchantment.Core;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    [HarmonyPatch(typeof(Player), "UpdateFood")]
    public static class FoodDuration
    {
        private static readonly EffectHandle Effect = new EffectHandle("gourmet");

        [HarmonyPrefix]
        private static void Prefix(Player __instance, ref float dt)
        {
            if (__instance != Player.m_localPlayer) return;
            float value = Effect.Value;
            if (value > 0f) dt /= 1f + value;
        }
    }
}
