using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Effects;
using ForgeOfEnchantment.Style;

namespace ForgeOfEnchantment.UI
{
    // A cape's standing gift: the boss synergy its boss trophy grants,
    // or none until a boss sits in the cape.
    public static class SynergyText
    {
        /// <summary>
        /// Null for anything that is not a socketable cape, and for a cape with nothing filled.
        /// </summary>
        public static SynergyDefinition OfCape(ItemDrop.ItemData item)
        {
            if (item == null || ItemTraits.Slot(item) != ItemSlot.Cape || !SocketRules.IsSocketable(item)) return null;
            SocketData data = ItemSockets.Read(item);
            // Only the first filled socket decides the synergy; any later sockets are not
            // consulted.
            return data.Filled.Count > 0
                ? ForgeCatalog.Current.FindSynergyByBoss(data.Filled[0].TrophyPrefab)
                : null;
        }

        public static string Name(SynergyDefinition synergy)
        {
            return TextStyle.Colored(HuntGroupStyle.BossHex, TextStyle.L(synergy.NameKey));
        }

        public static string Gift(SynergyDefinition synergy, bool highlight)
        {
            // For example, a SpecialValue of 12.5 reads "12.5%" and 10 reads "10%".
            string value = synergy.SpecialValue.ToString("0.#") + "%";
            // The localization key is built from the Special name, and the formatted value is
            // passed as its argument.
            return TextStyle.L("$foe_synergy_special_" + synergy.Special, highlight ? TextStyle.Colored(TextStyle.Orange, value) : value);
        }

        // Each part with its progress when counts are given (met parts in
        // their group color, short parts grey), or the bare recipe when
        // counts are null.
        public static string Recipe(SynergyDefinition synergy, IReadOnlyDictionary<HuntGroup, int> counts)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<HuntGroup, int> part in synergy.Recipe)
            {
                string group = TextStyle.L(HuntGroupStyle.NameKey(part.Key));
                if (counts == null)
                {
                    parts.Add(part.Value + " " + TextStyle.Colored(HuntGroupStyle.ColorHex(part.Key), group));
                    continue;
                }

                // Progress comes from SynergyRules.Counted rather than a direct lookup in counts,
                // so shown numbers match how the rule counts them. For example, a 3-part need at 2
                // shows "2/3" in grey, and at 3 shows it in the group color.
                int counted = SynergyRules.Counted(synergy.Recipe, counts, part.Key);
                parts.Add(counted >= part.Value
                    ? TextStyle.Colored(HuntGroupStyle.ColorHex(part.Key), group) + " " + counted + "/" + part.Value
                    : TextStyle.Colored(TextStyle.Grey, group + " " + counted + "/" + part.Value));
            }

            return string.Join("  ·  ", parts);
        }

        // The synergy's name, its gift (highlighted while the recipe is met,
        // grey while it is short) and the recipe with progress.
        public static string Block(SynergyDefinition synergy)
        {
            // Counts come from the live service, so the block reflects the player's current hunt
            // groups.
            IReadOnlyDictionary<HuntGroup, int> counts = SocketEffectService.Current.HuntGroups.Counts;
            string gift = SynergyRules.IsMet(synergy.Recipe, counts)
                ? Gift(synergy, highlight: true)
                : TextStyle.Colored(TextStyle.Grey, Gift(synergy, highlight: false));
            return TextStyle.L("$foe_ui_synergy") + ": " + Name(synergy) + "\n" + gift + "\n" + Recipe(synergy, counts);
        }
    }
}
