using ForgeOfEnchantment.Balance;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    public static class SocketRules
    {
        public static bool IsTrophy(ItemDrop.ItemData item) =>
            ItemTraits.IsAnyTrophy(item) && TakesPart(TrophyPrefabName(item));

        public static bool IsTrophy(UnityEngine.GameObject prefab) =>
            ItemTraits.IsAnyTrophy(prefab) && TakesPart(prefab.name);

        /// <summary>Whether a trophy may take part in the system at all (stand trophies and unused
        /// ones never do). Boss trophies need synergies enabled.</summary>
        public static bool TakesPart(string trophyPrefab)
        {
            ForgeCatalog catalog = ForgeCatalog.Current;
            return !catalog.IsUnusedTrophy(trophyPrefab) && catalog.FindStandByTrophy(trophyPrefab) == null &&
                   (ForgeBalance.SynergiesEnabled || !IsBossTrophy(trophyPrefab));
        }

        public static bool IsSocketable(ItemDrop.ItemData item)
        {
            // Only unstackable items (max stack 1) whose slot allows at least one socket qualify.
            return item?.m_shared != null && item.m_shared.m_maxStackSize == 1 && MaxSockets(item) > 0;
        }

        public static int MaxSockets(ItemDrop.ItemData item)
        {
            ItemSlot? slot = ItemTraits.Slot(item);
            // Items with no slot get 0 sockets and so are never socketable.
            return slot.HasValue ? ForgeCatalog.Current.SocketsFor(slot.Value) : 0;
        }

        public static bool CanOpenSocket(ItemDrop.ItemData item)
        {
            // Opening stops at the slot's maximum.
            return IsSocketable(item) && ItemSockets.Read(item).OpenSockets < MaxSockets(item);
        }

        public static bool IsBossTrophy(string trophyPrefab) => ForgeCatalog.Current.IsBossTrophy(trophyPrefab);

        /// <summary>Refusal messages, each a language key. Boss trophies belong on capes and every other
        /// trophy stays off them, when synergies are on; with synergies off, any trophy fills a cape.</summary>
        public static bool CanInsert(ItemDrop.ItemData item, ItemDrop.ItemData trophy, Player player, out string reasonKey)
        {
            reasonKey = null;
            if (!IsSocketable(item)) { reasonKey = "$foe_reason_not_socketable"; return false; }
            if (!IsTrophy(trophy)) { reasonKey = "$foe_reason_not_trophy"; return false; }
            SocketData data = ItemSockets.Read(item);
            // A pending choice blocks new inserts until it is resolved.
            if (data.HasPending) { reasonKey = "$foe_reason_pending"; return false; }
            if (data.FreeSockets <= 0) { reasonKey = "$foe_reason_no_free_socket"; return false; }
            // With synergies off, IsTrophy has already refused boss trophies, so capes take
            // ordinary trophies.
            bool capeNeedsBoss = ForgeBalance.SynergiesEnabled && ItemTraits.Slot(item) == ItemSlot.Cape;
            if (ForgeBalance.SynergiesEnabled && IsBossTrophy(TrophyPrefabName(trophy)) != capeNeedsBoss)
            {
                reasonKey = capeNeedsBoss ? "$foe_reason_cape_boss_only" : "$foe_reason_boss_cape_only";
                return false;
            }
            // When no effect is left to roll, refuse rather than lose the trophy.
            if (!capeNeedsBoss &&
                EffectPool.Size(ForgeRules.RollableEffects(), ItemTraits.ForPool(item),
                    Rarity(trophy), SocketEffects.TakenKeys(data, ForgeCatalog.Current)) == 0)
            {
                reasonKey = "$foe_reason_no_effect";
                return false;
            }
            return true;
        }

        /// <summary>Merging: only for same-type pieces, only if the donor has filled sockets, and only
        /// if the target has room for every trophy - so nothing ever splits or falls to the ground.</summary>
        public static bool CanMerge(ItemDrop.ItemData source, ItemDrop.ItemData target, out string reasonKey)
        {
            reasonKey = null;
            // Null items and merging an item with itself are refused with the not-socketable key.
            if (source == null || target == null || source == target)
            {
                reasonKey = "$foe_reason_not_socketable";
                return false;
            }
            if (!IsSocketable(source) || !IsSocketable(target))
            {
                reasonKey = "$foe_reason_not_socketable";
                return false;
            }
            SocketData have = ItemSockets.Read(source);
            SocketData space = ItemSockets.Read(target);
            // The donor must hold trophies, or there is nothing to move.
            if (have.Filled.Count == 0) { reasonKey = "$foe_ui_no_filled"; return false; }
            if (have.HasPending || space.HasPending) { reasonKey = "$foe_reason_pending"; return false; }
            // Item types must match exactly.
            if (source.m_shared.m_itemType != target.m_shared.m_itemType)
            {
                reasonKey = "$foe_reason_merge_type";
                return false;
            }
            // Compared against the donor's filled count, not its open sockets. Example: 2 free and
            // 3 filled is refused.
            if (space.FreeSockets < have.Filled.Count)
            {
                reasonKey = "$foe_reason_merge_space";
                return false;
            }
            return true;
        }

        public static int Rarity(ItemDrop.ItemData trophy)
        {
            // A null trophy counts as rarity 1. Quality is clamped to 1..6, so 0 becomes 1 and 9
            // becomes 6.
            int quality = trophy?.m_quality ?? 1;
            return quality < RarityRoll.Lowest ? RarityRoll.Lowest : quality > RarityRoll.Highest ? RarityRoll.Highest : quality;
        }

        public static string TrophyPrefabName(ItemDrop.ItemData trophy) => ItemPrefabs.Name(trophy);
    }
}
