/*
 * Keeps the local player's socket effects and gear glow in step with equipment changes. A
 * SetupEquipment postfix refreshes SocketEffectService and publishes GearGlowSync. While
 * HideHandItems or ShowHandItems runs, the s_switchingHands flag holds back the refresh, and their
 * finalizers clear the flag, then refresh and publish once. Other humanoids and non-local players
 * are ignored.
 */
using ForgeOfEnchantment.Effects;
using ForgeOfEnchantment.Integration;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch]
public static class HumanoidPatches
{
    /// <summary>
    /// True between the prefix and the finalizer of a hand switch, so SetupEquipment calls made
    /// inside the switch do not each trigger a refresh.
    /// </summary>
    private static bool s_switchingHands;

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupEquipment))]
    [HarmonyPostfix]
    private static void Postfix(Humanoid __instance)
    {
        Player player = __instance as Player;
        if (player == null || player != Player.m_localPlayer)
        {
            return;
        }
        if (!s_switchingHands)
        {
            SocketEffectService.Refresh(player);
        }
        // Glow is published even during a switch; only the effect refresh is put off until the
        // switch ends.
        GearGlowSync.Publish(player);
    }

    private static void BeginSwitch(global::Humanoid humanoid)
    {
        Player player = humanoid as Player;
        if (player != null && player == Player.m_localPlayer)
        {
            s_switchingHands = true;
        }
    }

    private static void EndSwitch(global::Humanoid humanoid)
    {
        Player player = humanoid as Player;
        if (player == null || player != Player.m_localPlayer)
        {
            return;
        }
        // This runs from a finalizer, so an exception inside the switch still clears the flag and
        // refreshes are not left blocked.
        s_switchingHands = false;
        SocketEffectService.Refresh(player);
        GearGlowSync.Publish(player);
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.HideHandItems))]
    [HarmonyPrefix]
    private static void HideHandItemsPrefix(Humanoid __instance) => BeginSwitch(__instance);

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.HideHandItems))]
    [HarmonyFinalizer]
    private static void HideHandItemsFinalizer(Humanoid __instance) => EndSwitch(__instance);

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.ShowHandItems))]
    [HarmonyPrefix]
    private static void ShowHandItemsPrefix(Humanoid __instance) => BeginSwitch(__instance);

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.ShowHandItems))]
    [HarmonyFinalizer]
    private static void ShowHandItemsFinalizer(Humanoid __instance) => EndSwitch(__instance);
}
