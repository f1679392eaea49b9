/*
 * A Harmony prefix on Player.AddKnownStation lets a forge station be added only when the player's
 * known-stations map lacks its name; other stations pass through unchanged.
 */
using ForgeOfEnchantment.Integration;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownStation))]
    public static class PlayerPatches
    {
        [HarmonyPrefix]
        static bool AddKnownStationPrefix(Player __instance, CraftingStation station)
        {
            if (!ForgeStation.IsForge(station)) return true;
            return !__instance.m_knownStations.ContainsKey(station.m_name);
        }
    }
}
