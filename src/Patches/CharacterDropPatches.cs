/*
 * Brackets the game's creature death and ragdoll loot paths with DropRarity calls, so rarity
 * handling is scoped to the drops these paths produce. CharacterDrop.OnDeath and Ragdoll.SpawnLoot
 * each open a scope with Begin in a prefix and close it with End in a finalizer. DropItems is
 * wrapped the same way by StartSpawning and StopSpawning. Ragdoll.Setup records which
 * CharacterDrop a ragdoll came from, so its later SpawnLoot can be tied back to it.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Integration;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch]
public static class CharacterDropPatches
{
    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.OnDeath))]
    [HarmonyPrefix]
    private static void OnDeathPrefix(CharacterDrop __instance) => DropRarity.Begin(__instance);

    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.OnDeath))]
    [HarmonyFinalizer]
    private static void OnDeathFinalizer() => DropRarity.End();

    [HarmonyPatch(typeof(Ragdoll), nameof(Ragdoll.Setup))]
    [HarmonyPostfix]
    private static void RagdollSetupPostfix(Ragdoll __instance, CharacterDrop characterDrop)
    {
        // Only ragdolls that will drop items are remembered, and a null characterDrop leaves
        // nothing to link.
        if (characterDrop != null && __instance.m_dropItems)
        {
            DropRarity.Remember(__instance, characterDrop);
        }
    }

    [HarmonyPatch(typeof(Ragdoll), nameof(Ragdoll.SpawnLoot))]
    [HarmonyPrefix]
    private static void SpawnLootPrefix(Ragdoll __instance, Vector3 center) => DropRarity.Begin(__instance, center);

    [HarmonyPatch(typeof(Ragdoll), nameof(Ragdoll.SpawnLoot))]
    [HarmonyFinalizer]
    private static void SpawnLootFinalizer() => DropRarity.End();

    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.DropItems))]
    [HarmonyPrefix]
    private static void DropItemsPrefix(ref List<KeyValuePair<GameObject, int>> drops)
    {
        // The list returned by StartSpawning replaces the argument, and DropItems then spawns from
        // that list instead of the original.
        drops = DropRarity.StartSpawning(drops);
    }

    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.DropItems))]
    [HarmonyFinalizer]
    private static void DropItemsFinalizer() => DropRarity.StopSpawning();
}
