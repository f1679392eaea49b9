using System;

namespace ForgeOfEnchantment.Core
{
    /// <summary>
    /// Drop control for low chances. Up to <see cref="PseudoUpTo"/> a drop comes after a countdown of
    /// rolls, drawn evenly up to about twice the expected interval and drawn anew after each drop or when
    /// the chance changes. Above it each roll is plain and independent.
    /// </summary>
    public sealed class PseudoDropCounter
    {
        public const float PseudoUpTo = 0.3f;

        /// <summary>
        /// Starting at -1 makes the first call always count as a change.
        /// </summary>
        private float _chance = -1f;
        private int _countdown;

        public bool Roll(float chance, Func<int, int, int> range, Func<float> value)
        {
            if (chance <= 0f) return false;
            // Above PseudoUpTo the countdown is neither read nor reset.
            if (chance > PseudoUpTo) return value.Invoke() <= chance;

            // Exact float comparison: any change in chance restarts the countdown.
            bool changed = _chance != chance;
            // Example: chance 0.1 draws with an upper argument of 20 on a change and 21 after a
            // drop. A draw of 0 drops at once.
            int remaining = changed ? range.Invoke(0, (int)(1f / chance * 2f)) : _countdown - 1;
            _chance = chance;
            if (remaining <= 0)
            {
                _countdown = range.Invoke(0, (int)(1f / chance * 2f + 1f));
                return true;
            }
            _countdown = remaining;
            return false;
        }
    }
}
