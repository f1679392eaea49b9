/*
 * Immutable catalog record for one creature: the constructor copies every argument straight into a
 * get-only property, with no checks or defaults.
 */
namespace ForgeOfEnchantment.Core.Catalogs
{
    public sealed class CreatureDefinition
    {
        public string Prefab { get; }
        public string Name { get; }
        public string Trophy { get; }
        public int Biome { get; }
        public LootClass LootClass { get; }
        /// <summary>
        /// Nullable, so a creature may have no hunt group at all.
        /// </summary>
        public HuntGroup? HuntGroup { get; }
        /// <summary>The prefab this creature is a variant of.</summary>
        public string VariantOf { get; }

        public CreatureDefinition(string prefab, string name, string trophy, int biome,
            LootClass lootClass, HuntGroup? huntGroup, string variantOf)
        {
            Prefab = prefab;
            Name = name;
            Trophy = trophy;
            Biome = biome;
            LootClass = lootClass;
            HuntGroup = huntGroup;
            VariantOf = variantOf;
        }
    }
}
