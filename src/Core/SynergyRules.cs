using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    public static class SynergyRules
    {
        /// <summary>The highest stage a hunt group can reach.</summary>
        public const int MaxStage = 3;

        /// <summary>Distinct trophies of each hunt group among the given sources. Duplicates of the
        /// same trophy count once.</summary>
        public static void CountDistinct(
            IEnumerable<string> trophies, Func<string, HuntGroup?> groupOf, Dictionary<HuntGroup, int> counts)
        {
            counts.Clear();
            HashSet<string> seen = new HashSet<string>();
            foreach (string trophy in trophies)
            {
                // Nulls are skipped. The seen set spans all groups, so each prefab counts once
                // overall.
                if (trophy == null || !seen.Add(trophy)) continue;
                HuntGroup? group = groupOf(trophy);
                if (group == null) continue;
                counts.TryGetValue(group.Value, out int current);
                counts[group.Value] = current + 1;
            }
        }

        /// <summary>Distinct trophies per hunt group, each keeping its first-seen order.</summary>
        public static Dictionary<HuntGroup, List<string>> DistinctByGroup(
            IEnumerable<string> trophies, Func<string, HuntGroup?> groupOf)
        {
            Dictionary<HuntGroup, List<string>> byGroup = new Dictionary<HuntGroup, List<string>>();
            HashSet<string> seen = new HashSet<string>();
            foreach (string trophy in trophies)
            {
                if (trophy == null || !seen.Add(trophy)) continue;
                HuntGroup? group = groupOf(trophy);
                if (group == null) continue;
                // The list is created on a group's first trophy.
                if (!byGroup.TryGetValue(group.Value, out List<string> list)) byGroup[group.Value] = list = new List<string>();
                list.Add(trophy);
            }
            return byGroup;
        }

        /// <summary>
        /// Whether the main hand, rather than the off hand, counts toward synergies: the hand with the
        /// more sockets counts, and ties go to the main hand.
        /// </summary>
        public static bool CountsMainHand(int mainHandSockets, int offHandSockets) =>
            mainHandSockets >= offHandSockets;

        /// <summary>Which trophies count toward synergies: every piece outside the hands, plus the one
        /// hand that holds the more sockets.</summary>
        public static List<string> CountedTrophies(HuntGroupGear gear)
        {
            GearPiece mainHand = null, offHand = null;
            List<string> counted = new List<string>();
            foreach (GearPiece piece in gear.Pieces)
            {
                // If several pieces share a hand place, the last one wins.
                if (piece.Place == GearPlace.MainHand) mainHand = piece;
                else if (piece.Place == GearPlace.OffHand) offHand = piece;
                else counted.AddRange(piece.Trophies);
            }
            // With only one hand present, that hand counts. Example: main 2 sockets and off 3
            // means the off hand counts; 3 and 3 means the main hand counts.
            GearPiece hand = mainHand == null ? offHand : offHand == null ? mainHand :
                CountsMainHand(mainHand.OpenSockets, offHand.OpenSockets) ? mainHand : offHand;
            if (hand != null) counted.AddRange(hand.Trophies);
            return counted;
        }

        /// <summary>Evaluate the whole gear at once: counts, stages and bonuses.</summary>
        public static void Evaluate(HuntGroupGear gear, Func<string, HuntGroup?> groupOf,
            IReadOnlyDictionary<HuntGroup, int[]> thresholds, IReadOnlyList<float> stageValues,
            float breadth, HuntGroupStanding into)
        {
            // This path allocates a dictionary and a list on each call. FromCounts alone reuses
            // storage.
            Dictionary<HuntGroup, int> counts = new Dictionary<HuntGroup, int>();
            CountDistinct(CountedTrophies(gear), groupOf, counts);
            FromCounts(counts, thresholds, stageValues, breadth, into);
        }

        /// <summary>Turn per-group distinct counts into stages and bonuses, in place - no per-tick
        /// allocation: the standing's own dictionaries are reused.</summary>
        public static void FromCounts(
            IReadOnlyDictionary<HuntGroup, int> counts, IReadOnlyDictionary<HuntGroup, int[]> thresholds,
            IReadOnlyList<float> stageValues, float breadth, HuntGroupStanding into)
        {
            into.Clear();
            foreach (KeyValuePair<HuntGroup, int> pair in counts)
                if (pair.Value > 0) into.Counts[pair.Key] = pair.Value;
            // Every enum value gets a stage entry, 0 without thresholds, so Stages covers all
            // groups.
            foreach (HuntGroup group in (HuntGroup[])Enum.GetValues(typeof(HuntGroup)))
                into.Stages[group] = thresholds.TryGetValue(group, out int[] levels) ? Stage(into.Count(group), levels) : 0;
            Bonuses(into.Stages, stageValues, breadth, into.Bonuses);
        }

        /// <summary>Which stage a count of distinct trophies reaches against the given thresholds (0-3).</summary>
        public static int Stage(int count, IReadOnlyList<int> thresholds)
        {
            int stage = 0;
            // A null threshold list gives stage 0 for any count.
            if (thresholds == null) return 0;
            foreach (int level in thresholds)
            {
                // Stops at the first unmet level, so thresholds must ascend, and levels past
                // MaxStage are ignored. Example: [2,4,6] with a count of 5 gives stage 2.
                if (count < level || stage == MaxStage) break;
                stage++;
            }
            return stage;
        }

        /// <summary>
        /// Per-group flat bonus = stage value + breadth x (other active groups). Keys exist only for
        /// staged groups, so a group absent from <paramref name="bonuses"/> has none.
        /// </summary>
        public static void Bonuses(
            IReadOnlyDictionary<HuntGroup, int> stages, IReadOnlyList<float> stageValues, float breadth,
            Dictionary<HuntGroup, float> bonuses)
        {
            bonuses.Clear();
            int active = 0;
            // Only staged groups count as active.
            foreach (int stage in stages.Values) if (stage > 0) active++;
            foreach (KeyValuePair<HuntGroup, int> pair in stages)
            {
                if (pair.Value <= 0) continue;
                // A stage beyond the configured values pays at the top configured value.
                int index = Math.Min(pair.Value, stageValues.Count) - 1;
                // The index is -1 only when stageValues is empty, which pays 0.
                float stageValue = index >= 0 ? stageValues[index] : 0f;
                // Example: stages A=2 and B=1, values [1,2,3], breadth 0.5. A gets 2.5 and B gets
                // 1.5. A lone active group gets no breadth.
                bonuses[pair.Key] = stageValue + breadth * (active - 1);
            }
        }

        /// <summary>Trophies of this recipe where the wearer has them: per group, the wearer's distinct
        /// count capped at the recipe.</summary>
        public static int Counted(IReadOnlyDictionary<HuntGroup, int> recipe,
            IReadOnlyDictionary<HuntGroup, int> counts, HuntGroup group)
        {
            // A group outside the recipe contributes 0.
            if (!recipe.TryGetValue(group, out int need)) return 0;
            counts.TryGetValue(group, out int have);
            return Math.Min(have, need);
        }

        public static bool IsMet(IReadOnlyDictionary<HuntGroup, int> recipe, IReadOnlyDictionary<HuntGroup, int> counts)
        {
            // An empty recipe is never met.
            if (recipe.Count == 0) return false;
            foreach (KeyValuePair<HuntGroup, int> need in recipe)
                if (!counts.TryGetValue(need.Key, out int have) || have < need.Value) return false;
            return true;
        }
    }
}
