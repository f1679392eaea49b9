/*
 * Builds the text block that lists the effects coming from the sockets of the player's equipped
 * items. Items yields each distinct socketable equipped item with its filled sockets.
 * EffectOverview.Build then groups these into entries, using catalog lookups, socket values and
 * the active-rule check. Line renders each entry as a label with signed totals, and Source adds an
 * indented grey line per contributing item. Append places the finished block under existing page
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Style;

namespace ForgeOfEnchantment.UI
{
    public static class ActiveEffectsBlock
    {
        private const string SourceIndent = "   ";
        private const string PartSeparator = " · ";

        /// <summary>
        /// These ids go to EffectOverview.Build, and any entry it marks PerItem shows only its
        /// label in Line, so its values appear only on the per-item source lines.
        /// </summary>
        private static readonly HashSet<string> PerItemEffects = new HashSet<string> { "durability", "repair_time" };

        public static string Build(Player player)
        {
            if (player == null) return "";
            var catalog = ForgeCatalog.Current;
            var entries = EffectOverview.Build(
                Items(player),
                catalog.FindEffect,
                (TrophySocket socket) => SocketEffects.Value(socket, catalog),
                ForgeRules.IsActive,
                PerItemEffects);
            // An empty string means the player has no entries, so callers get no heading.
            if (entries.Count == 0) return "";
            var text = new StringBuilder();
            text.Append(TextStyle.Colored(TextStyle.Orange, TextStyle.L("$foe_active_heading")));
            foreach (var entry in entries)
            {
                text.Append('\n').Append(Line(entry));
                foreach (var c in entry.Contributions)
                {
                    text.Append('\n').Append(SourceIndent)
                        .Append(TextStyle.Colored(TextStyle.Grey, Source(c)));
                }
            }
            return text.ToString();
        }

        public static string Append(string pageText, string block)
        {
            // Trailing newlines are trimmed so exactly one blank line separates the page from the
            // block. For example, "Sword\n\n" becomes "Sword\n\n" + block, while null or
            // newline-only text returns the block alone.
            var body = (pageText ?? "").TrimEnd('\n');
            return body.Length == 0 ? block : body + "\n\n" + block;
        }

        private static IEnumerable<EffectOverview.Item> Items(Player player)
        {
            // Deduping by reference stops an item that fills more than one slot from being counted
            // twice.
            var seen = new HashSet<ItemDrop.ItemData>();
            var places = new[]
            {
                player.m_rightItem, player.m_leftItem, player.m_helmetItem, player.m_chestItem,
                player.m_legItem, player.m_shoulderItem, player.m_utilityItem, player.m_trinketItem
            };
            foreach (var item in places)
            {
                // The checks run in order: null first, then duplicates, then socketability.
                if (item == null || !seen.Add(item) || !SocketRules.IsSocketable(item)) continue;
                yield return new EffectOverview.Item(TextStyle.L(item.m_shared.m_name), ItemSockets.Read(item).Filled);
            }
        }

        private static string Line(EffectOverview.Entry entry)
        {
            var label = EffectNames.Label(entry.Pick);
            // Parts without a total are dropped, so a label may end up with no values and is shown
            // bare.
            var parts = entry.PerItem
                ? new List<string>()
                : entry.Parts.Where(part => part.Total.HasValue).Select(part => SocketText.Signed(part.Effect, part.Total.Value)).ToList();
            // Resting entries are all grey and tagged, while active entries colour only their
            // totals orange.
            if (entry.Resting)
            {
                var restingLabel = parts.Count > 0 ? label + ": " + string.Join(PartSeparator, parts) : label;
                return TextStyle.Colored(TextStyle.Grey, restingLabel + "  " + TextStyle.L("$foe_ui_resting"));
            }
            return parts.Count > 0 ? label + ": " + TextStyle.Colored(TextStyle.Orange, string.Join(PartSeparator, parts)) : label;
        }

        private static string Source(EffectOverview.Contribution c)
        {
            // Without a value, only the item name is shown.
            return c.Value.HasValue ? c.ItemName + " " + SocketText.Signed(c.Effect, c.Value.Value) : c.ItemName;
        }
    }
}
