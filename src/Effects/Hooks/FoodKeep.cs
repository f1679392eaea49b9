using HarmonyLib;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// Eating a meal may keep the item - while the meal is consumed, removing it from the inventory is skipped.
    /// </summary>
    [HarmonyPatch]
    public static class FoodKeep
    {
        private static ItemDrop.ItemData s_keep;

        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        [HarmonyPrefix]
        private static void ConsumePrefix(Player __instance, ItemDrop.ItemData item)
        {
            // Cleared on every call, so a stale roll from an earlier meal can never save a later
            // item.
            s_keep = null;
            if (__instance != Player.m_localPlayer || item?.m_shared == null || item.m_shared.m_food <= 0f) return;
            // the meal is going down - maybe it isn't coming out
            if (SynergyGift.Roll("food_keep")) s_keep = item;
        }

        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        [HarmonyFinalizer]
        private static void ConsumeFinalizer(Player __instance, bool __result)
        {
            // The message is shown only when the meal was actually eaten.
            if (s_keep != null && __result && __instance == Player.m_localPlayer)
                __instance.Message(MessageHud.MessageType.TopLeft, "$foe_msg_food_kept");
            // A finalizer runs even if ConsumeItem throws, so a kept item never stays marked.
            s_keep = null;
        }

        [HarmonyPatch(typeof(Inventory), "RemoveOneItem")]
        [HarmonyPrefix]
        private static bool RemoveOnePrefix(ItemDrop.ItemData item, ref bool __result)
        {
            // Only the exact item instance rolled for is spared. Removal is reported as done.
            if (s_keep == null || item != s_keep) return true;
            __result = true;
            return false;
        }
    }
}
