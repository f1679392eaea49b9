using System;

namespace ForgeOfEnchantment.Core
{
    /// <summary>
    /// The arithmetic behind raising a trophy's drop chance: the target it is pulled up to, and the
    /// chance of a second roll that makes up the difference.
    /// </summary>
    public static class TrophyDropMath
    {
        /// <summary>
        /// The chance a drop is pulled up to: the floor when the chance is below it, bent up by the
        /// bonus. Capped at 1; 0 whenever the table never drops the trophy - there is nothing
        /// to amplify.
        /// </summary>
        public static float Target(float chance, float floor, float bonus)
        {
            // A trophy the table never drops stays at 0 whatever the floor.
            if (chance <= 0f) return 0f;
            // A negative bonus counts as 0, so the target never falls below the chance. Example:
            // chance 0.02, floor 0.05, bonus 0.5 gives 0.075.
            return Math.Min(1f, Math.Max(chance, floor) * (1f + Math.Max(0f, bonus)));
        }

        /// <summary>
        /// The chance of a second roll, given the first roll fell short of the target:
        /// (target - chance) / (1 - chance). 0 when the table already meets or exceeds the target,
        /// or when the drop is certain.
        /// </summary>
        public static float ExtraChance(float chance, float target)
        {
            if (chance >= 1f || target <= chance) return 0f;
            // This solves chance + (1 - chance) * extra = target. Example: chance 0.02 and target
            // 0.075 give 0.055 / 0.98 ≈ 0.0561.
            return (target - chance) / (1f - chance);
        }
    }
}
