/*
 * A registry of effects, creatures, slots, stands, synergies and hunt-group data, filled through
 * the Add methods and the public lists, and read through Find and Try lookups. AddCreature also
 * derives the boss-trophy set and the trophy-to-hunt-group map, so those are only as complete as
 * the creatures added. The static Current instance is the one the rules consult. Replacing it
 * swaps the catalog for every later reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ForgeOfEnchantment.Core.Catalogs
{
    /// <summary>Everything the rules need to know about the effects,
    /// the creatures behind the trophies and the socket rules.</summary>
    public sealed class ForgeCatalog
    {
        /// <summary>
        /// This list is kept in Index order, which AddEffect enforces.
        /// </summary>
        private readonly List<EffectDefinition> _effects = new List<EffectDefinition>();
        private readonly Dictionary<string, EffectDefinition> _effectsById = new Dictionary<string, EffectDefinition>();
        private readonly Dictionary<string, CreatureDefinition> _creatures = new Dictionary<string, CreatureDefinition>();
        /// <summary>
        /// This map holds only base creatures that have a hunt group. Variants add nothing here.
        /// </summary>
        private readonly Dictionary<string, HuntGroup> _huntGroupByTrophy = new Dictionary<string, HuntGroup>();
        private readonly HashSet<string> _bossTrophies = new HashSet<string>();
        private readonly HashSet<string> _unusedTrophies = new HashSet<string>();
        private readonly Dictionary<ItemSlot, SlotDefinition> _slots = new Dictionary<ItemSlot, SlotDefinition>();
        public readonly List<SynergyDefinition> Synergies = new List<SynergyDefinition>();
        public readonly List<ForgeStandDefinition> Stands = new List<ForgeStandDefinition>();
        public readonly Dictionary<HuntGroup, int[]> HuntGroupThresholds =
            new Dictionary<HuntGroup, int[]>();

        /// <summary>Icon prefab of each group.</summary>
        public readonly Dictionary<HuntGroup, string> HuntGroupIcons =
            new Dictionary<HuntGroup, string>();

        /// <summary>The catalog in use. Every rule that needs one reads this
        /// instead of a parameter.</summary>
        public static ForgeCatalog Current { get; set; } = new ForgeCatalog();

        public IReadOnlyList<EffectDefinition> Effects => _effects;
        public IReadOnlyDictionary<string, CreatureDefinition> Creatures => _creatures;
        public IReadOnlyDictionary<ItemSlot, SlotDefinition> Slots => _slots;

        /// <summary>
        /// A null id returns null instead of reaching Dictionary, which throws on a null key.
        /// </summary>
        public EffectDefinition FindEffect(string id) =>
            id != null && _effectsById.TryGetValue(id, out EffectDefinition e) ? e : null;

        public CreatureDefinition FindCreature(string prefab) =>
            prefab != null && _creatures.TryGetValue(prefab, out CreatureDefinition c) ? c : null;

        /// <summary>
        /// The first stand with an equal id wins. The search is a linear scan.
        /// </summary>
        public ForgeStandDefinition FindStand(string id)
        {
            foreach (ForgeStandDefinition stand in Stands)
                if (stand.Id == id) return stand;
            return null;
        }

        public ForgeStandDefinition FindStandByTrophy(string trophyPrefab)
        {
            foreach (ForgeStandDefinition stand in Stands)
                if (stand.Trophy == trophyPrefab) return stand;
            return null;
        }

        /// <summary>The synergy a boss gives.</summary>
        public SynergyDefinition FindSynergyByBoss(string bossTrophyPrefab)
        {
            if (bossTrophyPrefab == null) return null;
            foreach (SynergyDefinition synergy in Synergies)
                if (synergy.BossTrophy == bossTrophyPrefab) return synergy;
            return null;
        }

        /// <summary>
        /// Wildlife is what callers receive for a null prefab. On a map miss, TryGetValue sets
        /// group to the enum's default value.
        /// </summary>
        public bool TryGetHuntGroup(string trophyPrefab, out HuntGroup group)
        {
            group = HuntGroup.Wildlife;
            return trophyPrefab != null && _huntGroupByTrophy.TryGetValue(trophyPrefab, out group);
        }

        public bool IsBossTrophy(string trophyPrefab) =>
            trophyPrefab != null && _bossTrophies.Contains(trophyPrefab);

        public bool IsUnusedTrophy(string trophyPrefab) =>
            trophyPrefab != null && _unusedTrophies.Contains(trophyPrefab);

        public void AddUnusedTrophy(string trophyPrefab) => _unusedTrophies.Add(trophyPrefab);

        /// <summary>
        /// A slot with no definition gets 0 sockets.
        /// </summary>
        public int SocketsFor(ItemSlot slot) => _slots.TryGetValue(slot, out SlotDefinition s) ? s.Sockets : 0;

        public void AddEffect(EffectDefinition effect)
        {
            // Effects must arrive in index order. For example, with 2 effects stored, the next
            // must have Index 2. A mismatch throws before anything is stored.
            if (effect.Index != _effects.Count)
                throw new ArgumentException(
                    $"effect {effect.Id} has index {effect.Index}, expected {_effects.Count}");
            _effects.Add(effect);
            // A repeated id replaces the lookup entry, while the list keeps both effects.
            _effectsById[effect.Id] = effect;
        }

        public void AddCreature(CreatureDefinition creature)
        {
            // Re-adding a prefab replaces the creature entry. Trophies already placed in the boss
            // set or the hunt-group map stay there.
            _creatures[creature.Prefab] = creature;
            if (creature.LootClass == LootClass.Boss) _bossTrophies.Add(creature.Trophy);
            if (creature.VariantOf == null && creature.HuntGroup.HasValue)
                _huntGroupByTrophy[creature.Trophy] = creature.HuntGroup.Value;
        }

        public void AddSlot(SlotDefinition slot) => _slots[slot.Slot] = slot;
    }
}
