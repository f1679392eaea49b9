/*
 * Speeds bow draw for the local player by dividing the draw fraction by one minus the draw_time
 * reduction, capped at 1; example: reduction 0.2 turns 0.4 into 0.5.
 */
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
    public static class DrawTime
    {
        private static readonly EffectHandle Effect = new EffectHandle("draw_time");

        [HarmonyPostfix]
        private static void Postfix(Humanoid __instance, ref float __result)
        {
            // An undrawn or fully drawn bow keeps its value.
            if (__result <= 0f || __result >= 1f || __instance != Player.m_localPlayer) return;
            float value = Effect.Reduction;
            if (value != 0f) __result = Mathf.Min(1f, __result / (1f - value));
        }
    }
}
