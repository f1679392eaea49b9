using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    /// The two behaviours a game mode changes, over the definition layer.
    ///
    ///  * Rollability: in level-experience mode the per-skill XP infusion sits out of the rolls, and the
    ///    level-experience infusion rolls instead; in the classic mode it is the other way round.
    ///  * Activity: an infusion pays only while it is enabled and rollable in the active game mode.
    public static class ForgeRules
    {
        /// <summary>
        /// Rollable reads this for the two experience infusions, so it must be set before either of
        /// them is checked.
        /// </summary>
        public static IForgeRules Current { get; set; }

        public static bool Rollable(EffectDefinition effect)
        {
            if (effect.Id == SkillChoice.SkillExperience) return !Current.LevelExperienceMode;
            // This is the mirror of the skill_xp rule, so exactly one of the two experience
            // infusions rolls in any mode.
            if (effect.Id == "level_xp") return Current.LevelExperienceMode;
            return true;
        }

        /// <summary>
        /// A null effect counts as inactive instead of throwing.
        /// </summary>
        public static bool IsActive(EffectDefinition effect) => effect != null && effect.Enabled && Rollable(effect);

        public static IEnumerable<EffectDefinition> RollableEffects()
        {
            foreach (EffectDefinition effect in ForgeCatalog.Current.Effects) if (Rollable(effect)) yield return effect;
        }
    }
}
