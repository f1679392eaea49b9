/*
 * For items destroyed on breaking that carry the effect, the prefix does the durability drain
 * itself with the same formula and skips the game's version; at zero it clamps, shows the broken
 * message and unequips the item. The repair postfix only turns a refusal into permission for such
 * items, either with the no-cost cheat or at a workbench of level 1 or higher.
 */
using ForgeOfEnchantment.Core;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// An item with the effect is kept when it wears out - its durability stops at zero and it is unequipped instead of
    /// destroyed. It can be repaired at the workbench.
    /// </summary>
    [HarmonyPatch]
    public static class Refillable
    {
        public const string Id = "refillable";

        public const string RepairStation = "$piece_workbench";
        public const int RepairStationLevel = 1;

        public static bool Has(ItemDrop.ItemData item) => item?.m_shared != null && ItemSockets.HasEffect(item, Id);

        [HarmonyPatch(typeof(Humanoid), "DrainEquipedItemDurability")]
        [HarmonyPrefix]
        private static bool KeepWhenBroken(Humanoid __instance, ItemDrop.ItemData item, float dt)
        {
            // Items that survive breaking anyway, or lack the effect, go through the game's own
            // drain.
            if (!item.m_shared.m_destroyBroken || !Has(item)) return true;
            item.m_durability -= item.m_shared.m_durabilityDrain * dt * Game.m_durabilityRate;
            // Still above zero: drained, nothing else to do this tick.
            if (item.m_durability > 0f) return false;
            item.m_durability = 0f;                  // never gone
            __instance.Message(MessageHud.MessageType.TopLeft,
                Localization.instance.Localize("$msg_broke", item.m_shared.m_name), 0, item.GetIcon());
            __instance.UnequipItem(item, false);
            return false;
        }

        [HarmonyPatch(typeof(InventoryGui), "CanRepair")]
        [HarmonyPostfix]
        private static void AllowAtWorkbench(ItemDrop.ItemData item, ref bool __result)
        {
            Player player = Player.m_localPlayer;
            // A repair the game already allows is never refused.
            if (__result || player == null || !Has(item)) return;
            if (player.NoCostCheat()) { __result = true; return; }
            CraftingStation station = player.GetCurrentCraftingStation();
            __result = station != null && station.m_name == RepairStation && station.GetLevel() >= RepairStationLevel;
        }
    }
}
