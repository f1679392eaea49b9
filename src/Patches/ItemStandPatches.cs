/*
 * After an item stand updates its visual item, GearGlow tracks that stand, except when UiScene
 * reports a headless run.
 */
using ForgeOfEnchantment.Integration;
using HarmonyLib;
using M2Core.UI;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch(typeof(ItemStand), nameof(ItemStand.SetVisualItem))]
public static class ItemStandPatches
{
    [HarmonyPostfix]
    private static void Postfix(ItemStand __instance)
    {
        if (UiScene.IsHeadless)
        {
            return;
        }
        GearGlow.TrackItemStand(__instance);
    }
}
