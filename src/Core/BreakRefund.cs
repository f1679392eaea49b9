namespace ForgeOfEnchantment.Core;

using UnityEngine;

/// <summary>
/// Part of what it cost returned when an item is broken down, at vanilla's rate.
/// </summary>
public static class BreakRefund {
    private const string VanillaIdol = "Upgrader0Weapon";

    /// <summary>Adds the refund to the player, each resource at its share of what its recipe asks.</summary>
    public static void Give(Player player, ItemDrop.ItemData item, bool costCheated) {
        float share = Share();
        // A share of 0 skips the recipe lookup. An item with no recipe returns nothing.
        Recipe recipe = share > 0f ? ObjectDB.instance.GetRecipe(item) : null;
        if (recipe == null) return;

        // Made for free, so what falls out is marked as made for free too.
        CraftingStation station = player.GetCurrentCraftingStation();
        ZNetView view = station != null ? station.GetComponent<ZNetView>() : null;
        ZDO stationData = view != null ? view.GetZDO() : null;
        // The bypass flag wins over every cheat source.
        bool free = (costCheated || item.m_cheated || player.NoCostCheat() || (stationData != null && CheatUtils.IsCheated(stationData)))
            && !PlayerProfile.s_bypassCheatChecks;

        foreach (Piece.Requirement requirement in recipe.m_resources) {
            // Requirements marked not to recover give nothing back.
            if (!requirement.m_recover || requirement.m_resItem == null) continue;

            int cost = 0;
            // Cost is summed over every quality up to the item's. At quality 3 with per-level
            // amounts of 5, 3 and 3, it is 11.
            for (int quality = 1; quality <= item.m_quality; quality++) cost += requirement.GetAmount(quality);

            // For example, 11 at a share of 0.3 is 3.3, which rounds to 3.
            int amount = Mathf.RoundToInt(cost * share);
            if (amount <= 0) continue;

            ItemDrop.ItemData resource = requirement.m_resItem.m_itemData;
            player.GetInventory().AddItem(requirement.m_resItem.name, amount, resource.m_quality, resource.m_variant,
                player.GetPlayerID(), player.GetPlayerName(), new Vector2i(-1, -1), free, false, true);
        }
    }

    /// <summary>Vanilla's rate, read from a vanilla item.</summary>
    private static float Share() {
        GameObject idol = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(VanillaIdol) : null;
        ItemDrop drop = idol != null ? idol.GetComponent<ItemDrop>() : null;
        // A missing prefab gives a share of 0, and with it no refund at all.
        return drop != null ? drop.m_itemData.m_shared.m_breakReturnIngreientsAmount : 0f;
    }
}
