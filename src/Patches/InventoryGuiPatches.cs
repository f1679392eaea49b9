/*
 * Routes the crafting panel through the mod's forge and socket UI when the current station is the
 * forge. Elsewhere it keeps vanilla behavior except for a socket row and socket preservation. At
 * the forge, ForgeRecipeList fills the list and the selected index is found by item. Crafting then
 * runs ForgeTab's action or UpgradeTab.OpenSocket instead of vanilla, and the panel shows ForgeTab
 * or UpgradeTab. Away from the forge, the DoCrafting prefix saves the upgraded item's socket data,
 * and the postfix writes it back to the item in the same slot.
 */
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.UI;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch]
public static class InventoryGuiPatches
{
    /// <summary>
    /// Carries an upgraded item's raw socket string, shared name and grid slot from the DoCrafting
    /// prefix to its postfix through Harmony's __state.
    /// </summary>
    public struct PreservedSockets
    {
        public string Raw;
        public string SharedName;
        public Vector2i Position;
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateCraftingPanel))]
    [HarmonyPrefix]
    private static void UpdateCraftingPanelPrefix(InventoryGui __instance)
    {
        // Set in a prefix so availability is known before vanilla builds the panel; the postfix
        // then syncs the tab buttons.
        ForgeTab.SetAvailable(__instance, ForgeStation.IsCurrentStation(Player.m_localPlayer));
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateCraftingPanel))]
    [HarmonyPostfix]
    private static void UpdateCraftingPanelPostfix(InventoryGui __instance)
    {
        ForgeTab.SyncTabButtons(__instance);
        HuntGroupPanel.Ensure(__instance, ForgeStation.IsCurrentStation(Player.m_localPlayer));
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabCraftPressed))]
    [HarmonyPrefix]
    private static void OnTabCraftPressedPrefix(InventoryGui __instance) => ForgeTab.Deactivate(__instance);

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabUpgradePressed))]
    [HarmonyPrefix]
    private static void OnTabUpgradePressedPrefix(InventoryGui __instance) => ForgeTab.Deactivate(__instance);

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    [HarmonyPostfix]
    private static void HidePostfix(InventoryGui __instance)
    {
        ForgeTab.Deactivate(__instance);
        ForgeTab.HideSocketRow();
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateGamepad))]
    [HarmonyPrefix]
    private static void UpdateGamepadPrefix(InventoryGui __instance, out ItemDrop.ItemData __state)
    {
        // The selection before gamepad input is kept so the postfix can detect a change.
        __state = __instance.m_selectedRecipe.ItemData;
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateGamepad))]
    [HarmonyPostfix]
    private static void UpdateGamepadPostfix(InventoryGui __instance, ItemDrop.ItemData __state)
    {
        // A selection changed by gamepad while the forge tab is active is reported the same way as
        // a mouse selection.
        if (ForgeTab.IsActive && __instance.m_selectedRecipe.ItemData != __state)
        {
            ForgeTab.OnItemSelected();
        }
        ForgeTab.UpdateGamepad(__instance);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.GetSelectedRecipeIndex))]
    [HarmonyPrefix]
    private static bool GetSelectedRecipeIndexPrefix(InventoryGui __instance, ref int __result)
    {
        if (!ForgeStation.IsCurrentStation(Player.m_localPlayer))
        {
            return true;
        }
        ItemDrop.ItemData selected = __instance.m_selectedRecipe.ItemData;
        if (selected == null)
        {
            return true;
        }
        for (int i = 0; i < __instance.m_availableRecipes.Count; i++)
        {
            if (__instance.m_availableRecipes[i].ItemData != selected)
            {
                continue;
            }
            __result = i;
            return false;
        }
        return true;
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
    [HarmonyPrefix]
    private static bool UpdateRecipeListPrefix(InventoryGui __instance)
    {
        Player player = Player.m_localPlayer;
        if (!ForgeStation.IsCurrentStation(player))
        {
            return true;
        }
        // At the forge, vanilla list building is replaced entirely.
        ForgeRecipeList.Fill(__instance, player);
        return false;
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
    [HarmonyPostfix]
    private static void UpdateRecipePostfix(InventoryGui __instance, Player player)
    {
        if (!ForgeStation.IsCurrentStation(player))
        {
            // Away from the forge, the socket row gets the selected item only when a recipe is
            // selected. When the row is shown, DescriptionClear is put before the description
            // text.
            CraftingSocketRow.Show(__instance, __instance.m_selectedRecipe.Recipe != null ? __instance.m_selectedRecipe.ItemData : null);
            if (CraftingSocketRow.IsShown)
            {
                __instance.m_recipeDecription.text = CraftingSocketRow.DescriptionClear + __instance.m_recipeDecription.text;
            }
            return;
        }

        if (ForgeTab.IsActive)
        {
            ForgeTab.UpdatePanel(__instance, player);
        }
        else
        {
            UpgradeTab.Update(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedRecipe))]
    [HarmonyPrefix]
    private static void OnSelectedRecipePrefix()
    {
        if (ForgeTab.IsActive)
        {
            ForgeTab.OnItemSelected();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnCraftPressed))]
    [HarmonyPostfix]
    private static void OnCraftPressedPostfix(InventoryGui __instance)
    {
        // OnCraftStarted runs only when the craft timer is not negative after the press, the forge
        // tab is active and the player is at the forge.
        if (__instance.m_craftTimer < 0f || !ForgeTab.IsActive || !ForgeStation.IsCurrentStation(Player.m_localPlayer))
        {
            return;
        }
        ForgeTab.OnCraftStarted(__instance, Player.m_localPlayer);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
    [HarmonyPrefix]
    private static bool DoCraftingPrefix(InventoryGui __instance, Player player, out PreservedSockets __state)
    {
        // __state is an out parameter and must be set on every path. Its default has a null Raw,
        // which makes the postfix return at once.
        __state = default(PreservedSockets);

        if (ForgeStation.IsCurrentStation(player))
        {
            if (ForgeTab.IsActive)
            {
                ForgeTab.ExecuteAction(__instance, player);
            }
            else
            {
                UpgradeTab.OpenSocket(__instance, player);
            }
            // Returning false skips vanilla crafting. Harmony still runs the postfix, which does
            // nothing here because __state is still default.
            return false;
        }

        ItemDrop.ItemData target = __instance.m_craftUpgradeItem;
        // Only an upgrade target that already has sockets has its data saved.
        if (target != null && ItemSockets.HasAny(target))
        {
            __state.Raw = ItemSockets.ReadRaw(target);
            __state.SharedName = target.m_shared.m_name;
            __state.Position = target.m_gridPos;
        }
        return true;
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
    [HarmonyPostfix]
    private static void DoCraftingPostfix(Player player, PreservedSockets __state)
    {
        if (string.IsNullOrEmpty(__state.Raw))
        {
            return;
        }

        // The item is looked up again by the saved slot instead of reusing the earlier reference.
        // Sockets are written only if that item has the same shared name and currently has none,
        // so existing socket data is never overwritten.
        ItemDrop.ItemData target = player.GetInventory().GetItemAt(__state.Position.x, __state.Position.y);
        if (target != null && target.m_shared.m_name == __state.SharedName && !ItemSockets.HasAny(target))
        {
            ItemSockets.WriteRaw(target, __state.Raw);
        }
    }
}
