using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Style;

namespace ForgeOfEnchantment.UI
{
    public static class EffectNames
    {
        private const string Prefix = "$foe_effect_";

        /// <summary>The player-facing name of a pick's effect; the skill goes first, though which word fits where is the language's decision.</summary>
        public static string Label(EffectPick pick)
        {
            // Skill level effects show the bare skill name; skill XP wraps it in its own phrase.
            if (pick.Skill != null)
                switch (pick.EffectId)
                {
                    case "skill_level_active": case "skill_level_passive": return Skill(pick.Skill);
                    case "skill_xp": return TextStyle.L("$foe_effect_skill_xp_of", Skill(pick.Skill));
                }
            // An effect missing from the catalog falls back to its id as the key suffix.
            return TextStyle.L(Prefix + (ForgeCatalog.Current.FindEffect(pick.EffectId)?.NameKey ?? pick.EffectId));
        }

        /// <summary>
        /// Lowercased, because the skill keys are built in lowercase.
        /// </summary>
        private static string Skill(string skill) => TextStyle.L("$skill_" + skill.ToLowerInvariant());
    }
}
