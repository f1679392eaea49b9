// Stand-in for the game's status effects and skills: StatusEffect, SE_Stats, SE_Rested, SE_Harpooned, SEMan, Skills (game, not rebuilt).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Status effects and skills that the wearer's values pass through: SEMan adds a clone of
/// ObjectDB's effect, ticks each effect in Update and drops it once IsDone, and hands attack,
/// armour, skill-level and skill-raise changes through every effect in list order; Skills reads and
/// raises levels through those same SEMan changes.
/// </summary>
public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public float m_ttl, m_time;
    public Character m_character;

    public int NameHash() => name.GetStableHashCode();
    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
    public virtual void Setup(Character character) => m_character = character;
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual void ResetTime() => m_time = 0f;
    public bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyArmorMods(ref float armor) { }
    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float value) { }
    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value) { }
}

/// <summary>A status effect changing the wearer's values; the fields are read where the game applies them.</summary>
public class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f, m_staminaRegenMultiplier = 1f, m_eitrRegenMultiplier = 1f;
    public float m_runStaminaDrainModifier, m_jumpStaminaUseModifier, m_dodgeStaminaUseModifier, m_swimStaminaUseModifier,
        m_sneakStaminaUseModifier, m_attackStaminaUseModifier, m_blockStaminaUseModifier, m_homeItemStaminaUseModifier;
    public float m_speedModifier, m_swimSpeedModifier, m_windMovementModifier;
    public float m_stealthModifier, m_staggerModifier, m_fallDamageModifier, m_adrenalineModifier, m_addMaxCarryWeight;
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public HitData.DamageTypes m_percentigeDamageModifiers;

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        if (skill == m_modifyAttackSkill || m_modifyAttackSkill == Skills.SkillType.All) hitData.m_damage.Modify(m_damageModifier, m_percentigeDamageModifiers);
    }
}

public class SE_Rested : SE_Stats
{
    public float m_baseTTL = 300f, m_TTLPerComfortLevel = 60f;
    public int m_comfortLevel;

    public override void Setup(Character character)
    {
        base.Setup(character);
        UpdateTTL();
    }

    public override void ResetTime() => UpdateTTL();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTTL()
    {
        m_ttl = m_baseTTL + m_TTLPerComfortLevel * m_comfortLevel;
        m_time = 0f;
    }
}

public class SE_Harpooned : StatusEffect { }

public class SEMan
{
    public Character m_character;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) => m_character = character;

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.NameHash() == nameHash);
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    /// <summary>Adds a copy of ObjectDB's status effect, or restarts the one already on.</summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false)
    {
        StatusEffect se = GetStatusEffect(nameHash);
        if (se != null)
        {
            if (resetTime) se.ResetTime();
            return se;
        }
        StatusEffect asset = ObjectDB.instance.GetStatusEffect(nameHash);
        if (asset == null) return null;
        se = asset.Clone();
        se.Setup(m_character);
        m_statusEffects.Add(se);
        return se;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;

    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.UpdateStatusEffect(dt);
            if (se.IsDone()) m_statusEffects.Remove(se);
        }
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { foreach (StatusEffect se in m_statusEffects) se.ModifyAttack(skill, ref hitData); }
    public void ModifyArmorMods(ref float armor) { foreach (StatusEffect se in m_statusEffects) se.ModifyArmorMods(ref armor); }
    public void ModifySkillLevel(Skills.SkillType skill, ref float level) { foreach (StatusEffect se in m_statusEffects) se.ModifySkillLevel(skill, ref level); }
    public void ModifyRaiseSkill(Skills.SkillType skill, ref float value) { foreach (StatusEffect se in m_statusEffects) se.ModifyRaiseSkill(skill, ref value); }
}

public class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes,
        WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, Dodge, Ride, All = 999
    }

    public class Skill
    {
        public float m_level, m_accumulator;
    }

    public Player m_player;
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skills(Player player) => m_player = player;

    public Skill GetSkill(SkillType type) => m_skillData.TryGetValue(type, out Skill s) ? s : m_skillData[type] = new Skill();

    /// <summary>The level with the status effects' changes.</summary>
    public float GetSkillLevel(SkillType type)
    {
        float level = GetSkill(type).m_level;
        m_player.GetSEMan().ModifySkillLevel(type, ref level);
        return level;
    }

    /// <summary>Adds experience (scaled by the status effects); each level takes its number in experience.</summary>
    public void RaiseSkill(SkillType type, float factor = 1f)
    {
        m_player.GetSEMan().ModifyRaiseSkill(type, ref factor);
        Skill skill = GetSkill(type);
        skill.m_accumulator += factor;
        while (skill.m_level < 100f && skill.m_accumulator >= skill.m_level + 1f)
        {
            skill.m_accumulator -= skill.m_level + 1f;
            skill.m_level++;
        }
    }
}
