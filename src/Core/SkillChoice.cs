/*
 * Maps a per-skill infusion id and an item's slot to the skill names that infusion's line may be
 * stated over. The names come from two fixed lists, weapon and non-weapon skills, and their
 * concatenation. Options switches on the id, and its weapon cases go through OwnSkills, which
 * turns the item's own skill into a one-name list, or a two-name list for Axes. Ids other than the
 * three per-skill constants, and slots without a case, get the shared empty list.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    /// Which skill a per-skill infusion pools: the game's skill names, plus the axes' own - an axe levels
    /// two skills, Axes and WoodCutting.
    public static class SkillChoice
    {
        public const string SkillExperience = "skill_xp";
        public const string SkillLevelActive = "skill_level_active";
        public const string SkillLevelPassive = "skill_level_passive";

        public static readonly IReadOnlyList<string> WeaponSkills = new[]
        {
            "Swords", "Knives", "Clubs", "Polearms", "Spears", "Axes", "Bows", "Crossbows", "ElementalMagic", "BloodMagic", "Unarmed",
        };

        public static readonly IReadOnlyList<string> NonWeaponSkills = new[]
        {
            "Blocking", "WoodCutting", "Pickaxes", "Run", "Jump", "Sneak", "Swim", "Dodge", "Ride", "Fishing", "Cooking", "Farming", "Crafting",
        };

        /// <summary>
        /// Built once from the two lists in order, weapon names first. It has to be declared after
        /// both, because static initialisers run in textual order and would otherwise read null.
        /// </summary>
        private static readonly IReadOnlyList<string> AllSkills = Concat(WeaponSkills, NonWeaponSkills);
        private static readonly IReadOnlyList<string> NoSkills = new string[0];

        private const string Axes = "Axes";
        private const string WoodCutting = "WoodCutting";
        private const string Blocking = "Blocking";

        public static bool IsPerSkill(string effectId)
            => effectId == SkillLevelActive || effectId == SkillLevelPassive || effectId == SkillExperience;

        /// The skills one item states an infusion's per-skill line over.
        public static IReadOnlyList<string> Options(string effectId, ItemSlot slot, string ownSkill)
        {
            switch (effectId)
            {
                case SkillLevelActive:
                    return slot == ItemSlot.Weapon ? OwnSkills(ownSkill) : NoSkills;
                case SkillExperience:
                    if (slot == ItemSlot.Weapon) return OwnSkills(ownSkill);
                    // For example, a helmet with skill_xp offers all 24 names (11 weapon plus 13
                    // non-weapon), while a shield gets none.
                    return slot == ItemSlot.Helmet ? AllSkills : NoSkills;
                case SkillLevelPassive:
                    if (slot == ItemSlot.Shield) return new[] { Blocking };
                    return slot == ItemSlot.Helmet || slot == ItemSlot.Chest || slot == ItemSlot.Legs ? NonWeaponSkills : NoSkills;
                default:
                    return NoSkills;
            }
        }

        private static IReadOnlyList<string> OwnSkills(string ownSkill)
        {
            if (string.IsNullOrEmpty(ownSkill)) return NoSkills;
            // An Axes item yields Axes then WoodCutting. Any other non-empty name, weapon skill or
            // not, comes back alone.
            return ownSkill == Axes ? new[] { Axes, WoodCutting } : new[] { ownSkill };
        }

        private static IReadOnlyList<string> Concat(IReadOnlyList<string> a, IReadOnlyList<string> b)
        {
            List<string> list = new List<string>(a);
            list.AddRange(b);
            return list;
        }

        /// Whether a skill is one of the weapon skills; null never is.
        public static bool IsWeaponSkill(string skill) => skill != null && System.Array.IndexOf((string[])WeaponSkills, skill) >= 0;
    }
}
