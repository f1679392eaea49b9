using ForgeOfEnchantment.Core;
using HarmonyLib;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// The rested buff lasts longer - its duration is computed from the base and the per-comfort-level time. Scaled in
    /// UpdateTTL and restored after.
    /// </summary>
    [HarmonyPatch(typeof(SE_Rested), "UpdateTTL")]
    public static class RestedDuration
    {
        private static readonly EffectHandle Effect = new EffectHandle("rested");

        [HarmonyPrefix]
        private static void Prefix(SE_Rested __instance, out (float baseTTL, float perLevel)? __state)
        {
            __state = null;
            if (__instance.m_character != Player.m_localPlayer) return;
            // the socket effect and the rested_duration gift stack
            float value = Effect.Value + SynergyGift.Value("rested_duration");
            if (value == 0f) return;
            // The originals are saved before scaling so the postfix can restore them.
            __state = (__instance.m_baseTTL, __instance.m_TTLPerComfortLevel);
            // Both parts are scaled. For example, 0.5 makes the base and each comfort level's time
            // 1.5×.
            __instance.m_baseTTL *= 1f + value;
            __instance.m_TTLPerComfortLevel *= 1f + value;
        }

        [HarmonyPostfix]
        private static void Postfix(SE_Rested __instance, (float baseTTL, float perLevel)? __state)
        {
            // Restoring keeps the scaling from compounding on every UpdateTTL.
            if (!__state.HasValue) return;
            __instance.m_baseTTL = __state.Value.baseTTL;
            __instance.m_TTLPerComfortLevel = __state.Value.perLevel;
        }
    }
}
