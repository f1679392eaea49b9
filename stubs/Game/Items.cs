// Stand-in for the game's items: ItemDrop with its ItemData and SharedData, and Inventory (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds items as ItemData that share one SharedData with their prefab, and keeps them in a grid
/// Inventory that stacks, places and removes them. Only the stats and tooltip lines the stubs read
/// are computed.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    /// <summary>Links the spawned copy to its prefab and the prefab's shared data.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_itemData.m_customData = new Dictionary<string, string>(m_itemData.m_customData);
        GameObject prefab = ObjectDB.instance?.GetItemPrefab(Utils.GetPrefabName(gameObject));
        if (prefab == null) return;
        m_itemData.m_dropPrefab = prefab;
        m_itemData.m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string name = Localization.instance.Localize(m_itemData.m_shared.m_name);
        if (m_itemData.m_quality > 1) name += "[" + m_itemData.m_quality + "] ";
        if (m_itemData.m_stack > 1) name += " x" + m_itemData.m_stack;
        return name + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup";
    }

    public void SetQuality(int quality) => m_itemData.m_quality = quality;

    /// <summary>Writes an item to a ZDO under the slot's prefix (index -1: no prefix).</summary>
    public static void SaveToZDO(int index, ItemData item, ZDO zdo)
    {
        string p = index < 0 ? "" : index + "_";
        zdo.Set(p + "durability", item.m_durability);
        zdo.Set(p + "stack", item.m_stack);
        zdo.Set(p + "quality", item.m_quality);
        zdo.Set(p + "variant", item.m_variant);
        zdo.Set(p + "dataCount", item.m_customData.Count);
        int i = 0;
        foreach (KeyValuePair<string, string> kv in item.m_customData)
        {
            zdo.Set(p + "data_" + i, kv.Key);
            zdo.Set(p + "data__" + i++, kv.Value);
        }
    }

    public static void LoadFromZDO(ItemData item, ZDO zdo, int index)
    {
        string p = index < 0 ? "" : index + "_";
        item.m_durability = zdo.GetFloat(p + "durability", item.m_durability);
        item.m_stack = zdo.GetInt(p + "stack", item.m_stack);
        item.m_quality = zdo.GetInt(p + "quality", item.m_quality);
        item.m_variant = zdo.GetInt(p + "variant", item.m_variant);
        for (int i = zdo.GetInt(p + "dataCount") - 1; i >= 0; i--)
            item.m_customData[zdo.GetString(p + "data_" + i)] = zdo.GetString(p + "data__" + i);
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public GameObject m_lastProjectile;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public bool m_equipped;
        public bool m_cheated;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            ItemData c = (ItemData)MemberwiseClone();
            c.m_customData = new Dictionary<string, string>(m_customData);
            return c;
        }

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)] : null;
        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
        public float GetArmor() => m_shared.m_armor + Mathf.Max(0, m_quality - 1) * m_shared.m_armorPerLevel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBlockPower(int quality, float skillFactor) => m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetWeaponLoadingTime() => m_shared.m_attack.m_requiresReload ? m_shared.m_attack.m_reloadTime : 0f;

        public string GetTooltip(int stackOverride = -1) => GetTooltip(this, m_quality, false, Game.m_worldLevel, stackOverride);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            StringBuilder sb = new StringBuilder(item.m_shared.m_description);
            if (item.m_shared.m_maxQuality > 1) sb.Append("\n$item_quality: <color=orange>" + qualityLevel + "</color>");
            if (item.m_shared.m_useDurability)
                sb.Append("\n$item_durability: <color=orange>" + Mathf.CeilToInt(item.m_durability) + "/" + Mathf.CeilToInt(item.GetMaxDurability(qualityLevel)) + "</color>");
            if (item.m_shared.m_armor > 0f) sb.Append("\n$item_armor: <color=orange>" + item.GetArmor() + "</color>");
            if (item.m_shared.m_blockPower > 0f) sb.Append("\n$item_blockarmor: <color=orange>" + item.GetBlockPower(qualityLevel, 1f) + "</color>");
            Player.m_localPlayer?.AppendEquipmentModifierTooltips(item, sb);
            return sb.ToString();
        }

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Legs, Trophy, TwoHandedWeapon, Torch, Shoulder, Utility, Tool,
            TwoHandedWeaponLeft, Trinket
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime;
            public bool m_useDurability;
            public bool m_destroyBroken = true;
            public bool m_canBeReparied = true;
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f, m_durabilityDrain, m_useDurabilityDrain = 1f;
            public float m_armor, m_armorPerLevel = 1f;
            public float m_blockPower, m_blockPowerPerLevel;
            public float m_movementModifier;
            public float m_breakReturnIngreientsAmount = 0.3f, m_upgradeChance;
            public Skills.SkillType m_skillType;
            public HitData.DamageTypes m_damages;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public StatusEffect m_attackStatusEffect;
            public PieceTable m_buildPieces;
        }
    }
}

public class Inventory
{
    public int m_width, m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    public Inventory(int w, int h) { m_width = w; m_height = h; }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(i => i.m_equipped);
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public int CountItems(string name)
    {
        int n = 0;
        foreach (ItemDrop.ItemData i in m_inventory) if (i.m_shared.m_name == name) n += i.m_stack;
        return n;
    }

    /// <summary>Whether any item of the given resources was added by cheat.</summary>
    public bool ItemCheated(Piece.Requirement[] resources)
    {
        foreach (Piece.Requirement r in resources)
            if (r.m_resItem != null && m_inventory.Exists(i => i.m_cheated && i.m_shared.m_name == r.m_resItem.m_itemData.m_shared.m_name)) return true;
        return false;
    }

    Vector2i FreeSlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData stack = item.m_shared.m_maxStackSize > 1
            ? m_inventory.Find(i => i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality && i.m_stack + item.m_stack <= i.m_shared.m_maxStackSize)
            : null;
        if (stack != null) stack.m_stack += item.m_stack;
        else
        {
            Vector2i pos = FreeSlot();
            if (pos.x < 0) return false;
            item.m_gridPos = pos;
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool cheated = false)
        => AddItem(name, stack, quality, variant, crafterID, crafterName, new Vector2i(-1, -1), cheated, pickedUp, false);

    /// <summary>
    /// crafterID, crafterName, position, pickedUp and worldLevel are ignored. The item is never
    /// stamped with its crafter and always goes to the first free slot, whereas the game records
    /// the crafter and uses the given position; DoCrafting therefore sets m_gridPos afterwards.
    /// </summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, Vector2i position, bool cheated, bool pickedUp, bool worldLevel)
    {
        ItemDrop drop = ObjectDB.instance.GetItemPrefab(name)?.GetComponent<ItemDrop>();
        if (drop == null) return null;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = drop.gameObject;
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_durability = item.GetMaxDurability();
        item.m_cheated = cheated;
        return AddItem(item) ? item : null;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack > 0) { Changed(); return true; }
        return RemoveItem(item);
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1)
    {
        foreach (ItemDrop.ItemData i in m_inventory.ToArray())
        {
            if (amount <= 0) return;
            if (i.m_shared.m_name != name || (itemQuality >= 0 && i.m_quality != itemQuality)) continue;
            int n = Mathf.Min(i.m_stack, amount);
            amount -= n;
            RemoveItem(i, n);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    public void Changed() => m_onChanged?.Invoke();
}

/// <summary>The game's integer grid position.</summary>
[Serializable]
public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}
