using System.Collections.Generic;
using System.Linq;
using ForgeOfEnchantment.Core;
using UnityEngine;

namespace ForgeOfEnchantment.UI
{
    /// <summary>The forge's list: every item the open tab lists, in the tab's own shelf.</summary>
    public static class ForgeRecipeList
    {
        public static void Fill(InventoryGui gui, Player player)
        {
            // The list's UI elements are destroyed before the list is cleared; clearing alone
            // would leave them on screen.
            foreach (InventoryGui.RecipeDataPair pair in gui.m_availableRecipes)
                Object.Destroy(pair.InterfaceElement);
            gui.m_availableRecipes.Clear();

            ForgeTabMode mode = ForgeTab.OpenTab;
            IEnumerable<ItemDrop.ItemData> items = player.GetInventory().GetAllItems();
            // A null open tab means the upgrade tab.
            if (mode != null)   // the open tab's order is its own; the upgrade keeps the game's inventory order
                items = mode.Order(items);
            // Listed once from a fixed snapshot of the ordered items.
            foreach (ItemDrop.ItemData item in items.ToList())
            {
                bool listed = mode != null
                    ? mode.ListsItem(player, item, out Recipe recipe, out bool canPay)
                    : UpgradeTab.ListsItem(player, item, out recipe, out canPay);
                if (listed)
                    gui.AddRecipeToList(player, recipe, item, canPay);
            }

            // Never shorter than the base size; 10 entries at 32 spacing give 320 unless the base
            // is larger.
            float height = Mathf.Max(gui.m_recipeListBaseSize, gui.m_availableRecipes.Count * gui.m_recipeListSpace);
            gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }
}
