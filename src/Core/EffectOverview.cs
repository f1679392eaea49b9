/*
 * Folds the effects socketed into a set of items into display rows. Resolved sockets whose effects
 * share a name key and skill form one entry, with values summed per effect definition and per
 * item. Each entry is flagged when it holds a per-item effect or has no active effect. Effect
 * lookup, socket values and activity come in as delegates, so Build reads no catalog itself.
 * Entries return ordered by category, then lowest effect index, then first appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    public static class EffectOverview
    {
        public sealed class Item
        {
            public string Name { get; }
            public IReadOnlyList<TrophySocket> Sockets { get; }

            public Item(string name, IReadOnlyList<TrophySocket> sockets)
            {
                Name = name;
                Sockets = sockets;
            }
        }

        /// <summary>
        /// One effect definition's summed value within an entry; Total stays null until some socket
        /// under that definition yields a value.
        /// </summary>
        public sealed class Part
        {
            public EffectDefinition Effect;
            public double? Total;
        }

        /// <summary>
        /// One item's summed value for one effect definition; items with equal names share a row.
        /// </summary>
        public sealed class Contribution
        {
            public string ItemName;
            public EffectDefinition Effect;
            public double? Value;
        }

        public sealed class Entry
        {
            public EffectPick Pick;
            public readonly List<Part> Parts = new List<Part>();
            public readonly List<Contribution> Contributions = new List<Contribution>();

            public bool PerItem;
            public bool Resting;

            /// <summary>
            /// Category and FirstIndex only drive the final ordering; FirstIndex ends as the lowest
            /// Index among the entry's effects.
            /// </summary>
            internal EffectCategory Category;
            internal int FirstIndex;
        }

        public static List<Entry> Build(
            IEnumerable<Item> items,
            Func<string, EffectDefinition> findEffect,
            Func<TrophySocket, double?> valueOf,
            Func<EffectDefinition, bool> isActive,
            ICollection<string> perItemEffects)
        {
            var groups = new Dictionary<string, Entry>();
            var order = new List<Entry>();

            foreach (var item in items)
                foreach (var socket in item.Sockets)
                {
                    // Pending and empty sockets have nothing to show, and sockets whose id
                    // findEffect cannot resolve are dropped.
                    if (socket.IsPending || !socket.Effect.HasValue)
                        continue;

                    var pick = socket.Effect.Value;
                    var effect = findEffect(pick.EffectId);
                    if (effect == null)
                        continue;

                    // Different effect ids join one entry when they share a name key and skill;
                    // e.g. two items holding one effect for the same skill with values 3 and 2
                    // give one part totalling 5 and two contributions of 3 and 2.
                    var key = effect.NameKey + "@" + pick.Skill;
                    if (!groups.TryGetValue(key, out var entry))
                    {
                        entry = new Entry { Pick = pick, Category = effect.Category, FirstIndex = effect.Index };
                        groups[key] = entry;
                        order.Add(entry);
                    }

                    entry.FirstIndex = Math.Min(entry.FirstIndex, effect.Index);
                    if (perItemEffects.Contains(effect.Id))
                        entry.PerItem = true;

                    var value = valueOf(socket);
                    var part = entry.Parts.FirstOrDefault(p => p.Effect == effect);
                    if (part == null)
                        entry.Parts.Add(new Part { Effect = effect, Total = value });
                    else if (value.HasValue)
                        part.Total = (part.Total ?? 0) + value.Value;

                    var contribution = entry.Contributions.FirstOrDefault(
                        c => c.ItemName == item.Name && c.Effect == effect);
                    if (contribution == null)
                        entry.Contributions.Add(new Contribution { ItemName = item.Name, Effect = effect, Value = value });
                    else if (value.HasValue)
                        contribution.Value = (contribution.Value ?? 0) + value.Value;
                }

            foreach (var entry in order)
            {
                entry.Parts.Sort((a, b) => a.Effect.Index.CompareTo(b.Effect.Index));
                // Every entry has at least one part here, so Resting is true only when isActive
                // rejects each part's effect.
                entry.Resting = entry.Parts.All(part => !isActive(part.Effect));
            }

            // The captured position breaks ties, so entries with equal category and lowest index
            // keep first-seen order.
            return order
                .Select((entry, index) => new { entry, index })
                .OrderBy(x => x.entry.Category)
                .ThenBy(x => x.entry.FirstIndex)
                .ThenBy(x => x.index)
                .Select(x => x.entry)
                .ToList();
        }
    }
}
