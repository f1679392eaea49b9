/*
 * Drives the forge's upgrade tab, where an upgrade opens one more socket on an item. ListsItem
 * decides whether an item is listed and whether its cost can be paid, using the cached recipe for
 * the next socket count. Update rewrites the panel texts for the selected item. OpenSocket
 * attempts the opening, reports it, plays the station's success or fail effects, and refreshes the
 * panel.
 */
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.Style;
using UnityEngine;

namespace ForgeOfEnchantment.UI;

public static class UpgradeTab
{
    public static void OpenSocket(InventoryGui gui, Player player)
    {
        ItemDrop.ItemData target = gui.m_craftUpgradeItem;
        SocketOutcome? outcome = ForgeActions.TryOpenSocket(player, target, gui.m_craftRecipe);
        // A null outcome produces no message or effect, but the panel is still refreshed below.
        if (outcome != null)
        {
            ForgeMessages.SocketOpened(player, target, outcome.Value);
            CraftingStation station = player.GetCurrentCraftingStation();
            if (station != null)
            {
                (outcome == SocketOutcome.Success ? station.m_craftItemDoneEffects : station.m_craftItemDoneFailEffects)
                    .Create(player.transform.position, Quaternion.identity, null, 1f, -1, ZDOID.None);
            }
        }
        gui.UpdateCraftingPanel();
    }

    public static bool ListsItem(Player player, ItemDrop.ItemData item, out Recipe recipe, out bool canPay)
    {
        recipe = null;
        canPay = true;
        if (!SocketRules.CanOpenSocket(item))
        {
            return false;
        }
        // Asks for the recipe of the next socket, so an item with 2 open sockets gets the recipe
        // for socket 3.
        recipe = SocketRecipeCache.Get(item, ItemSockets.Read(item).OpenSockets + 1);
        canPay = ForgeCost.CanPay(player, recipe);
        // The item is listed only when that recipe exists. canPay is still set from ForgeCost with
        // whatever recipe was found.
        return recipe != null;
    }

    public static void Update(InventoryGui gui)
    {
        ItemDrop.ItemData item = gui.m_selectedRecipe.ItemData;
        CraftingSocketRow.Show(gui, item);
        if (gui.m_selectedRecipe.Recipe == null || item == null)
        {
            return;
        }
        gui.m_itemCraftType.text = TextStyle.L("$foe_ui_warning_socket");
        // The tooltip is built at the item's current quality and world level, its socket lines are
        // removed, and the result is then localized.
        gui.m_recipeDecription.text = "\n" + TextStyle.L(ItemTooltip.WithoutSocketLines(() => ItemDrop.ItemData.GetTooltip(item, item.m_quality, true, Game.m_worldLevel)));
        gui.m_craftButton.GetComponentInChildren<TMPro.TMP_Text>().text = TextStyle.L("$foe_ui_button_open");
    }
}
