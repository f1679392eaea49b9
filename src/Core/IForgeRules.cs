using System.Collections.Generic;

namespace ForgeOfEnchantment.Core
{
    /// <summary>The rules the forge reads from the running game and its settings.</summary>
    public interface IForgeRules
    {
        SocketOdds SocketOdds(int socketIndex);
        SocketOdds MergeOdds(int scars);
        float ScarSkipChance { get; }
        int Reels { get; }
        double HomeShare { get; }
        double EffectStrength { get; }
        bool LevelExperienceMode { get; }
        IReadOnlyList<float> HuntGroupStageValues { get; }
        float HuntGroupBreadth { get; }
        float TrophyDropFloor { get; }
    }
}
