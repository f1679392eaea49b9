/*
 * Harmony hooks on item tooltips. Around InventoryGrid.CreateItemTooltip, a prefix records which
 * item each UITooltip shows and turns on socket-as-slot display. A finalizer turns that display
 * off again, even if the original throws. A UITooltip.Set prefix swaps the topic for
 * ItemTooltip.Title when it equals the item's shared name. Postfixes on CreateItemTooltip and
 * OnHoverStart add the socket list, but only for the tooltip currently shown. A GetTooltip postfix
 * rewrites the text unless it is being appended.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.UI;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches
{
    [HarmonyPatch]
    public static class TooltipPatches
    {
        /// <summary>
        /// Holds the last item each tooltip was created for; Set and EnsureRow read it later.
        /// </summary>
        static readonly Dictionary<UITooltip, global::ItemDrop.ItemData> TooltipItems = new Dictionary<UITooltip, global::ItemDrop.ItemData>();

        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
        [HarmonyPrefix]
        static void CreateItemTooltipPrefix(global::ItemDrop.ItemData item, UITooltip tooltip)
        {
            if (tooltip != null) TooltipItems[tooltip] = item;
            ItemTooltip.SocketsAsSlots(true);
        }

        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
        [HarmonyFinalizer]
        static void CreateItemTooltipFinalizer() => ItemTooltip.SocketsAsSlots(false);

        [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.Set))]
        [HarmonyPrefix]
        static void SetPrefix(UITooltip __instance, ref string topic)
        {
            // Only a topic equal to the item's own name is rewritten, so other topics set on the
            // same tooltip stay untouched.
            if (TooltipItems.TryGetValue(__instance, out var item) && item != null && topic == item.m_shared.m_name)
                topic = ItemTooltip.Title(item, topic);
        }

        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
        [HarmonyPostfix]
        static void CreateItemTooltipPostfix(UITooltip tooltip) => EnsureRow(tooltip);

        [HarmonyPatch(typeof(UITooltip), nameof(UITooltip.OnHoverStart))]
        [HarmonyPostfix]
        static void OnHoverStartPostfix(UITooltip __instance) => EnsureRow(__instance);

        static void EnsureRow(UITooltip tooltip)
        {
            // Acts only while this tooltip is the current one and its window object exists.
            if (tooltip == null || UITooltip.m_current != tooltip || UITooltip.m_tooltip == null) return;
            if (TooltipItems.TryGetValue(tooltip, out var item))
                TooltipSocketList.Ensure(UITooltip.m_tooltip, item);
        }

        [HarmonyPatch(typeof(global::ItemDrop.ItemData), nameof(global::ItemDrop.ItemData.GetTooltip),
            typeof(global::ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
        [HarmonyPostfix]
        static void GetTooltipPostfix(global::ItemDrop.ItemData item, int qualityLevel, bool appending, ref string __result)
        {
            // Appended tooltip text is left alone, so only the main text of an item gets
            // rewritten.
            if (!appending && item != null) __result = ItemTooltip.Text(item, qualityLevel, __result);
        }
    }
}
