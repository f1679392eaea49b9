namespace ForgeOfEnchantment.Effects.Hooks;

using HarmonyLib;
using ForgeOfEnchantment.Core;

/// <summary>
/// Stamina the local player spends also charges them eitr, at the synergy's rate. The stamina use is
/// observed rather than recomputed, so every reduction of the drain is respected.
/// </summary>
[HarmonyPatch(typeof(Player), "RPC_UseStamina")]
public static class StaminaToEitr {
    /// <summary>
    /// Stamina is read before the RPC, so the postfix sees what was actually taken, after every
    /// reduction.
    /// </summary>
    [HarmonyPrefix]
    static void Prefix(Player __instance, out float __state) =>
        __state = __instance.m_stamina;

    [HarmonyPostfix]
    static void Postfix(Player __instance, float __state) {
        if (__instance != Player.m_localPlayer) return;

        float spent = __state - __instance.m_stamina;
        // Nothing was taken, for example when stamina was already at zero.
        if (spent <= 0f) return;

        float rate = SynergyGift.Value(SynergyGift.StaminaToEitr);
        // Spending 20 stamina at a 25% gift returns 5 eitr.
        if (rate > 0f) __instance.AddEitr(spent * rate); // Character clamps to the maximum
    }
}
