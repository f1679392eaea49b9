/*
 * Writes the equipped socket effects into an SE_Stats's stat fields, and is called from
 * SE_ForgeSockets.Apply. Apply first resets every field the sockets own to a neutral value. It
 * then walks the row table, reads each effect's total from the given EffectState, and runs the
 * row's assigner only when that total is nonzero. Regeneration rows write one plus the value,
 * while the stamina, stealth, stagger and fall damage rows write its negative. The damage rows add
 * into the percentage damage modifiers, so dmg_all and a per-type amplifier stack on the same
 * type. Reset must run first because these rows add rather than assign.
 */
using System;
using ForgeOfEnchantment.Core;

namespace ForgeOfEnchantment.Effects
{
    /// <summary>
    /// Fills the status effect's stat fields from the equipped effects, each field from the
    /// catalog effect that drives it.
    /// </summary>
    public static class StatFieldEffects
    {
        /// <summary>
        /// One row per effect: the effect and how its value is written to the fields.
        /// </summary>
        static readonly (EffectHandle Handle, Action<SE_Stats, float> Assign)[] Rows =
        {
            (new EffectHandle("health_regen"),      (se, v) => se.m_healthRegenMultiplier = 1f + v),
            (new EffectHandle("stamina_regen"),     (se, v) => se.m_staminaRegenMultiplier = 1f + v),
            (new EffectHandle("eitr_regen"),        (se, v) => se.m_eitrRegenMultiplier = 1f + v),
            (new EffectHandle("run_stamina"),       (se, v) => se.m_runStaminaDrainModifier = -v),
            (new EffectHandle("jump_stamina"),      (se, v) => se.m_jumpStaminaUseModifier = -v),
            (new EffectHandle("dodge_stamina"),     (se, v) => se.m_dodgeStaminaUseModifier = -v),
            (new EffectHandle("swim_stamina"),      (se, v) => se.m_swimStaminaUseModifier = -v),
            (new EffectHandle("sneak_stamina"),     (se, v) => se.m_sneakStaminaUseModifier = -v),
            (new EffectHandle("attack_stamina"),    (se, v) => se.m_attackStaminaUseModifier = -v),
            (new EffectHandle("block_stamina"),     (se, v) => se.m_blockStaminaUseModifier = -v),
            (new EffectHandle("tool_stamina"),      (se, v) => se.m_homeItemStaminaUseModifier = -v),
            (new EffectHandle("move_speed"),        (se, v) => se.m_speedModifier = v),
            (new EffectHandle("swim_speed"),        (se, v) => se.m_swimSpeedModifier = v),
            (new EffectHandle("wind_speed"),        (se, v) => se.m_windMovementModifier = v),
            (new EffectHandle("stealth"),           (se, v) => se.m_stealthModifier = -v),
            (new EffectHandle("stagger"),           (se, v) => se.m_staggerModifier = -v),
            (new EffectHandle("fall_damage"),       (se, v) => se.m_fallDamageModifier = -v),
            (new EffectHandle("adrenaline"),        (se, v) => se.m_adrenalineModifier = v),
            (new EffectHandle("carry"),             (se, v) => se.m_addMaxCarryWeight = v),

            // All damage: every damage type's percentage.
            (new EffectHandle("dmg_all"),           (se, v) => AddToEveryType(ref se.m_percentigeDamageModifiers, v)),

            // Per-type damage amplifiers.
            (new EffectHandle("dmg_amp_slash"),     (se, v) => se.m_percentigeDamageModifiers.m_slash += v),
            (new EffectHandle("dmg_amp_blunt"),     (se, v) => se.m_percentigeDamageModifiers.m_blunt += v),
            (new EffectHandle("dmg_amp_pierce"),    (se, v) => se.m_percentigeDamageModifiers.m_pierce += v),
            (new EffectHandle("dmg_amp_fire"),      (se, v) => se.m_percentigeDamageModifiers.m_fire += v),
            (new EffectHandle("dmg_amp_frost"),     (se, v) => se.m_percentigeDamageModifiers.m_frost += v),
            (new EffectHandle("dmg_amp_lightning"), (se, v) => se.m_percentigeDamageModifiers.m_lightning += v),
            (new EffectHandle("dmg_amp_poison"),    (se, v) => se.m_percentigeDamageModifiers.m_poison += v),
            (new EffectHandle("dmg_amp_spirit"),    (se, v) => se.m_percentigeDamageModifiers.m_spirit += v),

            // Tool power: chopping and mining damage.
            (new EffectHandle("chop"),              (se, v) => se.m_percentigeDamageModifiers.m_chop += v),
            (new EffectHandle("mine"),              (se, v) =>
                se.m_percentigeDamageModifiers.m_pickaxe += v),
        };

