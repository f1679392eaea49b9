using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    /// Where one Viking's hunt groups stand: how many of each group's trophies are worn, the stage each group
    /// has reached, and the bonus at that stage. Every question about a group goes through it, never through
    /// open coded counts.
    public sealed class HuntGroupStanding
    {
        public readonly Dictionary<HuntGroup, int> Counts = new Dictionary<HuntGroup, int>();
        public readonly Dictionary<HuntGroup, int> Stages = new Dictionary<HuntGroup, int>();
        public readonly Dictionary<HuntGroup, float> Bonuses = new Dictionary<HuntGroup, float>();

        /// <summary>
        /// A missing group reads as zero, so groups with no trophies worn need no entry.
        /// </summary>
        public int Count(HuntGroup group) { int count; return Counts.TryGetValue(group, out count) ? count : 0; }

        /// <summary>
        /// A group that is absent has stage 0.
        /// </summary>
        public int Stage(HuntGroup group) { int stage; return Stages.TryGetValue(group, out stage) ? stage : 0; }

        public float Bonus(HuntGroup group) { float bonus; return Bonuses.TryGetValue(group, out bonus) ? bonus : 0f; }

        /// <summary>
        /// All three maps are cleared together so no group keeps a stage or bonus without its
        /// count.
        /// </summary>
        public void Clear() { Counts.Clear(); Stages.Clear(); Bonuses.Clear(); }
    }
}
