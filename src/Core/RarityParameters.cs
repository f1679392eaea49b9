using System;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    /// The tuning of the rarity roll: the base tier in the deepest biome, one tier-up chance per loot class,
    /// the promotions a one- or two-step star level pays, and the tier-up bonus stars add.
    public sealed class RarityParameters
    {
        private readonly double[] _tierUpChance;

        public double BaseTierDeepNorth { get; }
        public int StarShiftOne { get; }
        public int StarShiftTwo { get; }
        public double StarTierUpBonus { get; }

        public RarityParameters(
            double baseTierDeepNorth,
            double[] tierUpChanceByLootClass,
            int starShiftOne,
            int starShiftTwo,
            double starTierUpBonus)
        {
            // The array must hold exactly one chance per loot class. A null array throws here on
            // Length.
            if (tierUpChanceByLootClass.Length != Enum.GetValues(typeof(LootClass)).Length)
                throw new ArgumentException("one tier-up chance per loot class expected", nameof(tierUpChanceByLootClass));

            BaseTierDeepNorth = baseTierDeepNorth;
            // The array is kept, not copied, so later writes to the caller's array change the
            // chances.
            _tierUpChance = tierUpChanceByLootClass;
            StarShiftOne = starShiftOne;
            StarShiftTwo = starShiftTwo;
            StarTierUpBonus = starTierUpBonus;
        }

        /// <summary>
        /// Indexing by the enum's integer value assumes the loot classes run 0 to n-1.
        /// </summary>
        public double TierUpChance(LootClass lootClass) => _tierUpChance[(int)lootClass];
    }
}
