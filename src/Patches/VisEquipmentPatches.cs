/*
 * After each VisEquipment.UpdateEquipmentVisuals, hands the instance to GearGlow.Track, unless
 * UiScene reports a headless scene.
 */
using ForgeOfEnchantment.Integration;
using HarmonyLib;
using M2Core.UI;

namespace ForgeOfEnchantment.Patches
{
    [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateEquipmentVisuals))]
    public static class VisEquipmentPatches
    {
        [HarmonyPostfix]
        static void Postfix(VisEquipment __instance)
        {
            if (UiScene.IsHeadless) return;
            GearGlow.Track(__instance);
        }
    }
}
