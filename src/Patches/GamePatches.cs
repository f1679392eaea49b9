/*
 * Runs CatalogCheck.LogProblems after Game.Start, at most once per process, because the static
 * flag is set first and never reset.
 */
using ForgeOfEnchantment.Integration;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch(typeof(Game), nameof(Game.Start))]
public static class GamePatches
{
    private static bool s_catalogChecked;

    [HarmonyPostfix]
    private static void StartPostfix()
    {
        if (s_catalogChecked)
        {
            return;
        }
        s_catalogChecked = true;
        CatalogCheck.LogProblems();
    }
}
