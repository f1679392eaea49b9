// The player's acts the socket effects change, and what the game shows of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ForgeOfEnchantment.Core.Catalogs;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ForgeHost;

public static partial class Host
{
    /// <summary>The player's values: the status effects' changed fields, maxima, armour, movement, the held gear's numbers, foods, rest and what the player's ZDO tells others.</summary>
    static void Verb_stats(string[] a)
    {
        SE_Stats neutral = ScriptableObject.CreateInstance<SE_Stats>();
        foreach (StatusEffect se in Player.GetSEMan().m_statusEffects)
        {
            var changed = se is SE_Stats stats ? typeof(SE_Stats).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(float) && !f.GetValue(stats).Equals(f.GetValue(neutral))).Select(f => $"{f.Name[2..]} {f.GetValue(stats):0.###}")
                .Concat(typeof(HitData.DamageTypes).GetFields().Where(f => (float)f.GetValue(stats.m_percentigeDamageModifiers) != 0f)
                    .Select(f => $"damage% {f.Name[2..]} {f.GetValue(stats.m_percentigeDamageModifiers):0.###}")) : [];
            Say($"status {se.name}{(se.m_ttl > 0f ? $" ({se.m_ttl - se.m_time:0.#} s left)" : "")}: {string.Join(", ", changed)}");
        }
        Player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        Say($"max health {hp:0.#} stamina {stamina:0.#} eitr {eitr:0.#}; stamina now {Player.m_stamina:0.#}; armour {Player.GetBodyArmor():0.#}; movement {Player.GetEquipmentMovementModifier() * 100f:0.#}%");
        foreach (Player.Food food in Player.m_foods) Say($"food {L(food.m_name)}: {food.m_time:0.#} s left");
        ItemDrop.ItemData weapon = Player.GetCurrentWeapon();
        if (weapon != null)
        {
            Skills.SkillType skill = weapon.m_shared.m_skillType;
            Attack attack = weapon.m_shared.m_attack.Clone();
            attack.m_character = Player;
            attack.m_weapon = weapon;
            Say($"{L(weapon.m_shared.m_name)}: {skill} level {Player.GetSkills().GetSkillLevel(skill):0.##} (experience {Player.GetSkills().GetSkill(skill).m_accumulator:0.##}); "
                + $"eitr cost {attack.GetAttackEitr(Player, weapon):0.##}, health cost {attack.GetAttackHealth():0.##}, loading time {weapon.GetWeaponLoadingTime():0.##} s");
        }
        ItemDrop.ItemData shield = Player.GetLeftItem();
        if (shield?.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield) Say($"{L(shield.m_shared.m_name)}: block power {shield.GetBlockPower(shield.m_quality, 1f):0.##}");
        ZDO zdo = Player.m_nview.GetZDO();
        Say("published: luck " + zdo.GetFloat("foe_luck").ToString("0.###") + string.Join("", Enum.GetNames(typeof(HuntGroup))
            .Select(g => $", hunt {g.ToLowerInvariant()} {zdo.GetFloat("foe_hunt_" + g.ToLowerInvariant()):0.###}")));
    }

    /// <summary>`hands hide|show`: the player puts the hand items away on the back, or takes them out again.</summary>
    static void Verb_hands(string[] a)
    {
        if (a[0] == "hide") Player.HideHandItems(); else Player.ShowHandItems();
        Say("hands " + a[0]);
    }

    /// <summary>One attack with the held weapon (`secondary` for its second): the animation speed, and what it fires (the shot flies off).</summary>
    static void Verb_attack(string[] a) => Object.Destroy(Attack(a.Contains("secondary")));

    static GameObject Attack(bool secondary)
    {
        ItemDrop.ItemData weapon = Player.GetCurrentWeapon() ?? throw new ArgumentException("nothing in hand");
        weapon.m_lastProjectile = null;
        bool started = Player.StartAttack(null, secondary);
        EngineLoop.Frame(EngineLoop.FrameTime);
        if (!started) { Say("no attack"); return null; }
        Say($"attack speed {Player.m_animationSpeed:0.###}");
        GameObject shot = weapon.m_lastProjectile;
        if (!shot) return null;
        Projectile p = shot.GetComponent<Projectile>();
        Say($"fired {Utils.GetPrefabName(shot)} at {p.m_vel.magnitude:0.##} m/s, damage {p.m_damage.GetTotalDamage():0.##}"
            + (p.m_nview.GetZDO().GetString(ZDOVars.s_visual, out string look) ? $", looking like {look} ({p.m_visual?.name})" : ""));
        return shot;
    }

    /// <summary>Holds the attack for the seconds given (a bow's draw) and shows how far it is drawn.</summary>
    static void Verb_draw(string[] a)
    {
        Player.m_attackDrawTime = float.Parse(a[0]);
        Say($"drawn {Player.GetAttackDrawPercentage() * 100f:0.#}%");
        Player.m_attackDrawTime = 0f;
    }

    /// <summary>Throws the held weapon (its secondary attack); the throw lands on static ground at the distance ahead and height given.</summary>
    static void Verb_throw(string[] a)
    {
        GameObject shot = Attack(true);
        if (!shot) return;
        Transform t = Player.transform;
        Vector3 point = t.position + t.forward * float.Parse(a[0]) + Vector3.up * float.Parse(a[1]);
        var ground = new GameObject("ground", typeof(BoxCollider));
        shot.GetComponent<Projectile>().OnHit(ground.GetComponent<Collider>(), point, false);
        Object.Destroy(ground);
        EngineLoop.Tick(0.1f);
        LineConnect rope = Live<LineConnect>().FirstOrDefault(l => l.m_peer == Player.m_nview);
        Say($"landed at {point}: " + (!shot ? "gone" : rope ? "hooked, a rope runs to the player" : "stuck"));
    }

    /// <summary>Walks toward what the player faces on ground of the slope given (degrees): the game's slide and motion for one step.</summary>
    static void Verb_climb(string[] a)
    {
        Vector3 forward = Player.transform.forward;
        float slope = float.Parse(a[0]) * Mathf.Deg2Rad;
        Player.m_lastGroundNormal = Vector3.up * Mathf.Cos(slope) - forward * Mathf.Sin(slope);
        Player.m_moveDir = forward;
        Player.m_body.linearVelocity = Player.m_currentVel = forward * Player.m_speed;
        EngineLoop.Frame(EngineLoop.FrameTime);
        Say($"slipping {Player.m_slippage:0.#}, velocity {Player.m_body.linearVelocity}");
        Player.m_lastGroundNormal = Vector3.up;
        Player.m_moveDir = Player.m_currentVel = Player.m_body.linearVelocity = Vector3.zero;
    }

    /// <summary>Eats an item from the inventory.</summary>
    static void Verb_eat(string[] a) => Say(Player.ConsumeItem(Player.GetInventory(), Held(string.Join(" ", a))) ? "eaten" : "not eaten");

    /// <summary>Rests (by a fire): the rested effect begins anew.</summary>
    static void Verb_rest(string[] a)
    {
        StatusEffect rested = Player.GetSEMan().AddStatusEffect("Rested".GetStableHashCode(), true);
        Say($"rested for {rested.m_ttl:0.#} s");
    }

    /// <summary>Walks to the point given (x z); the map explores around the player.</summary>
    static void Verb_walk(string[] a)
    {
        int before = Minimap.instance.m_explored.Count(e => e);
        Player.transform.position = new Vector3(float.Parse(a[0]), 0f, float.Parse(a[1]));
        EngineLoop.Frame(EngineLoop.FrameTime);
        Say($"explored {Minimap.instance.m_explored.Count(e => e) - before} new map cells");
        Player.transform.position = Vector3.zero;
    }

    static readonly List<WearNTear> s_placed = new();

    /// <summary>Builds pieces in a row ahead of the player (in place of the last row), worn to the health share given (0–1).</summary>
    static void Verb_place(string[] a)
    {
        foreach (WearNTear old in s_placed) if (old) Object.Destroy(old.gameObject);
        s_placed.Clear();
        for (int i = 0; i < int.Parse(a[1]); i++)
        {
            s_placed.Add(Object.Instantiate(Prefab(a[0]), Player.transform.position + Player.transform.forward * (2f + 3f * i), Quaternion.identity).GetComponent<WearNTear>());
            s_placed[i].m_healthPercentage = float.Parse(a[2]);
        }
        Say($"placed {s_placed.Count} {a[0]}");
    }

    /// <summary>The held build tool's repair, aimed at the nearest worn piece of the row; prints the row's health and the costs.</summary>
    static void Verb_repair(string[] a)
    {
        ItemDrop.ItemData tool = Player.GetRightItem() ?? throw new ArgumentException("no tool in hand");
        Player.m_hoveringPiece = s_placed.Where(w => w && w.m_healthPercentage < 1f).OrderBy(w => Vector3.Distance(w.transform.position, Player.transform.position)).FirstOrDefault()?.m_piece;
        Player.Repair(tool, tool.m_shared.m_buildPieces?.m_pieces.Select(p => p.GetComponent<Piece>()).FirstOrDefault(p => p.m_repairPiece));
        Player.m_hoveringPiece = null;
        Say($"pieces whole: {s_placed.Count(w => w.m_healthPercentage >= 1f)} of {s_placed.Count}; stamina {Player.m_stamina:0.#}; {L(tool.m_shared.m_name)} durability {tool.m_durability:0.#}");
    }

    /// <summary>Sets something (a rock, a tree, a creature) ahead of the player and swings the held weapon at it until it breaks; prints each swing and what drops.</summary>
    static void Verb_hit(string[] a)
    {
        Component target = Object.Instantiate(Prefab(a[0]), Player.transform.position + Player.transform.forward, Quaternion.identity)
            .GetComponents<MonoBehaviour>().First(c => c is IDestructible);
        FieldInfo health = target.GetType().GetField("m_health");
        var before = new HashSet<ItemDrop>(Live<ItemDrop>());
        for (int swing = 1; target && swing <= 20; swing++)
        {
            float left = (float)health.GetValue(target);
            if (!Player.StartAttack(null, false)) throw new ArgumentException("cannot attack");
            Say($"swing {swing}: {left - (float)health.GetValue(target):0.##} damage");
            EngineLoop.Tick(0.1f);
        }
        EngineLoop.Tick(5f);
        foreach (var drop in Live<ItemDrop>().Where(d => !before.Contains(d)).GroupBy(d => (Utils.GetPrefabName(d.gameObject), d.m_itemData.m_quality)))
            Say($"dropped {drop.Key.Item1} x{drop.Count()} rarity {drop.Key.Item2}");
    }

    /// <summary>Starts the game's random numbers from a seed.</summary>
    static void Verb_seed(string[] a) => UnityEngine.Random.InitState(int.Parse(a[0]));

    /// <summary>Sets the biome of the (one-biome) world.</summary>
    static void Verb_biome(string[] a) => Say("biome " + (WorldGenerator.instance.m_biome = Enum.Parse<Heightmap.Biome>(a[0])));
}
