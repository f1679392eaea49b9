using System.Collections.Generic;

namespace ForgeOfEnchantment.Core.Catalogs
{
    /// <summary>
    /// One effect of the forge catalog.
    /// </summary>
    public sealed class EffectDefinition
    {
        /// <summary>
        /// nameKey null falls back to id. Category defaults to Upkeep and lowers to false.
        /// </summary>
        public EffectDefinition(string id, int index, string name, EffectUnit unit,
            IReadOnlyList<ItemSlot> slots, IReadOnlyDictionary<ItemSlot, IReadOnlyList<string>> restrictions,
            float? max, int minRarity, HuntGroup? home, string exclusiveGroup, bool enabled,
            EffectCategory category = EffectCategory.Upkeep, string nameKey = null, bool lowers = false)
        {
            Id = id;
            Index = index;
            Name = name;
            Unit = unit;
            Slots = slots;
            Restrictions = restrictions;
            Max = max;
            MinRarity = minRarity;
            Home = home;
            ExclusiveGroup = exclusiveGroup;
            Enabled = enabled;
            Category = category;
            NameKey = nameKey ?? id;
            Lowers = lowers;
        }

        public string Id { get; }
        public int Index { get; }
        public string Name { get; }
        public EffectUnit Unit { get; }
        public IReadOnlyList<ItemSlot> Slots { get; }
        /// <summary>Per slot, a list of prefab names.</summary>
        public IReadOnlyDictionary<ItemSlot, IReadOnlyList<string>> Restrictions { get; }
        /// <summary>Limit; null = none.</summary>
        public float? Max { get; }
        /// <summary>Lowest rarity the effect rolls from.</summary>
        public int MinRarity { get; }
        /// <summary>The hunt group of this effect.</summary>
        public HuntGroup? Home { get; }
        /// <summary>Null reads as the effect's own id.</summary>
        public string ExclusiveGroup { get; }
        public bool Enabled { get; }
        public EffectCategory Category { get; }
        /// <summary>Falls back to the id.</summary>
        public string NameKey { get; }
        public bool Lowers { get; }

        /// <summary>
        /// Effects that share an ExclusiveGroup get the same key. Without a group, the key is the
        /// effect's own Id, so two effects in group "x" both yield "x".
        /// </summary>
        public string UniquenessKey => ExclusiveGroup ?? Id;
    }
}
