/*
 * The prefix runs at low priority and backs off when an earlier prefix has already cancelled
 * DoCrafting, or when the player is not at an upgrader station. It changes the upgrade chance on
 * the shared item data of the recipe's upgrader resource and passes the original through __state.
 * The finalizer restores it even when DoCrafting throws.
 */
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// forge_odds raises the upgrade chance of the upgrader's resource for the duration of the roll, then puts the
    /// resource back.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    public static class ForgeOdds
    {
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(InventoryGui __instance, Player player, bool __runOriginal,
            out (ItemDrop.ItemData.SharedData item, float original)? __state)
        {
            __state = null;
            if (!__runOriginal || player != Player.m_localPlayer || __instance.m_craftRecipe == null) return;
            var station = player.GetCurrentCraftingStation();
            if (station == null || !station.m_upgrader) return;
            float value = SynergyGift.Value("forge_odds");
            if (value <= 0f) return;
            foreach (var resource in __instance.m_craftRecipe.m_resources)
            {
                if (!resource.m_upgraderResource || resource.m_resItem == null) continue;
                var shared = resource.m_resItem.m_itemData.m_shared;
                // Only the first upgrader resource with an item is changed; __state stays null
                // otherwise, so the finalizer has nothing to undo.
                __state = (shared, shared.m_upgradeChance);
                // Capped at certainty: 0.6 plus 0.5 gives 1, not 1.1.
                shared.m_upgradeChance = Mathf.Min(1f, shared.m_upgradeChance + value);
                return;
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer((ItemDrop.ItemData.SharedData item, float original)? __state)
        {
            if (__state.HasValue) __state.Value.item.m_upgradeChance = __state.Value.original;
        }
    }
}
