/*
 * Scales every minimap exploration radius by one plus the scout value, so 0.5 turns a radius of
 * 100 into 150.
 */
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    [HarmonyPatch(typeof(Minimap), "Explore", typeof(Vector3), typeof(float))]
    public static class Discovery
    {
        private static readonly EffectHandle Effect = new EffectHandle("scout");

        [HarmonyPrefix]
        private static void Prefix(ref float radius)
        {
            float value = Effect.Value;
            if (value != 0f) radius *= 1f + value;
        }
    }
}
