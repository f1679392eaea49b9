// Stand-in for the game's characters: Character, Humanoid, Player (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

/// <summary>
/// Gives characters a thin local life. Health falls by raw damage until death spawns effects and
/// removes the object. Humanoids equip items into fixed slots and can put their hand items on the
/// back, and players track foods, stamina, eitr and known items. Each frame, Update runs status
/// effects, ground sliding and animation speed, and the subclasses add durability drain and food
/// burn-down.
/// </summary>
public class Character : MonoBehaviour, IDestructible
{
    public enum GroundTiltType { None }

    public string m_name = "";
    public float m_health = 10f;
    public int m_level = 1;
    public ZNetView m_nview;
    public Rigidbody m_body;
    public SEMan m_seman;
    public HitData m_lastHit;
    public EffectList m_deathEffects = new EffectList();
    public Action m_onDeath;
    public GroundTiltType m_groundTilt;
    public Vector3 m_groundTiltNormal = Vector3.up, m_lastGroundNormal = Vector3.up;
    public Vector3 m_moveDir, m_currentVel;
    public float m_speed = 2f, m_slippage, m_maxAirAltitude;
    public bool m_wallRunning, m_groundContact = true;
    /// <summary>The animation's speed this frame, as the speed handlers leave it.</summary>
    public double m_animationSpeed = 1.0;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_seman = new SEMan(this);
    }

    public virtual void Update()
    {
        m_seman.Update(Time.deltaTime);
        UpdateMotion();
        m_animationSpeed = AnimationSpeedManager.Apply(this, 1.0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMotion() { if (IsOnGround()) ApplySlide(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplySlide() => m_slippage = m_lastGroundNormal.y < Mathf.Cos(GetSlideAngle() * Mathf.Deg2Rad) ? 1f : 0f;

    public float GetSlideAngle() => 45f;
    public bool IsOnGround() => m_groundContact;
    public bool IsDead() => m_health <= 0f;
    public bool IsTeleporting() => false;
    public bool IsAttached() => false;
    public virtual bool IsBlocking() => false;
    public virtual bool InAttack() => false;
    public int GetLevel() => m_level;
    public void SetLevel(int level) { m_level = level; m_nview?.GetZDO().Set(ZDOVars.s_level, level); }
    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }

    /// <summary>A hit: the last hit is kept for the drops, and the character dies at zero health.</summary>
    public void Damage(HitData hit)
    {
        // Health falls here by the raw total of the hit. The game's Character first passes damage
        // through a networked damage call that applies resistances.
        if (IsDead()) return;
        m_lastHit = hit;
        m_health -= hit.GetTotalDamage();
        if (IsDead()) OnDeath();
    }

    /// <summary>Death: the death effects spawn (a ragdoll takes over the drops), then the drops fall and the body goes.</summary>
    public virtual void OnDeath()
    {
        CharacterDrop drop = GetComponent<CharacterDrop>();
        foreach (GameObject go in m_deathEffects.Create(transform.position, transform.rotation, transform))
        {
            Ragdoll ragdoll = go.GetComponent<Ragdoll>();
            if (ragdoll != null) ragdoll.Setup(m_body != null ? m_body.linearVelocity : Vector3.zero, drop);
        }
        m_onDeath?.Invoke();
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    public ItemDrop.ItemData m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem;
    public ItemDrop.ItemData m_hiddenRightItem, m_hiddenLeftItem;
    public Inventory m_inventory;
    public VisEquipment m_visEquipment;
    public Attack m_currentAttack;
    public float m_attackDrawTime;
    public bool m_blocking;

    public override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory(8, 4);
        m_visEquipment = GetComponent<VisEquipment>();
    }

    public override void Update()
    {
        base.Update();
        m_currentAttack = null;
        foreach (ItemDrop.ItemData item in m_inventory.GetEquippedItems())
            if (item.m_shared.m_useDurability && item.m_shared.m_durabilityDrain > 0f) DrainEquipedItemDurability(item, Time.deltaTime);
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Takes a ground item into the inventory.</summary>
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        // autoequip and autoPickupDelay are ignored, so a picked-up item only goes into the
        // inventory. The game's Humanoid can equip such an item when autoequip is set.
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null || !m_inventory.AddItem(drop.m_itemData)) return false;
        ZNetScene.instance.Destroy(go);
        return true;
    }

    public void ShowRemovedMessage(ItemDrop.ItemData item, int amount) => Message(MessageHud.MessageType.TopLeft, "$msg_removed " + item.m_shared.m_name, amount, item.GetIcon());
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public ItemDrop.ItemData GetLeftItem() => m_leftItem;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? (m_leftItem?.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield ? null : m_leftItem);
    public override bool InAttack() => m_currentAttack != null;
    public override bool IsBlocking() => m_blocking;

    static bool TwoHanded(ItemDrop.ItemData item) => item != null && item.m_shared.m_itemType is ItemDrop.ItemData.ItemType.TwoHandedWeapon
        or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft or ItemDrop.ItemData.ItemType.Bow;

    ref ItemDrop.ItemData Slot(ItemDrop.ItemData item)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet: return ref m_helmetItem;
            case ItemDrop.ItemData.ItemType.Chest: return ref m_chestItem;
            case ItemDrop.ItemData.ItemType.Legs: return ref m_legItem;
            case ItemDrop.ItemData.ItemType.Shoulder: return ref m_shoulderItem;
            case ItemDrop.ItemData.ItemType.Utility: return ref m_utilityItem;
            case ItemDrop.ItemData.ItemType.Trinket: return ref m_trinketItem;
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return ref m_leftItem;
            default: return ref m_rightItem;
        }
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && Slot(item) == item;

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // triggerEquipEffects is ignored, so equipping never plays an effect. The game's Humanoid
        // plays the item's equip effect when the flag is set.
        if (IsItemEquiped(item)) return true;
        ref ItemDrop.ItemData slot = ref Slot(item);
        bool hand = !(item.m_shared.m_itemType is ItemDrop.ItemData.ItemType.Helmet or ItemDrop.ItemData.ItemType.Chest or ItemDrop.ItemData.ItemType.Legs
            or ItemDrop.ItemData.ItemType.Shoulder or ItemDrop.ItemData.ItemType.Utility or ItemDrop.ItemData.ItemType.Trinket);
        if (hand && (TwoHanded(item) || TwoHanded(m_rightItem) || TwoHanded(m_leftItem)))
        {
            UnequipItem(m_rightItem, false);
            UnequipItem(m_leftItem, false);
        }
        UnequipItem(slot, false);
        slot = item;
        item.m_equipped = true;
        SetupEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_hiddenRightItem == item) m_hiddenRightItem = null;
        if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
        if (!IsItemEquiped(item)) return;
        Slot(item) = null;
        item.m_equipped = false;
        SetupEquipment();
    }

    /// <summary>Puts the hand items away (on the back).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideHandItems()
    {
        ItemDrop.ItemData right = m_rightItem, left = m_leftItem;
        if (right == null && left == null) return;
        UnequipItem(right, false);
        UnequipItem(left, false);
        m_hiddenRightItem = right;
        m_hiddenLeftItem = left;
        SetupEquipment();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHandItems()
    {
        ItemDrop.ItemData right = m_hiddenRightItem, left = m_hiddenLeftItem;
        if (right == null && left == null) return;
        m_hiddenRightItem = m_hiddenLeftItem = null;
        if (left != null) EquipItem(left);
        if (right != null) EquipItem(right);
    }

    /// <summary>Hands what is worn to the visuals.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupEquipment()
    {
        if (m_visEquipment == null) return;
        m_visEquipment.SetRightItem(m_rightItem?.m_dropPrefab?.name ?? "");
        m_visEquipment.SetLeftItem(m_leftItem?.m_dropPrefab?.name ?? "");
        m_visEquipment.SetRightBackItem(m_hiddenRightItem?.m_dropPrefab?.name ?? "");
        m_visEquipment.SetLeftBackItem(m_hiddenLeftItem?.m_dropPrefab?.name ?? "");
    }

    /// <summary>Starts the current weapon's attack: one with a projectile fires it, any other swings.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || InAttack()) return false;
        m_currentAttack = (secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack).Clone();
        m_currentAttack.m_character = this;
        m_currentAttack.m_weapon = weapon;
        if (m_currentAttack.m_attackProjectile != null) m_currentAttack.FireProjectileBurst();
        else m_currentAttack.DoMeleeAttack();
        return true;
    }

    /// <summary>How far the bow is drawn (m_attackDrawTime: how long the attack is held).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackDrawPercentage()
    {
        Attack attack = GetCurrentWeapon()?.m_shared.m_attack;
        return attack != null && attack.m_bowDraw && m_attackDrawTime > 0f ? Mathf.Clamp01(m_attackDrawTime / attack.m_drawDurationMin) : 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrainEquipedItemDurability(ItemDrop.ItemData item, float dt)
    {
        item.m_durability -= item.m_shared.m_durabilityDrain * dt * Game.m_durabilityRate;
        if (item.m_durability > 0f) return;
        Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$msg_broke", item.m_shared.m_name), 0, item.GetIcon());
        UnequipItem(item, false);
        if (item.m_shared.m_destroyBroken) m_inventory.RemoveItem(item);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static bool m_debugMode;

    public class Food
    {
        public string m_name;
        public float m_time, m_health, m_stamina, m_eitr;
    }

    public long m_playerID = 1;
    public string m_playerName = "Player";
    public float m_baseHP = 25f, m_baseStamina = 50f, m_stamina = 50f, m_eitr;
    public bool m_noPlacementCost;
    public List<Food> m_foods = new List<Food>();
    public Dictionary<string, int> m_knownStations = new Dictionary<string, int>();
    public HashSet<string> m_knownMaterial = new HashSet<string>(), m_trophies = new HashSet<string>();
    public HashSet<string> m_shownTutorials = new HashSet<string>(), m_uniques = new HashSet<string>();
    public Skills m_skills;
    public CraftingStation m_currentStation;
    public Piece m_hoveringPiece;

    public override void Awake()
    {
        base.Awake();
        m_skills = new Skills(this);
        m_inventory.m_onChanged = () => { foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray()) AddKnownItem(item); };
    }

    public override void Update()
    {
        base.Update();
        UpdateFood(Time.deltaTime, false);
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        // The icon argument is dropped here. The game's player passes the icon on to the message
        // display along with the text and amount.
        if (this == m_localPlayer) MessageHud.instance?.ShowMessage(type, msg, amount);
    }

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public Skills GetSkills() => m_skills;
    public override void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public List<string> GetTrophies() => new List<string>(m_trophies);
    public bool HaveUniqueKey(string name) => m_uniques.Contains(name);
    public void AddUniqueKey(string name) => m_uniques.Add(name);
    public void RemoveUniqueKey(string name) => m_uniques.Remove(name);
    public bool HaveSeenTutorial(string name) => m_shownTutorials.Contains(name);

    public void ShowTutorial(string name, bool force = false)
    {
        if (HaveSeenTutorial(name)) return;
        Tutorial.instance.ShowText(name, force);
        m_shownTutorials.Add(name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownItem(ItemDrop.ItemData item)
    {
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy && item.m_dropPrefab != null) m_trophies.Add(item.m_dropPrefab.name);
        m_knownMaterial.Add(item.m_shared.m_name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownStation(CraftingStation station) => m_knownStations[station.m_name] = station.GetLevel();

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public Piece GetHoveringPiece() => m_hoveringPiece;
    public bool InPlaceMode() => m_rightItem?.m_shared.m_buildPieces != null;
    public float GetBuildStamina() => m_rightItem?.m_shared.m_attack.m_attackStamina ?? 0f;
    public bool NoCostCheat() => m_noPlacementCost;
    /// <summary>The worn armour, with the status effects' changes.</summary>
    public float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData item in m_inventory.GetEquippedItems()) armor += item.GetArmor();
        m_seman.ModifyArmorMods(ref armor);
        return armor;
    }

    public float GetJogSpeedFactor() => 1f + GetEquipmentMovementModifier();

    /// <summary>A roll in [0, 1) for an upgrade attempt, from the engine's random.</summary>
    public float GetItemUpgradeChance(int seed) => UnityEngine.Random.value;

    public bool HaveStamina(float amount = 0f) => m_stamina > amount;
    public bool HaveEitr(float amount = 0f) => m_eitr > amount;
    public void UseStamina(float v) => RPC_UseStamina(0L, v);
    public void UseEitr(float v) => m_eitr = Mathf.Max(0f, m_eitr - v);

    public void AddEitr(float v)
    {
        GetTotalFoodValue(out _, out _, out float max);
        m_eitr = Mathf.Min(m_eitr + v, max);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_UseStamina(long sender, float v) => m_stamina = Mathf.Max(0f, m_stamina - v);

    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (Piece.Requirement r in recipe.m_resources)
            if (r.m_resItem != null && m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.GetAmount(qualityLevel) * amount) return false;
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement r in requirements)
            if (r.m_resItem != null) m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.GetAmount(qualityLevel) * multiplier);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_food <= 0f) return false;
        m_foods.Add(new Food { m_name = item.m_shared.m_name, m_time = item.m_shared.m_foodBurnTime, m_health = item.m_shared.m_food, m_stamina = item.m_shared.m_foodStamina, m_eitr = item.m_shared.m_foodEitr });
        inventory.RemoveOneItem(item);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(float dt, bool forceUpdate)
    {
        foreach (Food food in m_foods) food.m_time -= dt;
        m_foods.RemoveAll(food => food.m_time <= 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    /// <summary>
    /// This overrides without calling base, so death only clears the foods. No death effects spawn
    /// and the body is not removed. The game's Player death also places a tombstone holding the
    /// inventory.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDeath() => m_foods.Clear();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetEquipmentMovementModifier()
    {
        float sum = 0f;
        foreach (ItemDrop.ItemData item in m_inventory.GetEquippedItems()) sum += item.m_shared.m_movementModifier;
        return sum;
    }

    /// <summary>Equipment modifier by index (0: movement).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetEquipmentModifierPlusSE(int index) => index == 0 ? GetEquipmentMovementModifier() : 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AppendEquipmentModifierTooltips(ItemDrop.ItemData item, StringBuilder sb)
    {
        if (item.m_shared.m_movementModifier != 0f)
            sb.Append("\n$item_movement_modifier: <color=orange>" + (item.m_shared.m_movementModifier * 100f).ToString("+0;-0") + "%</color> ($item_total: <color=yellow>"
                + (GetEquipmentModifierPlusSE(0) * 100f).ToString("+0;-0") + "%</color>)");
    }

    /// <summary>Mends the hovered piece with a build tool.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        WearNTear wear = m_hoveringPiece != null ? m_hoveringPiece.GetComponent<WearNTear>() : null;
        if (wear == null || !wear.Repair()) return;
        UseStamina(GetBuildStamina());
        Message(MessageHud.MessageType.TopLeft, "$msg_repaired");
    }
}
