using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    /// Reading worn gear as a hunt group sees it - both sockets the same kind of fact, and which place a
    /// put-on piece bids for. One definition for the game and for the tests that guard it.
    public static class GearPlaces
    {
        /// What a socketed item is worn as. Worn trophies are read off the item's own sockets - the ones
        /// written into the item - so a bump in the prefab's socket count never changes a save or a
        /// standing already written.
        public static GearPiece Piece(ItemDrop.ItemData item, GearPlace place)
            => Piece(item, ItemSockets.Read(item), place);

        /// <summary>
        /// Every filled socket adds its trophy prefab, pending ones included, because only the
        /// prefab name is read here.
        /// </summary>
        public static GearPiece Piece(ItemDrop.ItemData item, SocketData sockets, GearPlace place)
        {
            GearPiece piece = new GearPiece { Place = place, OpenSockets = sockets.OpenSockets, Source = item };
            foreach (TrophySocket trophy in sockets.Filled) piece.Trophies.Add(trophy.TrophyPrefab);
            return piece;
        }

        /// Where a piece of armour is worn, from the slot the catalog files it under. Null when there is no
        /// slot to answer with.
        public static GearPlace? Armor(ItemDrop.ItemData item)
        {
            // Weapon, Shield and Tool slots fall to the default, so held gear never gets an armour
            // place; it goes through Held or WhenPutOn.
            switch (ItemTraits.Slot(item))
            {
                case ItemSlot.Helmet: return GearPlace.Head;
                case ItemSlot.Chest: return GearPlace.Chest;
                case ItemSlot.Legs: return GearPlace.Legs;
                case ItemSlot.Cape: return GearPlace.Cape;
                case ItemSlot.Utility: return GearPlace.Utility;
                case ItemSlot.Trinket: return GearPlace.Trinket;
                default: return null;
            }
        }

        /// A held tool or weapon is worn in the hand it is held in - unless it takes both hands.
        public static GearPlace Held(ItemDrop.ItemData item, GearPlace hand)
            => TakesBothHands(item) ? GearPlace.BothHands : hand;

        /// Where a piece goes when it is put on: its armour slot, a two-hander both hands, a shield the off
        /// hand, a one-handed weapon or tool the main hand, and a torch the off hand when a one-handed weapon
        /// is held and the off hand is free, otherwise the main hand. Null for anything else.
        public static GearPlace? WhenPutOn(ItemDrop.ItemData item, HuntGroupGear gear)
        {
            GearPlace? armour = Armor(item);
            if (armour != null) return armour;
            // TakesBothHands reads m_shared without a guard, so this check has to come first.
            if (item?.m_shared == null) return null;
            // Bows count as both hands here as well.
            if (TakesBothHands(item)) return GearPlace.BothHands;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Shield:
                    return GearPlace.OffHand;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Tool:
                    return GearPlace.MainHand;
                case ItemDrop.ItemData.ItemType.Torch:
                    // Example: with a one-handed weapon in the main hand and an empty off hand,
                    // the torch goes to the off hand. Otherwise it bids for the main hand and
                    // displaces what is there.
                    GearPiece mainHand = Worn(gear, GearPlace.MainHand);
                    // When the main-hand Source is not an ItemData, it never counts as a
                    // one-handed weapon.
                    bool shortWeapon = (mainHand?.Source as ItemDrop.ItemData)?.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon;
                    return shortWeapon && Worn(gear, GearPlace.OffHand) == null ? GearPlace.OffHand : GearPlace.MainHand;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The caller must ensure m_shared is set; Held calls this unguarded.
        /// </summary>
        private static bool TakesBothHands(ItemDrop.ItemData item)
            => item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow;

        private static GearPiece Worn(HuntGroupGear gear, GearPlace place)
        {
            // The first piece at the place wins.
            foreach (GearPiece piece in gear.Pieces) if (piece.Place == place) return piece;
            return null;
        }
    }
}
