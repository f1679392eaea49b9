/*
 * Draws the random effects a trophy can roll onto an item. Eligible effects are grouped by
 * uniqueness key, so each key is one pool entry. Each round of Draw picks an entry, leaning toward
 * the trophy's home hunt group by homeShare, and removes it. It then picks one member and, for
 * per-skill effects, one skill not yet taken. The taken collection holds the item's existing
 * uniqueness keys, with '@skill' appended for per-skill picks, and EffectPick and EffectCandidate
 * carry a pick and its roll to the caller.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    /// <summary>
    /// Identifies a rolled effect, optionally bound to one skill; Token renders it as id or
    /// id@skill, and TryParse reads that form back.
    /// </summary>
    public readonly struct EffectPick : IEquatable<EffectPick>
    {
        const char SkillSeparator = '@';

        public readonly string EffectId;
        public readonly string Skill;

        public EffectPick(string effectId, string skill = null)
        {
            EffectId = effectId;
            Skill = skill;
        }

        public static string UniquenessKey(string effectKey, string skill) =>
            skill == null ? effectKey : effectKey + SkillSeparator + skill;

        public string Token => UniquenessKey(EffectId, Skill);

        public static bool TryParse(string token, out EffectPick pick)
        {
            pick = default;
            if (string.IsNullOrEmpty(token))
                return false;

            var at = token.IndexOf(SkillSeparator);
            if (at < 0)
            {
                pick = new EffectPick(token);
                return true;
            }

            // Rejects '@' as first or last character or a second '@': 'a@b' parses to id a with
            // skill b, while '@b', 'a@' and 'a@b@c' fail.
            if (at == 0 || at == token.Length - 1 || token.IndexOf(SkillSeparator, at + 1) >= 0)
                return false;

            pick = new EffectPick(token.Substring(0, at), token.Substring(at + 1));
            return true;
        }

        public bool Equals(EffectPick other) => EffectId == other.EffectId && Skill == other.Skill;

        public override bool Equals(object obj) => obj is EffectPick other && Equals(other);

        public override int GetHashCode() => ((EffectId?.GetHashCode() ?? 0) * 397) ^ (Skill?.GetHashCode() ?? 0);

        public override string ToString() => Token;
    }

    /// <summary>
    /// A drawn pick plus its own roll; equality and hashing cover both, so one pick with two rolls
    /// gives two distinct candidates.
    /// </summary>
    public readonly struct EffectCandidate : IEquatable<EffectCandidate>
    {
        public readonly EffectPick Pick;
        public readonly float Roll;

        public EffectCandidate(EffectPick pick, float roll)
        {
            Pick = pick;
            Roll = roll;
        }

        public bool Equals(EffectCandidate other) => Pick.Equals(other.Pick) && Roll.Equals(other.Roll);

        public override bool Equals(object obj) => obj is EffectCandidate other && Equals(other);

        public override int GetHashCode() => (Pick.GetHashCode() * 397) ^ Roll.GetHashCode();

        public override string ToString() => Pick.Token + "=" + Roll;
    }

    /// <summary>
    /// The item facts the pool filters on: its slot, its traits for slot restrictions, and its own
    /// skill, which is passed to SkillChoice.Options.
    /// </summary>
    public sealed class PoolItem
    {
        public ItemSlot Slot { get; }
        public IReadOnlyCollection<string> Traits { get; }
        public string OwnSkill { get; }

        public PoolItem(ItemSlot slot, IReadOnlyCollection<string> traits, string ownSkill)
        {
            Slot = slot;
            Traits = traits;
            OwnSkill = ownSkill;
        }
    }

    public static class EffectPool
    {
        sealed class Entry
        {
            public HuntGroup? Home;
            public readonly List<EffectDefinition> Members = new List<EffectDefinition>();
        }

        public static List<EffectPick> Draw(
            IEnumerable<EffectDefinition> effects,
            PoolItem item,
            int rarity,
            HuntGroup? home,
            ICollection<string> taken,
            int count,
            double homeShare,
            Func<double> random)
        {
            var pool = Build(effects, item, rarity, taken);
            var picks = new List<EffectPick>();

            // Stops at count or when the pool runs dry, so fewer than count picks can come back.
            while (picks.Count < count && pool.Count > 0)
            {
                var entry = pool[Pick(pool, home, homeShare, random)];
                // Removing the chosen entry means no two picks in one draw share a uniqueness key.
                pool.Remove(entry);

                var effect = entry.Members[Index(entry.Members.Count, random)];
                var free = FreeSkills(effect, item, taken);
                // Non-per-skill effects have no free skills and get a null skill.
                picks.Add(new EffectPick(effect.Id, free.Count > 0 ? free[Index(free.Count, random)] : null));
            }

            return picks;
        }

        /// <summary>
        /// Counts distinct uniqueness keys still open to the item at this rarity.
        /// </summary>
        public static int Size(
            IEnumerable<EffectDefinition> effects,
            PoolItem item,
            int rarity,
            ICollection<string> taken) => Build(effects, item, rarity, taken).Count;

        public static bool Fits(EffectDefinition effect, PoolItem item, int rarity)
        {
            if (!effect.Enabled || rarity < effect.MinRarity || !Contains(effect.Slots, item.Slot))
                return false;

            // A slot restriction passes only if the item has at least one listed trait; an empty
            // list of needs never passes.
            if (effect.Restrictions.TryGetValue(item.Slot, out var needs) && !HasAny(item.Traits, needs))
                return false;

            return !SkillChoice.IsPerSkill(effect.Id) ||
                SkillChoice.Options(effect.Id, item.Slot, item.OwnSkill).Count > 0;
        }

        static List<Entry> Build(
            IEnumerable<EffectDefinition> effects,
            PoolItem item,
            int rarity,
            ICollection<string> taken)
        {
            var byKey = new Dictionary<string, Entry>();
            var order = new List<Entry>();

            foreach (var effect in effects)
            {
                if (!Fits(effect, item, rarity) || IsTaken(effect, item, taken))
                    continue;

                // Effects sharing a uniqueness key become one entry in first-seen order; the
                // entry's Home comes from its first member.
                if (!byKey.TryGetValue(effect.UniquenessKey, out var entry))
                {
                    entry = new Entry { Home = effect.Home };
                    byKey[effect.UniquenessKey] = entry;
                    order.Add(entry);
                }

                entry.Members.Add(effect);
            }

            return order;
        }

        public static bool IsTaken(EffectDefinition effect, PoolItem item, ICollection<string> taken)
        {
            if (!SkillChoice.IsPerSkill(effect.Id))
                return taken.Contains(effect.UniquenessKey);

            // A per-skill effect counts as taken only once every skill option is taken, which
            // includes having no options at all.
            return FreeSkills(effect, item, taken).Count == 0;
        }

        static IReadOnlyList<string> FreeSkills(EffectDefinition effect, PoolItem item, ICollection<string> taken)
        {
            if (!SkillChoice.IsPerSkill(effect.Id))
                return new string[0];

            var free = new List<string>();
            foreach (var skill in SkillChoice.Options(effect.Id, item.Slot, item.OwnSkill))
                if (!taken.Contains(EffectPick.UniquenessKey(effect.UniquenessKey, skill)))
                    free.Add(skill);

            return free;
        }

        static int Pick(List<Entry> pool, HuntGroup? home, double homeShare, Func<double> random)
        {
            var yours = new List<int>();
            var others = new List<int>();

            // An entry lands in the home band only when home is given and equals the entry's Home.
            for (var i = 0; i < pool.Count; i++)
                (home.HasValue && pool[i].Home == home ? yours : others).Add(i);

            // The home band wins when it is the only non-empty band or when random() falls below
            // homeShare; e.g. with both bands filled and homeShare 0.7, about 70% of picks come
            // from home. This random() is consumed only when both bands hold entries.
            var band = yours.Count > 0 && (others.Count == 0 || random() < homeShare) ? yours : others;
            return band[Index(band.Count, random)];
        }

        /// <summary>
        /// Scales random() to an index and clamps the top: with count 3, 0.999 gives 2, and 1 also
        /// gives 2 instead of 3.
        /// </summary>
        static int Index(int count, Func<double> random) => Math.Min(count - 1, (int)(random() * count));

        static bool Contains(IReadOnlyList<ItemSlot> slots, ItemSlot slot)
        {
            foreach (var candidate in slots)
                if (candidate == slot)
                    return true;
            return false;
        }

        static bool HasAny(IReadOnlyCollection<string> traits, IReadOnlyList<string> needs)
        {
            foreach (var need in needs)
                foreach (var trait in traits)
                    if (trait == need)
                        return true;
            return false;
        }
    }
}
