/*
 * Builds and caches Recipe objects so the forge can show socket, merge and display costs without
 * touching ObjectDB's recipe list. Each getter resolves the item's prefab and forms a key from the
 * prefab name and a purpose suffix. Requirements are built only on a cache miss, from ForgeBalance
 * costs resolved to ItemDrops in ObjectDB. Register hooks the cache clear to ObjectDB becoming
 * ready.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Balance;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// One synthetic Recipe per item prefab and purpose, cached and never added to the shared
    /// ObjectDB recipe list.
    /// </summary>
    public static class SocketRecipeCache
    {
        /// <summary>
        /// Keyed by prefab name plus suffix: for example, socket 2 on a prefab named "SwordIron"
        /// gives "SwordIron#2".
        /// </summary>
        static readonly Dictionary<string, Recipe> Cache = new();

        /// <summary>
        /// Recipes built before the forge prefab and the cost items exist are dropped once the
        /// game's prefabs and ObjectDB are ready.
        /// </summary>
        public static void Register() => M2Core.Content.GameData.ObjectDbReady += Cache.Clear;

        public static Recipe Get(ItemDrop.ItemData item, int socketIndex) =>
            GetOrCreate(item, "#" + socketIndex, () => BuildRequirements(ForgeBalance.CostsForSocket(socketIndex)));

        public static Recipe GetMerge(ItemDrop.ItemData item, int trophyCount) =>
            GetOrCreate(item, "#merge" + trophyCount, () => BuildRequirements(ForgeBalance.CostsForMerge(trophyCount)));

        /// <summary>
        /// The item's recipe with no requirements, cached like the others.
        /// </summary>
        public static Recipe GetDisplay(ItemDrop.ItemData item) =>
            GetOrCreate(item, "#view", () => Array.Empty<Piece.Requirement>());

        static Recipe GetOrCreate(ItemDrop.ItemData item, string suffix, Func<Piece.Requirement[]> requirements)
        {
            // When the item has no drop prefab, the prefab is looked up in ObjectDB by its shared
            // data. If neither is found, the result is null, so callers must handle a null recipe.
            GameObject prefab = item.m_dropPrefab != null ? item.m_dropPrefab : ObjectDB.instance.GetItemPrefab(item.m_shared);
            if (prefab == null) return null;

            string key = prefab.name + suffix;

            // The null check also rebuilds an entry whose Unity object was destroyed, because
            // Unity's null comparison treats destroyed objects as null.
            if (Cache.TryGetValue(key, out Recipe existing) && existing != null)
                return existing;

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "foe_socket_" + key;
            recipe.m_item = prefab.GetComponent<ItemDrop>();
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_minStationLevel = 1;
            // The station stays null while the forge prefab does not exist yet; the ObjectDbReady
            // clear drops such recipes.
            recipe.m_craftingStation = ForgeStation.Prefab != null
                ? ForgeStation.Prefab.GetComponent<CraftingStation>()
                : null;
            recipe.m_resources = requirements();

            Cache[key] = recipe;
            return recipe;
        }

        static Piece.Requirement[] BuildRequirements(SocketCost[] costs)
        {
            List<Piece.Requirement> reqs = new();

            foreach (SocketCost cost in costs)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(cost.ItemPrefab);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;

                // A cost item missing from ObjectDB is skipped with a warning, so the recipe asks
                // for less rather than failing.
                if (drop == null)
                {
                    Plugin.Log.LogWarning($"Socket cost item '{cost.ItemPrefab}' not found in ObjectDB; skipping.");
                    continue;
                }

                reqs.Add(new Piece.Requirement
                {
                    m_resItem = drop,
                    m_amount = cost.Amount,
                    m_amountPerLevel = 0,
                    m_upgraderResource = true,
                    m_recover = false
                });
            }

            return reqs.ToArray();
        }
    }
}
