/*
 * Inventory tooltip text is adjusted through two static flags that bracket a tooltip build.
 * s_socketsAsSlots withholds socket lines, and s_setTrophy makes a trophy's tooltip describe one
 * particular socketed trophy. Text appends repair-level and socket lines to non-trophies. For
 * trophies, it replaces the vanilla quality line with a rarity and group subtitle and adds effect,
 * scar and boss synergy notes. WithoutSocketLines and SetTrophyTooltip reset their flag in finally
 * blocks, so the flag lasts only for the wrapped call.
 */
using System;
using System.Text;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Effects.Hooks;
using ForgeOfEnchantment.Style;
using UnityEngine;
using static ForgeOfEnchantment.Style.TextStyle;

namespace ForgeOfEnchantment.UI
{
    /// Builds the inventory tooltip text: a trophy's rarity and group subtitle,
    /// its enchantment and scar notes, and the socket lines of the item carrying
    /// the trophies.
    public static class ItemTooltip
    {
        /// <summary>
        /// While true, Text leaves out the item's socket lines.
        /// </summary>
        private static bool s_socketsAsSlots;
        /// <summary>
        /// The socket whose effect and scars Text describes. It is set only during
        /// SetTrophyTooltip.
        /// </summary>
        private static TrophySocket s_setTrophy;

        /// <summary>
        /// Unlike WithoutSocketLines, this flag stays as set until the caller changes it.
        /// </summary>
        public static void SocketsAsSlots(bool on) { s_socketsAsSlots = on; }

        /// <summary>
        /// Builds a tooltip with the item's own socket lines withheld — the caller
        /// shows its own set of trophies — and always clears that afterwards.
        /// </summary>
        public static string WithoutSocketLines(Func<string> build)
        {
            s_socketsAsSlots = true;
            try { return build(); }
            finally { s_socketsAsSlots = false; }
        }

        public static string SetTrophyTooltip(TrophySocket socket)
        {
            // An empty tooltip results when ObjectDB or the prefab's ItemDrop is missing.
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(socket.TrophyPrefab) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) return "";
            s_setTrophy = socket;
            // The socket's rarity is passed as the quality level. The flag is cleared even if
            // GetTooltip throws.
            try { return ItemDrop.ItemData.GetTooltip(drop.m_itemData, socket.Rarity, false, Game.m_worldLevel); }
            finally { s_setTrophy = null; }
        }

        /// Rarity-coloured display name.
        public static string Title(ItemDrop.ItemData item, string title)
        {
            // A trophy uses its own quality as its rarity; a socketed item uses the highest rarity
            // among its trophies. Anything else gets 0 and stays uncoloured.
            int rarity = SocketRules.IsTrophy(item) ? item.m_quality
                : ItemSockets.HasAny(item) ? ItemSockets.Read(item).HighestRarity : 0;
            return rarity > 0 ? RarityStyle.Colored(rarity, title) : title;
        }

        public static string Text(ItemDrop.ItemData item, int qualityLevel, string text)
        {
            if (!SocketRules.IsTrophy(item))
            {
                text = WithRepairLevel(item, text);
                return s_socketsAsSlots ? text : text + SocketLines(item);
            }
            string prefab = SocketRules.TrophyPrefabName(item);
            // The vanilla quality line is removed only on an exact match. For quality 3 that is
            // "\n$item_quality: " followed by an orange "3".
            text = L(Subtitle(prefab, qualityLevel)) + "\n" + text.Replace(VanillaQualityLine(qualityLevel), "");
            // Effect and scar notes appear only when the tooltip is built for a particular socket.
            string effect = s_setTrophy != null ? SocketText.EffectText(s_setTrophy) : "";
            if (effect.Length > 0) text += "\n\n" + effect;
            if (s_setTrophy != null && s_setTrophy.Scars > 0) text += "\n" + SocketText.Scars(s_setTrophy.Scars);
            // Only trophies the catalog ties to a boss synergy get the synergy block.
            SynergyDefinition synergy = ForgeCatalog.Current.FindSynergyByBoss(prefab);
            if (synergy != null) text += "\n\n" + SynergyText.Block(synergy);
            return text;
        }

        private static string SocketLines(ItemDrop.ItemData item)
        {
            // Items that are not socketable, or have no filled sockets, get no socket lines.
            if (!SocketRules.IsSocketable(item)) return "";
            SocketData sockets = ItemSockets.Read(item);
            if (sockets.Filled.Count == 0) return "";
            StringBuilder text = new StringBuilder("\n");
            foreach (TrophySocket socket in sockets.Filled)
            {
                string effect = SocketText.EffectText(socket);
                // A socket without effect text falls back to its trophy's coloured name.
                text.Append('\n').Append(effect.Length > 0 ? effect : SocketText.ColoredName(socket.TrophyPrefab));
            }
            SynergyDefinition synergy = SynergyText.OfCape(item);
            if (synergy != null) text.Append("\n\n").Append(SynergyText.Block(synergy));
            return text.ToString();
        }

        /// <summary>
        /// Inserts the repair-level line right after the durability line. If the durability line is
        /// last, it goes at the end. Items without a refill, or whose text has no durability line,
        /// are returned unchanged.
        /// </summary>
        private static string WithRepairLevel(ItemDrop.ItemData item, string text)
        {
            if (!Refillable.Has(item)) return text;
            int line = text.IndexOf("\n$item_durability:", StringComparison.Ordinal);
            if (line < 0) return text;
            int end = text.IndexOf('\n', line + 1);
            if (end < 0) end = text.Length;
            // For example, "…\n$item_durability: 50\n$item_weight…" gains the new line just before
            // "\n$item_weight".
            return text.Insert(end, "\n$item_repairlevel: " + Colored(Orange, "1"));
        }

        private static string VanillaQualityLine(int quality) { return "\n$item_quality: " + Colored(Orange, quality.ToString()); }

        /// <summary>
        /// Rarity is left-aligned and the group name, or the boss note, is right-aligned on the
        /// same visual line through a zero-height line break. A group match takes precedence over
        /// the boss note.
        /// </summary>
        private static string Subtitle(string prefab, int rarity)
        {
            string quality = "<align=left>" + RarityStyle.ColoredName(rarity) + "</align>";
            HuntGroup? hunt = SocketText.GroupOf(prefab);
            string notes = hunt != null ? Colored(HuntGroupStyle.ColorHex(hunt.Value), HuntGroupStyle.NameKey(hunt.Value))
                : SocketRules.IsBossTrophy(prefab) ? Colored(HuntGroupStyle.BossHex, "$foe_trophy_boss") : null;
            return notes == null ? quality : quality + "<line-height=0>\n</line-height><align=right>" + notes + "</align>";
        }
    }
}
