/*
 * Adds ForgeStands.MountedCount() to the level reported by the station that ForgeStation
 * identifies as the forge. For example, level 3 with 2 mounted stands reports 5; other stations
 * keep their normal level.
 */
using ForgeOfEnchantment.Integration;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.GetLevel))]
public static class CraftingStationPatches
{
    [HarmonyPostfix]
    private static void GetLevelPostfix(CraftingStation __instance, ref int __result)
    {
        if (ForgeStation.IsForge(__instance))
        {
            __result += ForgeStands.MountedCount();
        }
    }
}
