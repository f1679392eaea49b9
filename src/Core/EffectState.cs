/*
 * Scratch state that effect recomputation fills: per-effect totals, 128-slot skill level and
 * experience arrays, per-item durability tweaks, hunt-group gear and standing, the synergy and
 * whether it is met, the sockets read, and base armor. Reset clears it for reuse.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    public sealed class DurabilityEffect
    {
        public ItemDrop.ItemData Item;
        public float LossReduction;
        public float RepairPerMinute;
    }

    public sealed class EffectState
    {
        public const int SkillSlots = 128;

        public float[] Totals { get; private set; } = new float[0];
        public readonly float[] SkillLevels = new float[SkillSlots];
        public readonly float[] SkillExperience = new float[SkillSlots];
        public float LevelExperience;
        public readonly List<DurabilityEffect> Durability = new List<DurabilityEffect>();
        public HuntGroupGear Gear = new HuntGroupGear();
        public readonly HuntGroupStanding HuntGroups = new HuntGroupStanding();
        public SynergyDefinition Synergy;
        public bool SynergyMet;
        public readonly List<TrophySocket> Sockets = new List<TrophySocket>();
        public float BaseArmor;

        public bool IsEmpty => Sockets.Count == 0;

        /// <summary>
        /// Totals is reallocated only when the effect count changes, otherwise zeroed in place;
        /// Gear is replaced with a fresh object, so references to the old one keep its values.
        /// </summary>
        public void Reset(int effectCount)
        {
            if (Totals.Length != effectCount)
                Totals = new float[effectCount];
            else
                Array.Clear(Totals, 0, Totals.Length);

            Array.Clear(SkillLevels, 0, SkillLevels.Length);
            Array.Clear(SkillExperience, 0, SkillExperience.Length);
            LevelExperience = 0f;
            Durability.Clear();
            Gear = new HuntGroupGear();
            HuntGroups.Clear();
            Synergy = null;
            SynergyMet = false;
            Sockets.Clear();
            BaseArmor = 0f;
        }

        /// <summary>
        /// Out-of-range indexes read as 0 instead of throwing.
        /// </summary>
        public float Total(int index) => index >= 0 && index < Totals.Length ? Totals[index] : 0f;

        /// <summary>
        /// Get-or-create by item reference: the first call for an item adds a zeroed entry that
        /// later calls return.
        /// </summary>
        public DurabilityEffect DurabilityOf(ItemDrop.ItemData item)
        {
            foreach (var effect in Durability)
                if (effect.Item == item)
                    return effect;

            var created = new DurabilityEffect { Item = item };
            Durability.Add(created);
            return created;
        }
    }
}
