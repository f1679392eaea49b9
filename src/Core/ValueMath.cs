/*
 * Effect value scale: with rarity r clamped to the rarity range, the floor is max / 2 x r /
 * Highest and the top is twice that. A roll moves the value linearly between the two before
 * strength scales it.
 */
using System;

namespace ForgeOfEnchantment.Core
{
    public static class ValueMath
    {
        /// <summary>The roll is used as-is; <see cref="Curve"/> does not square it.</summary>
        public const bool SquaredRollCurve = false;

        public static double Min(double max, int rarity) =>
            max / 2.0 * Clamp(rarity) / RarityRoll.Highest;

        public static double Top(double max, int rarity) => 2.0 * Min(max, rarity);

        public static double Curve(double roll)
        {
            // Linear; rolls outside 0..1 are clamped to the nearest end.
            return Math.Max(0.0, Math.Min(1.0, roll));
        }

        public static double Value(double max, int rarity, double roll, double strength)
        {
            double min = Min(max, rarity);
            return (min + min * Curve(roll)) * strength;
        }

        private static int Clamp(int rarity) => Math.Max(RarityRoll.Lowest, Math.Min(RarityRoll.Highest, rarity));
    }
}
