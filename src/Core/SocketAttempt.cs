namespace ForgeOfEnchantment.Core
{
    /// One attempt's odds, derived from its outcome table. A failure that falls in the break band names the
    /// item's end: the band is what the player risks, the rest of the failure chance is a plain failure.
    public readonly struct SocketOdds
    {
        public readonly float SuccessChance;
        public readonly float FailChance;
        public float BreakChance
        {
            get
            {
                float c = 1f - SuccessChance - FailChance;
                // A remainder under 1e-5 counts as zero, so float rounding never leaves a break
                // band.
                return c < 1e-5f ? 0f : c;
            }
        }

        public SocketOdds(float successChance, float failBand = 0f)
        {
            // The success chance is clamped to 0..1.
            SuccessChance = successChance < 0f ? 0f : successChance > 1f ? 1f : successChance;
            float rest = 1f - SuccessChance;
            // The fail band is capped at what success leaves. Example: success 0.7 with a band of
            // 0.5 gives fail 0.3 and break 0.
            FailChance = failBand < 0f ? 0f : failBand > rest ? rest : failBand;
        }
    }

    public static class SocketAttempt
    {
        /// Whether this attempt rolled within the chance that lets it skip its scars.
        public static bool SkipsScars(float chance, float roll) => chance > 0f && roll <= chance;

        public static SocketOutcome Resolve(SocketOdds odds, float roll)
        {
            // Example: with success 0.6 and fail 0.3, a roll of 0.6 succeeds, 0.85 fails and 0.95
            // breaks.
            if (odds.SuccessChance >= roll) return SocketOutcome.Success;
            // With no break band, every non-success is a plain failure.
            return odds.BreakChance <= 0f || odds.SuccessChance + odds.FailChance >= roll
                ? SocketOutcome.Failed
                : SocketOutcome.Broke;
        }
    }
}
