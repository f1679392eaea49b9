/*
 * Predicts how worn trophies split into hunt groups, and what hunt-group standing would follow
 * from changing one item's sockets or from merging one item's trophies into another. Trophies and
 * Merge each build a before and an after gear set through HuntGroupPreview. Each set is reduced to
 * the trophies the catalog assigns a group, and both sets go to Plan. Plan hands the current worn
 * set and both sets to HuntGroupPreview.Shift, counts the kept trophies per group, and lets
 * EffectEvaluator fill the resulting standing. Every method reads SocketEffectService.Current.Gear
 * at call time, so results follow whatever is worn at that moment.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Effects;
using ItemData = ItemDrop.ItemData;

namespace ForgeOfEnchantment.UI
{
    internal static class HuntGroupForecast
    {
        /// <summary>
        /// Worn trophies come back keyed by hunt group as SynergyRules.DistinctByGroup arranges
        /// them, with GroupOf supplying each trophy's group.
        /// </summary>
        public static Dictionary<HuntGroup, List<string>> Worn()
        {
            return SynergyRules.DistinctByGroup(SynergyRules.CountedTrophies(SocketEffectService.Current.Gear), GroupOf);
        }

        /// <summary>
        /// Both previews place the item at the same spot with the same openSockets, so only the
        /// trophy lists differ between the before and after sets. Null entries in chosen are
        /// dropped by Plan.
        /// </summary>
        public static HuntGroupPlan Trophies(ItemData item, IEnumerable<string> before, IEnumerable<string> after, int openSockets, params string[] chosen)
        {
            HuntGroupGear gear = SocketEffectService.Current.Gear;
            GearPiece found = gear.Find(item);
            // An item already worn keeps its current place; otherwise the place it would take when
            // put on is used.
            GearPlace? place = found != null ? found.Place : GearPlaces.WhenPutOn(item, gear);
            // With no place from either lookup the item cannot affect worn groups, and the caller
            // receives null.
            if (place == null) return null;
            HuntGroupGear shifted = HuntGroupPreview.With(gear, Piece(item, place.Value, before, openSockets));
            HuntGroupGear grown = HuntGroupPreview.With(gear, Piece(item, place.Value, after, openSockets));
            return Plan(Counted(shifted), Counted(grown), chosen);
        }

        public static HuntGroupPlan Merge(ItemData source, ItemData target)
        {
            HuntGroupGear gear = SocketEffectService.Current.Gear;
            // The source leaves the after set entirely, because its filled trophies are moved onto
            // the target.
            HuntGroupGear shifted = HuntGroupPreview.Without(gear, source);
            List<string> moved = new List<string>();
            foreach (TrophySocket filled in ItemSockets.Read(source).Filled) moved.Add(filled.TrophyPrefab);
            GearPiece holder = gear.Find(target);
            // If the target is not worn, the after set is just the gear without the source, and
            // the moved trophies add nothing.
            if (holder != null)
            {
                List<string> trophies = new List<string>(holder.Trophies);
                trophies.AddRange(moved);
                shifted = HuntGroupPreview.With(shifted, Piece(target, holder.Place, trophies, holder.OpenSockets));
            }
            // The before set is the unchanged current gear. The moved trophies become the plan's
            // chosen entries.
            return Plan(Counted(gear), Counted(shifted), moved.ToArray());
        }

        private static HuntGroupPlan Plan(HashSet<string> before, HashSet<string> after, string[] chosen)
        {
            HuntGroupGear worn = SocketEffectService.Current.Gear;
            HashSet<string> countable = Counted(worn);
            // Shift returns the kept set and reports through its out parameters which trophies
            // were added and which were removed.
            HashSet<string> kept = HuntGroupPreview.Shift(countable, before, after, out HashSet<string> added, out HashSet<string> removed);
            Dictionary<HuntGroup, int> counts = new Dictionary<HuntGroup, int>();
            foreach (string trophy in kept)
            {
                HuntGroup? group = GroupOf(trophy);
                // Trophies without a group are skipped and do not count toward any group.
                if (group == null) continue;
                // TryGetValue leaves n at 0 for a group not seen yet. For example, kept trophies
                // in groups A, A and B give {A: 2, B: 1}.
                counts.TryGetValue(group.Value, out int n);
                counts[group.Value] = n + 1;
            }
            HuntGroupPlan plan = new HuntGroupPlan { After = new HuntGroupStanding(), Added = added, Removed = removed };
            foreach (string trophy in chosen) if (trophy != null) plan.Chosen.Add(trophy);
            EffectEvaluator.HuntGroupsFromCounts(ForgeCatalog.Current, counts, plan.After);
            return plan;
        }

        private static HashSet<string> Counted(HuntGroupGear gear)
        {
            HashSet<string> countable = new HashSet<string>();
            // The HashSet collapses repeated prefabs, so a trophy worn twice is counted once.
            foreach (string trophy in SynergyRules.CountedTrophies(gear)) if (GroupOf(trophy) != null) countable.Add(trophy);
            return countable;
        }

        /// <summary>
        /// Yields null when the catalog has no hunt group for the prefab.
        /// </summary>
        public static HuntGroup? GroupOf(string prefab) { return ForgeCatalog.Current.TryGetHuntGroup(prefab, out HuntGroup group) ? group : (HuntGroup?)null; }

        private static GearPiece Piece(ItemData item, GearPlace place, IEnumerable<string> trophies, int openSockets)
        {
            // The trophies are copied into a new list, so the piece does not share the caller's
            // collection.
            return new GearPiece { Place = place, OpenSockets = openSockets, Source = item, Trophies = new List<string>(trophies) };
        }
    }
}
