namespace ForgeOfEnchantment.Core
{
    /// Pure decisions under the boundary between the catalog and the game: how many reels a stand yields,
    /// and whether an id is safe to be a token and a file name at once.
    public static class ForgeStandMath
    {
        public const int MaxReels = 3;

        /// Reel count: the base, the per-stand authoring gain over the Forge Stands in play, clamped to the
        /// implemented range - fewer reels float up to one, a surplus caps at three.
        public static int Reels(int baseReels, int perStand, int mountedReelStands)
        {
            int reels = baseReels + perStand * mountedReelStands;
            // Example: base 1, gain 1, three stands gives 4, which caps at 3. A negative total
            // floats up to 1.
            return reels < 1 ? 1 : reels > MaxReels ? MaxReels : reels;
        }

        public static bool IsValidId(string id)
        {
            // Null and empty are both rejected.
            if (string.IsNullOrEmpty(id)) return false;
            foreach (char c in id)
            {
                bool lower = c >= 'a' && c <= 'z';
                bool digit = c >= '0' && c <= '9';
                // Only lowercase ASCII letters, digits and underscore pass, so an uppercase
                // letter, a dash or a space fails the whole id.
                if (!lower && !digit && c != '_') return false;
            }

            return true;
        }
    }
}
