// Stand-in for the game's combat: HitData, IDestructible, Attack, Projectile, Ragdoll (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Carries a hit's damage per type. An attack either fires one projectile or damages everything in
/// reach, and projectiles and ragdolls last a set time before they go.
/// </summary>
public class HitData
{
    [Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit, m_nonPlayer;

        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;

        /// <summary>Scales every type by <paramref name="multiplier"/> and its own percentage.</summary>
        public void Modify(float multiplier, DamageTypes percent)
        {
            m_damage *= multiplier * (1f + percent.m_damage);
            m_blunt *= multiplier * (1f + percent.m_blunt);
            m_slash *= multiplier * (1f + percent.m_slash);
            m_pierce *= multiplier * (1f + percent.m_pierce);
            m_chop *= multiplier * (1f + percent.m_chop);
            m_pickaxe *= multiplier * (1f + percent.m_pickaxe);
            m_fire *= multiplier * (1f + percent.m_fire);
            m_frost *= multiplier * (1f + percent.m_frost);
            m_lightning *= multiplier * (1f + percent.m_lightning);
            m_poison *= multiplier * (1f + percent.m_poison);
            m_spirit *= multiplier * (1f + percent.m_spirit);
        }
    }

    public DamageTypes m_damage;
    public ZDOID m_attacker;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
}

/// <summary>Anything a hit can damage: characters, rocks, trees.</summary>
public interface IDestructible
{
    void Damage(HitData hit);
}

[Serializable]
public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f, m_projectileVelMin = 2f;
    public float m_attackStamina, m_attackEitr, m_attackHealth;
    public bool m_requiresReload, m_bowDraw;
    public float m_reloadTime = 2f, m_drawDurationMin = 1f, m_attackRange = 1.5f;

    public Attack Clone() => (Attack)MemberwiseClone();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackEitr(Character character, ItemDrop.ItemData weapon) => m_attackEitr;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackHealth() => m_attackHealth;

    /// <summary>The weapon's hit, changed by the attacker's status effects.</summary>
    HitData Hit()
    {
        HitData hit = new HitData { m_damage = m_weapon.m_shared.m_damages, m_attacker = m_character.GetZDOID() };
        m_character.GetSEMan().ModifyAttack(m_weapon.m_shared.m_skillType, ref hit);
        return hit;
    }

    /// <summary>Launches the projectile from the attacker along its facing, carrying the weapon's damage.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FireProjectileBurst()
    {
        Transform t = m_character.transform;
        // Only one projectile is spawned. The game's projectile burst can fire several projectiles
        // over several bursts, with spread.
        GameObject go = UnityEngine.Object.Instantiate(m_attackProjectile, t.position + Vector3.up, t.rotation);
        go.GetComponent<Projectile>().Setup(m_character, t.forward * m_projectileVel, -1f, Hit(), m_weapon, null);
        m_weapon.m_lastProjectile = go;
    }

    /// <summary>A swing: the hit lands on everything damageable within reach in front; a hit trains the weapon's skill.</summary>
    public void DoMeleeAttack()
    {
        Transform t = m_character.transform;
        bool landed = false;
        // Targets are found by scanning every loaded behaviour by distance. The game's melee
        // attack finds them with physics casts along the swing.
        foreach (MonoBehaviour target in Resources.FindObjectsOfTypeAll<MonoBehaviour>())
            if (target is IDestructible hittable && target != m_character && target.gameObject.activeInHierarchy
                && Vector3.Distance(target.transform.position, t.position + t.forward) <= m_attackRange)
            {
                hittable.Damage(Hit());
                landed = true;
            }
        if (landed) m_character.RaiseSkill(m_weapon.m_shared.m_skillType);
    }
}

public class Projectile : MonoBehaviour
{
    public Vector3 m_vel, m_spawnOffset;
    public HitData m_damage;
    public GameObject m_visual;
    public bool m_canChangeVisuals, m_changedVisual, m_stayAfterHitStatic;
    public float m_stayTTL = 1f;
    public Action<Collider, Vector3, bool> m_onHit;
    public ZNetView m_nview;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void Update() => UpdateVisual();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        // Only the velocity and the hit are kept, and the owner, hit noise, item and ammo are
        // ignored. The game's projectile stores its owner and item for use when it hits.
        m_vel = velocity;
        m_damage = hitData;
    }

    /// <summary>A hit: the listeners hear it, and a projectile staying on static ground lives its stay time.</summary>
    public void OnHit(Collider collider, Vector3 hitPoint, bool water)
    {
        m_onHit?.Invoke(collider, hitPoint, water);
        if (!m_stayAfterHitStatic) ZNetScene.instance.Destroy(gameObject);
        else Invoke(nameof(DestroyNow), m_stayTTL);
    }

    public void SetStayTTL(float ttl)
    {
        m_stayTTL = ttl;
        CancelInvoke(nameof(DestroyNow));
        Invoke(nameof(DestroyNow), ttl);
    }

    public void DestroyNow() => ZNetScene.instance.Destroy(gameObject);

    /// <summary>Shows the item named on the ZDO in place of the projectile's own model.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateVisual()
    {
        if (!m_canChangeVisuals || m_changedVisual || m_nview == null || !m_nview.IsValid() || !m_nview.GetZDO().GetString(ZDOVars.s_visual, out string name)) return;
        GameObject item = ObjectDB.instance.GetItemPrefab(name);
        if (item == null) return;
        if (m_visual != null) m_visual.SetActive(false);
        m_visual = UnityEngine.Object.Instantiate(ItemStand.GetAttachGameObject(ItemStand.GetAttachPrefab(item)), transform);
        m_changedVisual = true;
    }
}

public class Ragdoll : MonoBehaviour
{
    public bool m_dropItems;
    public float m_ttl = 4f;
    public ZNetView m_nview;
    public List<KeyValuePair<GameObject, int>> m_drops;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>A ragdoll that drops items takes the creature's drop list over and spawns it when it goes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Vector3 velocity, CharacterDrop characterDrop)
    {
        Invoke(nameof(DestroyNow), m_ttl);
        if (!m_dropItems || characterDrop == null) return;
        characterDrop.SetDropsEnabled(false);
        m_drops = characterDrop.GenerateDropList();
        if (m_nview != null && m_nview.IsValid() && characterDrop.m_character != null) m_nview.GetZDO().Set(ZDOVars.s_level, characterDrop.m_character.GetLevel());
    }

    public void DestroyNow()
    {
        SpawnLoot(transform.position);
        ZNetScene.instance.Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnLoot(Vector3 center)
    {
        if (m_drops != null) CharacterDrop.DropItems(m_drops, center + Vector3.up * 0.75f, 0.5f);
    }
}
