/*
 * After MessageHud's Awake, the instance is passed to DiscoveryTitle.FitOneLine.
 */
using ForgeOfEnchantment.UI;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch]
public static class MessageHudPatches
{
    [HarmonyPatch(typeof(MessageHud), nameof(MessageHud.Awake))]
    [HarmonyPostfix]
    private static void AwakePostfix(MessageHud __instance) => DiscoveryTitle.FitOneLine(__instance);
}