        /// <summary>
        /// Adds the value to every damage type's percentage.
        /// </summary>
        static void AddToEveryType(ref HitData.DamageTypes types, float v)
        {
            // These twelve fields include chop, pickaxe and the non-player entry. A dmg_all of 0.1
            // adds 0.1 to each, and a per-type row stacks on top: with dmg_amp_slash 0.05, slash
            // becomes 0.15.
            types.m_damage += v;
            types.m_blunt += v;
            types.m_slash += v;
            types.m_pierce += v;
            types.m_chop += v;
            types.m_pickaxe += v;
            types.m_fire += v;
            types.m_frost += v;
            types.m_lightning += v;
            types.m_poison += v;
            types.m_spirit += v;
            types.m_nonPlayer += v;
        }

        /// <summary>
        /// Sets the fields the sockets own back to their neutral values.
        /// </summary>
        public static void Reset(SE_Stats se)
        {
            // The regeneration multipliers are neutral at one, which matches their rows writing
            // one plus the value.
            se.m_healthRegenMultiplier = 1f;
            se.m_staminaRegenMultiplier = 1f;
            se.m_eitrRegenMultiplier = 1f;

            // These are reductions, written as negatives:
            se.m_runStaminaDrainModifier = 0f;
            se.m_jumpStaminaUseModifier = 0f;
            se.m_dodgeStaminaUseModifier = 0f;
            se.m_swimStaminaUseModifier = 0f;
            se.m_sneakStaminaUseModifier = 0f;
            se.m_attackStaminaUseModifier = 0f;
            se.m_blockStaminaUseModifier = 0f;
            se.m_homeItemStaminaUseModifier = 0f;

            // The speed and wind modifiers are neutral at zero, and their rows store the value as
            // is.
            se.m_speedModifier = 0f;
            se.m_swimSpeedModifier = 0f;
            se.m_windMovementModifier = 0f;

            // The stealth, stagger and fall damage rows also store the negated value, so zero is
            // neutral here too.
            se.m_stealthModifier = 0f;
            se.m_staggerModifier = 0f;
            se.m_fallDamageModifier = 0f;

            se.m_adrenalineModifier = 0f;

            se.m_addMaxCarryWeight = 0f;

            // The attack damage multiplier applies to every skill, at its neutral value.
            se.m_modifyAttackSkill = Skills.SkillType.All;

            // No row writes this field; it is only held at one here.
            se.m_damageModifier = 1f;
            // Clearing this struct is required because the damage rows add into it. Without it,
            // each Apply would stack onto the previous totals, so a 0.1 amplifier would read 0.2
            // after the second refresh.
            se.m_percentigeDamageModifiers = default;
        }

        public static void Apply(SE_Stats se, EffectState state)
        {
            Reset(se);

            foreach (var row in Rows)
            {
                // The total is read from the passed state rather than the global one.
                float v = row.Handle.In(state);
                // A zero total skips the assigner, and Reset has already left that field neutral,
                // so the outcome matches assigning it.
                if (v != 0f) row.Assign(se, v);
            }
        }
    }
}
