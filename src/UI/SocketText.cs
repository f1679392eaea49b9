/*
 * Turns socket, effect and catalog data into the localized, colored strings and colors the forge
 * UI shows. Trophy names take their hunt group's color from the current catalog. Effect lines
 * combine a label with a signed, unit-suffixed value whose color follows the roll: `IsTopRoll`
 * needs a rarity above the lowest and a curved roll above 0.9. Range texts come from
 * `SocketEffects.TryRange` at one rarity or across the lowest and highest. `PoolOverview`
 * classifies the item's possible effects for the pool panel, merging entries that share a label
 * and placing favored ones first. Every lookup reads `ForgeCatalog.Current` at call time.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Style;
using UnityEngine;

namespace ForgeOfEnchantment.UI
{
    // Turns data into the words and colors a player sees.
    public static class SocketText
    {
        /// <summary>
        /// Thresholds on the curved roll: below 0.1 reads grey, above 0.9 is a top roll.
        /// </summary>
        private const float RollMidFrom = 0.1f;
        private const float RollTopAbove = 0.9f;
        public static HuntGroup? GroupOf(string trophyPrefab)
        {
            // Null when the catalog gives the trophy no hunt group.
            return ForgeCatalog.Current.TryGetHuntGroup(trophyPrefab, out HuntGroup group) ? group : (HuntGroup?)null;
        }

        public static Color? GroupColor(string trophyPrefab)
        {
            HuntGroup? group = GroupOf(trophyPrefab);
            return group.HasValue ? HuntGroupStyle.Color(group.Value) : (Color?)null;
        }

        public static string ColoredName(string trophyPrefab)
        {
            // Trophies without a group keep a plain localized name.
            string name = TextStyle.L(ItemPrefabs.SharedName(trophyPrefab));
            HuntGroup? group = GroupOf(trophyPrefab);
            return group.HasValue ? TextStyle.Colored(HuntGroupStyle.ColorHex(group.Value), name) : name;
        }

        public static string EffectText(TrophySocket socket)
        {
            // Checks run in order: pending, then concealed (shown as a grey "?"), then no effect
            // (empty).
            if (socket.IsPending) return TextStyle.L("$foe_ui_pending");
            if (RollShow.Conceals(socket)) return TextStyle.Colored(TextStyle.Grey, "?");
            if (!socket.Effect.HasValue) return "";
            EffectDefinition definition = ForgeCatalog.Current.FindEffect(socket.Effect.Value.EffectId);
            string name = EffectNames.Label(socket.Effect.Value);
            string value = RolledValue(socket);
            // An inactive effect is shown entirely grey with a resting note, skipping roll
            // coloring.
            if (!ForgeRules.IsActive(definition))
            {
                string text = value.Length > 0 ? name + ": " + value : name;
                return TextStyle.Colored(TextStyle.Grey, text + "  " + TextStyle.L("$foe_ui_resting"));
            }

            return Line(name, value, socket.Rarity, socket.Roll);
        }

        public static string CandidateText(EffectCandidate candidate, int rarity)
        {
            return Line(EffectNames.Label(candidate.Pick), ValueText(candidate.Pick, rarity, candidate.Roll), rarity, candidate.Roll);
        }

        private static string Line(string label, string value, int rarity, float roll)
        {
            // An empty value leaves the bare label with no colon.
            return value.Length == 0 ? label : label + ": " + TextStyle.Colored(ValueColor(rarity, roll), value);
        }

        public static bool IsTopRoll(int rarity, float roll)
        {
            // The lowest rarity can never be a top roll, however high the roll.
            return rarity > RarityRoll.Lowest && ValueMath.Curve(roll) > RollTopAbove;
        }

        public static string ValueColor(int rarity, float roll)
        {
            return IsTopRoll(rarity, roll) ? RarityStyle.ColorHex(rarity) : TextStyle.Orange;
        }

        public static bool Sparkles(int rarity, float roll)
        {
            // Sparkle needs both a rarity of at least `SparkleFrom` and a top roll.
            return rarity >= SlotMarkers.SparkleFrom && IsTopRoll(rarity, roll);
        }

        // Tints a rolled stat by where the roll landed: a top roll takes its
        // rarity's color, the weakest rolls read grey, everything else white.
        public static Color RollColor(int rarity, float roll)
        {
            if (IsTopRoll(rarity, roll)) return RarityStyle.Color(rarity);
            // For a non-top roll, a curve of 0.05 gives grey and a curve of 0.5 gives white.
            return ValueMath.Curve(roll) >= RollMidFrom ? Color.white : TextStyle.GreyColor;
        }

        public static string ValueText(EffectPick pick, int rarity, float roll)
        {
            double? value = SocketEffects.Value(pick, rarity, roll, ForgeCatalog.Current);
            EffectDefinition effect = ForgeCatalog.Current.FindEffect(pick.EffectId);
            // Empty when either the value or the effect definition is missing.
            return value.HasValue && effect != null ? Signed(effect, value.Value) : "";
        }

        public static string Signed(EffectDefinition effect, double value)
        {
            // A lowering percent effect with a value of 12.5 gives "-12.5%".
            return Sign(effect) + Format(effect.Unit, value);
        }

        public static string SpanText(EffectPick pick, int rarity)
        {
            EffectDefinition definition = ForgeCatalog.Current.FindEffect(pick.EffectId);
            if (definition == null || !SocketEffects.TryRange(pick, rarity, ForgeCatalog.Current, out var low, out var high)) return "";
            // Only the high end carries the unit, as in "+5–10%".
            return Sign(definition) + Number(low) + "–" + Format(definition.Unit, high);
        }

        public static string TopText(EffectPick pick)
        {
            EffectDefinition definition = ForgeCatalog.Current.FindEffect(pick.EffectId);
            // Shows the best value possible, at the highest rarity.
            if (definition == null || !SocketEffects.TryRange(pick, RarityRoll.Highest, ForgeCatalog.Current, out _, out var high)) return "";
            return Sign(definition) + Format(definition.Unit, high);
        }

        // The exact roll of a socket, or nothing while it is pending or empty.
        public static string RolledValue(TrophySocket socket)
        {
            return socket.IsPending || !socket.Effect.HasValue
                ? ""
                : ValueText(socket.Effect.Value, socket.Rarity, socket.Roll);
        }

        // Every pool effect with the item's traits; Favored when the held
        // trophy carries the effect's group (sorted first so the highlight
        // survives clipping).
        public sealed class PoolEntry
        {
            /// <summary>
            /// `Span` may join several ranges with " / " when effects share a label.
            /// </summary>
            public string Label;
            public PoolState State;
            public string Span;
        }

        public enum PoolState
        {
            Open,
            Favored,
            Unavailable,
        }

        public static List<PoolEntry> PoolOverview(ItemDrop.ItemData item, ItemDrop.ItemData trophy)
        {
            List<PoolEntry> entries = new List<PoolEntry>();
            PoolItem traits = ItemTraits.ForPool(item);
            if (traits == null) return entries;

            ForgeCatalog catalog = ForgeCatalog.Current;
            HashSet<string> taken = SocketEffects.TakenKeys(ItemSockets.Read(item), catalog);
            // Without a trophy, availability and ranges are judged at the highest rarity.
            int rarity = trophy != null ? SocketRules.Rarity(trophy) : RarityRoll.Highest;
            // The lean stays null without a trophy or when the trophy has no hunt group.
            HuntGroup? lean = trophy != null && catalog.TryGetHuntGroup(SocketRules.TrophyPrefabName(trophy), out HuntGroup group) ? group : (HuntGroup?)null;
            Dictionary<string, PoolEntry> byLabel = new Dictionary<string, PoolEntry>();

            foreach (EffectDefinition effect in ForgeRules.RollableEffects())
            {
                // Effects that cannot fit even at the highest rarity are left out; those that fit
                // only at higher rarities than the trophy's appear as `Unavailable`.
                if (!EffectPool.Fits(effect, traits, RarityRoll.Highest)) continue;
                // `Favored` needs an untaken effect that fits the trophy's rarity and whose home
                // group matches the trophy's; any other untaken fit is `Open`.
                PoolState state = !EffectPool.IsTaken(effect, traits, taken) && EffectPool.Fits(effect, traits, rarity)
                    ? (lean.HasValue && effect.Home == lean
                        ? PoolState.Favored
                        : PoolState.Open)
                    : PoolState.Unavailable;
                EffectPick pick = new EffectPick(effect.Id);
                // With a trophy, the span covers that rarity; without one, it runs from the lowest
                // rarity's low end to the highest's high end.
                string span = trophy != null ? SpanText(pick, rarity) : FullSpanText(pick);
                string label = EffectNames.Label(pick);
                // A repeated label updates the first entry instead of adding a row.
                if (byLabel.TryGetValue(label, out PoolEntry existing))
                {
                    existing.State = Better(existing.State, state);
                    if (span.Length > 0) existing.Span = existing.Span.Length > 0 ? existing.Span + " / " + span : span;
                    continue;
                }

                PoolEntry entry = new PoolEntry { Label = label, State = state, Span = span };
                byLabel[label] = entry;
                entries.Add(entry);
            }

            List<PoolEntry> sorted = new List<PoolEntry>(entries.Count);
            // Favored entries come first, and catalog order is kept within each part.
            sorted.AddRange(entries.FindAll(entry => entry.State == PoolState.Favored));
            sorted.AddRange(entries.FindAll(entry => entry.State != PoolState.Favored));
            return sorted;
        }

        public static string FullSpanText(EffectPick pick)
        {
            EffectDefinition definition = ForgeCatalog.Current.FindEffect(pick.EffectId);
            // Low comes from the lowest rarity and high from the highest; if either is missing,
            // the result is empty.
            if (definition == null || !SocketEffects.TryRange(pick, RarityRoll.Lowest, ForgeCatalog.Current, out var low, out _) ||
                !SocketEffects.TryRange(pick, RarityRoll.Highest, ForgeCatalog.Current, out _, out var high)) return "";
            return Sign(definition) + Number(low) + "–" + Format(definition.Unit, high);
        }

        private static PoolState Better(PoolState a, PoolState b)
        {
            // `Favored` wins; otherwise any `Open` wins, so `Unavailable` plus `Open` gives
            // `Open`.
            return a == PoolState.Favored || b == PoolState.Favored
                ? PoolState.Favored
                : (a != PoolState.Open && b != PoolState.Open
                    ? PoolState.Unavailable
                    : PoolState.Open);
        }

        public static List<string> PoolLabels(ItemDrop.ItemData item, int rarity)
        {
            List<string> names = new List<string>();
            PoolItem traits = ItemTraits.ForPool(item);
            if (traits == null) return names;

            foreach (EffectDefinition effect in ForgeRules.RollableEffects())
            {
                if (!EffectPool.Fits(effect, traits, rarity)) continue;
                string label = EffectNames.Label(new EffectPick(effect.Id));
                // Labels are deduplicated, keeping first-seen order.
                if (!names.Contains(label)) names.Add(label);
            }

            return names;
        }

        private static string Sign(EffectDefinition effect)
        {
            return effect.Lowers ? "-" : "+";
        }

        private static string Format(EffectUnit unit, double value)
        {
            string number = Number(value);
            switch (unit)
            {
                case EffectUnit.Percent:
                case EffectUnit.PercentOfWeaponDamage:
                    return number + "%";
                case EffectUnit.PercentOfDurabilityPerMinute:
                    return number + "%/min";
                default:
                    return number;
            }
        }

        private static string Number(double value)
        {
            // Shows at most one decimal and drops a trailing zero, so 5.0 gives "5" and 12.34
            // gives "12.3".
            return value.ToString("0.#");
        }

        public static string ListLabel(TrophySocket socket)
        {
            string value = EffectText(socket);
            // Falls back to the trophy's name when there is no effect text, such as an empty
            // non-pending socket.
            return value.Length > 0 ? value : TextStyle.L(ItemPrefabs.SharedName(socket.TrophyPrefab));
        }

        public static string Scars(int scars)
        {
            // Only exactly one scar uses the singular key; zero uses the plural.
            return scars == 1
                ? TextStyle.L("$foe_ui_scar_one")
                : TextStyle.L("$foe_ui_scars", scars.ToString());
        }

        public static string InsertPreview(string trophyPrefab, int rarity)
        {
            SynergyDefinition synergy = ForgeCatalog.Current.FindSynergyByBoss(trophyPrefab);
            // A boss synergy takes priority; otherwise boss trophies say they have no effect and
            // other trophies say an effect comes on insert.
            string status = synergy != null
                ? TextStyle.L("$foe_ui_boss_synergy", SynergyText.Name(synergy))
                : TextStyle.L(SocketRules.IsBossTrophy(trophyPrefab) ? "$foe_ui_boss_no_effect" : "$foe_ui_effect_on_insert");
            return ColoredName(trophyPrefab) + "  " + TextStyle.L(RarityStyle.ColoredName(rarity)) + "\n" + status;
        }

        public static string Preview(TrophySocket socket)
        {
            string effect = EffectText(socket);
            string header = ColoredName(socket.TrophyPrefab) + "  " + TextStyle.L(RarityStyle.ColoredName(socket.Rarity));
            // The effect line is added only when there is effect text.
            return effect.Length > 0 ? header + "\n" + effect : header;
        }
    }
}
