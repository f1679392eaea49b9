/*
 * Publishes the local player's weapon rarities on their network object, one integer per slot key,
 * so GearGlow on other clients reads the same number. Register republishes on
 * ForgeActions.SocketsChanged. ItemIn maps a key to a hand item or hidden back item, and RarityOf
 * gives an item's highest socket rarity, or zero.
 */
using ForgeOfEnchantment.Core;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// The four character slots that can hold a glowing weapon.
    /// </summary>
    public static class GearGlowSync
    {
        public const string RightKey = "foe_glow_right";
        public const string LeftKey = "foe_glow_left";
        public const string BackRightKey = "foe_glow_back_right";
        public const string BackLeftKey = "foe_glow_back_left";

        /// <summary>Republishes whenever an item's sockets change.</summary>
        public static void Register()
        {
            ForgeActions.SocketsChanged += (player, item) => Publish(player);
        }

        /// <summary>Publishes what the local player holds.</summary>
        public static void Publish(Player player)
        {
            // Only the local player publishes, and only into a ZDO it owns; otherwise nothing is
            // written.
            if (player == null || player != Player.m_localPlayer) return;
            ZDO zdo = ZdoValues.Owned(player.m_nview);
            if (zdo == null) return;

            foreach (string key in Keys)
            {
                ItemDrop.ItemData item = ItemIn(player, key);
                // Non-glowing types and unsocketed items publish zero, which clears that slot's
                // earlier value.
                ZdoValues.Set(zdo, key, GearGlow.Glows(item) ? RarityOf(item) : 0);
            }
        }

        static readonly string[] Keys = { RightKey, LeftKey, BackRightKey, BackLeftKey };

        public static ItemDrop.ItemData ItemIn(Humanoid humanoid, string key)
        {
            if (humanoid == null) return null;
            switch (key)
            {
                case RightKey: return humanoid.GetRightItem();
                case LeftKey: return humanoid.GetLeftItem();
                // The back keys read the hidden items, the weapons put away on the back.
                case BackRightKey: return humanoid.m_hiddenRightItem;
                case BackLeftKey: return humanoid.m_hiddenLeftItem;
                default: return null;
            }
        }

        public static int RarityOf(ItemDrop.ItemData item) =>
            item != null && ItemSockets.HasAny(item) ? ItemSockets.Read(item).HighestRarity : 0;
    }
}
