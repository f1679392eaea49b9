using System;

namespace ForgeOfEnchantment.Core
{
    /// The roll an item is dealt.
    ///
    /// The biome sets a base tier, whose fraction is the chance of starting one tier higher; the star level
    /// promotes that start and raises the chance of climbing, and every rolled item then climbs the ladder
    /// one tier at a time while the climb chance holds, up to the highest tier.
    ///
    /// 'Distribution' is the same roll as weights: the base tier splits the mass between its two starting
    /// tiers, and every climb step passes a share of what is left up, the top swallowing the rest.
    public static class RarityRoll
    {
        public const int Lowest = 1;
        public const int Highest = 6;
        public const int BiomeCount = 8;
        public const double MaxTierUpChance = 0.9;

        /// The base tier of a biome: one rising from 1 in the first biome to the deep-north base tier in the
        /// last, in even steps.
        public static double BaseTier(int biome, double baseTierDeepNorth)
        {
            // Biome numbers outside 1..8 are read as the nearest end.
            int clamped = Math.Max(1, Math.Min(BiomeCount, biome));
            // Example: with a deep-north base of 4.5, biome 1 gives 1.0, biome 3 gives 2.0 and
            // biome 8 gives 4.5.
            return 1.0 + (clamped - 1) * (baseTierDeepNorth - 1.0) / (BiomeCount - 1);
        }

        /// The promotions a star level pays: none below level 2, the one-star shift at level 2 and the
        /// two-star shift from level 3 on.
        public static int StarShift(int level, RarityParameters parameters)
        {
            if (level >= 3) return parameters.StarShiftTwo;
            // Levels 0 and 1 pay no promotion.
            return level == 2 ? parameters.StarShiftOne : 0;
        }

        /// The one chance of climbing a step, from the item's loot class, plus the star bonus from level 2 on,
        /// clamped to never reach certainty.
        public static double TierUp(int level, LootClass lootClass, RarityParameters parameters)
        {
            double chance = parameters.TierUpChance(lootClass) + (level >= 2 ? parameters.StarTierUpBonus : 0.0);
            // The climb chance is clamped to 0..0.9, so no loot class climbs with certainty.
            return Math.Max(0.0, Math.Min(MaxTierUpChance, chance));
        }

        /// Rolls a final tier.
        public static int Roll(
            int biome,
            int level,
            LootClass lootClass,
            RarityParameters parameters,
            Func<double> random)
        {
            double baseTier = BaseTier(biome, parameters.BaseTierDeepNorth);
            int floor = (int)Math.Floor(baseTier);
            // The fraction is the chance of starting one tier higher. A base of 2.5 starts at tier
            // 3 half the time, otherwise at tier 2. This assumes random() answers in [0,1).
            if (random() < baseTier - floor) floor++;
            // The star promotion is applied after the fraction roll, and the start is capped at
            // the top tier.
            int tier = Math.Min(Highest, floor + StarShift(level, parameters));

            double tierUp = TierUp(level, lootClass, parameters);
            while (tier < Highest && random() < tierUp) tier++;
            return tier;
        }

        /// What 'Roll' answers with, as weights: each tier's share, summing to one.
        public static double[] Distribution(int biome, int level, LootClass lootClass, RarityParameters parameters)
        {
            double baseTier = BaseTier(biome, parameters.BaseTierDeepNorth);
            int floor = (int)Math.Floor(baseTier);
            double fraction = baseTier - floor;
            int shift = StarShift(level, parameters);
            double tierUp = TierUp(level, lootClass, parameters);

            // Each step hands a tier its share and passes the remainder up, so the weights total one.
            double[] result = new double[Highest];
            // The lower start carries 1 minus the fraction. The upper start exists only when the
            // fraction is above zero.
            AddLadder(result, floor + shift, tierUp, 1.0 - fraction);
            if (fraction > 0.0) AddLadder(result, floor + 1 + shift, tierUp, fraction);
            return result;
        }

        private static void AddLadder(double[] result, int start, double tierUp, double weight)
        {
            double remaining = weight;
            // A start above the top is capped, so all of its weight lands on the top tier.
            for (int tier = Math.Min(Highest, start); tier < Highest; tier++)
            {
                // Example: with a climb chance of 0.3 from tier 5 with weight 1, tier 5 gets 0.7
                // and tier 6 gets 0.3.
                result[tier - 1] += remaining * (1.0 - tierUp);
                remaining *= tierUp;
            }

            result[Highest - 1] += remaining;
        }
    }
}
