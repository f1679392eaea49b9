/*
 * Implements IForgeRules for the running game. Odds, scar-skip chance and reel count go through
 * ForgeStands, so they include the mounted armor stands' levers and the synergy gift. The other
 * values are read straight from ForgeConfig.
 */
using ForgeOfEnchantment.Core;
using System.Collections.Generic;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// The installed game's rules, read from its own config.
    /// </summary>
    public sealed class GameForgeRules : IForgeRules
    {
        public SocketOdds SocketOdds(int socketIndex) => ForgeStands.SocketOdds(socketIndex);
        public SocketOdds MergeOdds(int scars) => ForgeStands.MergeOdds(scars);
        public float ScarSkipChance => ForgeStands.ScarSkipChance();
        public int Reels => ForgeStands.Reels();
        public double HomeShare => ForgeConfig.HomeShare;
        public double EffectStrength => ForgeConfig.EffectStrength;
        /// <summary>
        /// Follows SkillsReworkedCompat.Present rather than any ForgeConfig setting.
        /// </summary>
        public bool LevelExperienceMode => SkillsReworkedCompat.Present;
        public IReadOnlyList<float> HuntGroupStageValues => ForgeConfig.HuntGroupStageValues;
        public float HuntGroupBreadth => ForgeConfig.HuntGroupBreadth;
        public float TrophyDropFloor => ForgeConfig.TrophyDropFloor;
    }
}
