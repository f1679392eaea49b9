/*
 * Decorates inventory grid and hotkey bar slots after the game redraws them. Trophy quality
 * numbers are tinted by rarity, and SlotMarkers is updated for each slot's item. The grid path
 * builds a position-to-item map once per update so each element is matched by position. The hotkey
 * bar matches items to slots by grid x.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;
using ForgeOfEnchantment.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch]
public static class InventoryGridPatches
{
    /// <summary>
    /// Shared across calls and cleared on each grid update. If two items report the same position,
    /// the one enumerated last wins.
    /// </summary>
    private static readonly Dictionary<Vector2i, ItemDrop.ItemData> ItemsByPos = new Dictionary<Vector2i, ItemDrop.ItemData>();

    /// <summary>
    /// The first quality label color seen, cached so labels on non-trophy or empty slots can be set
    /// back to it after a rarity tint.
    /// </summary>
    private static Color? s_vanillaQualityColor;

    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    [HarmonyPostfix]
    private static void InventoryGridPostfix(InventoryGrid __instance)
    {
        Inventory inventory = __instance.m_inventory;
        if (inventory == null)
        {
            return;
        }

        ItemsByPos.Clear();
        foreach (ItemDrop.ItemData data in inventory.GetAllItems())
        {
            ItemsByPos[data.m_gridPos] = data;
        }

        foreach (InventoryElement element in __instance.m_elements)
        {
            // Unused slots and positions with no item get null, which clears markers and resets
            // the quality color.
            ItemDrop.ItemData data = element.m_used && ItemsByPos.TryGetValue(element.Position, out ItemDrop.ItemData item) ? item : null;
            ColorQualityNumber(element.m_quality, data);
            SlotMarkers.Show(element.gameObject, data);
        }
    }

    [HarmonyPatch(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons))]
    [HarmonyPostfix]
    private static void HotkeyBarPostfix(HotkeyBar __instance)
    {
        for (int x = 0; x < __instance.m_elements.Count; x++)
        {
            ItemDrop.ItemData data = null;
            // A linear scan per slot. The first item whose x matches is used, and null marks the
            // slot as empty.
            foreach (ItemDrop.ItemData item in __instance.m_items)
            {
                if (item.m_gridPos.x == x)
                {
                    data = item;
                    break;
                }
            }
            SlotMarkers.Show(__instance.m_elements[x].m_go, data);
        }
    }

    private static void ColorQualityNumber(TMP_Text quality, ItemDrop.ItemData item)
    {
        if (quality == null)
        {
            return;
        }

        // The default color is captured from the first label this method receives, before this
        // method has changed it.
        Color vanilla = s_vanillaQualityColor ?? (s_vanillaQualityColor = quality.color).Value;
        Color wanted = item != null && SocketRules.IsTrophy(item)
            ? RarityStyle.Color(item.m_quality)
            : vanilla;
        // The color is assigned only when it differs.
        if (quality.color != wanted)
        {
            quality.color = wanted;
        }
    }
}
