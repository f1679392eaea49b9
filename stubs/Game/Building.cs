// Stand-in for the game's building side: crafting stations, their extensions and recipes, pieces, repair and wards, item and armour stands, equipment visuals (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

/// <summary>A station: using it makes it the player's current one and opens the crafting panel.</summary>
public class CraftingStation : MonoBehaviour, Interactable
{
    public static List<CraftingStation> m_allStations = new();
    public string m_name = "";
    public float m_rangeBuild = 10f;
    public bool m_upgrader, m_hasCraftTab = true, m_canRepair = true, m_craftRequireRoof, m_craftRequireFire, m_showBasicRecipies;
    public EffectList m_craftItemDoneEffects = new(), m_craftItemDoneFailEffects = new();
    public List<GameObject> m_attachedExtensions = new();

    void Awake() => m_allStations.Add(this);
    void OnDestroy() => m_allStations.Remove(this);

    /// <summary>1, and one more per extension attached.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetLevel() => 1 + m_attachedExtensions.Count;

    /// <summary>
    /// Unlike the game, this stub checks neither use distance nor the roof and fire requirements
    /// before opening the panel.
    /// </summary>
    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        if (repeat || user != Player.m_localPlayer) return false;
        Player player = (Player)user;
        player.AddKnownStation(this);
        player.m_currentStation = this;
        InventoryGui.instance.Show(3);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        m_allStations.Find(s => s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild);
}

/// <summary>A station's extension: placed near its station, it raises the station's level.</summary>
public class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;

    void Start() => CraftingStation.m_allStations.Find(s => s.m_name == m_craftingStation.m_name
        && Vector3.Distance(s.transform.position, transform.position) < m_maxStationDistance)?.m_attachedExtensions.Add(gameObject);
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1, m_minStationLevel = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation, m_repairStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public int GetRequiredStationLevel(int quality) => Mathf.Max(1, m_minStationLevel) + quality - 1;
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1;
        public bool m_recover = true, m_upgraderResource;

        /// <summary>The amount for crafting (quality 1), else for the upgrade to that quality.</summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : m_amountPerLevel;
    }

    public bool m_repairPiece;
    public CraftingStation m_craftingStation;
    public EffectList m_placeEffect = new();
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
}

/// <summary>A placed piece's wear: its health share, which a repair restores.</summary>
public class WearNTear : MonoBehaviour
{
    static readonly List<WearNTear> s_allInstances = new();
    public Piece m_piece;
    public float m_healthPercentage = 1f;

    void Awake()
    {
        m_piece = GetComponent<Piece>();
        s_allInstances.Add(this);
    }

    void OnDestroy() => s_allInstances.Remove(this);
    public static List<WearNTear> GetAllInstances() => s_allInstances;

    public bool Repair()
    {
        if (m_healthPercentage >= 1f) return false;
        m_healthPercentage = 1f;
        return true;
    }
}

/// <summary>A ward: while on, building and repairing within its radius is refused.</summary>
public class PrivateArea : MonoBehaviour
{
    static readonly List<PrivateArea> s_allAreas = new();
    public float m_radius = 32f;
    public bool m_enabled;

    void Awake() => s_allAreas.Add(this);
    void OnDestroy() => s_allAreas.Remove(this);

    /// <summary>
    /// Any enabled area refuses here, whoever asks, and flash and wardCheck are ignored; the game
    /// lets permitted players through.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) =>
        !s_allAreas.Exists(a => a.m_enabled && Vector3.Distance(a.transform.position, point) < a.m_radius + radius);
}

/// <summary>An item stand: the item given is kept in its ZDO and shown by its model's "attach" part.</summary>
public class ItemStand : MonoBehaviour, Interactable
{
    public ZNetView m_nview;
    public Transform m_attachOther;
    public EffectList m_effects = new();
    public GameObject m_visualItem;
    public ItemDrop m_visualItemDrop;
    public string m_visualName = "";

    void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>
    /// Always false here; in the game, interacting with a stand that holds an item takes the item
    /// off.
    /// </summary>
    public bool Interact(Humanoid user, bool hold, bool alt) => false;

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        ZDO zdo = m_nview.GetZDO();
        if (zdo.GetString("item") != "" || item.m_dropPrefab == null || !GetAttachPrefab(item.m_dropPrefab)) return false;
        user.UnequipItem(item);
        ItemDrop.SaveToZDO(-1, item, zdo);
        zdo.Set("item", item.m_dropPrefab.name);
        user.GetInventory().RemoveOneItem(item);
        m_effects.Create(transform.position, Quaternion.identity);
        return true;
    }

    void Update()
    {
        ZDO zdo = m_nview.GetZDO();
        string name = zdo.GetString("item");
        if (name != m_visualName) SetVisualItem(name, zdo.GetInt("variant"), zdo.GetInt("quality", 1));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetVisualItem(string itemName, int variant, int quality)
    {
        m_visualName = itemName;
        if (m_visualItem) Destroy(m_visualItem);
        GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
        GameObject attach = prefab ? GetAttachPrefab(prefab) : null;
        m_visualItemDrop = prefab ? prefab.GetComponent<ItemDrop>() : null;
        m_visualItem = attach ? Instantiate(GetAttachGameObject(attach), m_attachOther ? m_attachOther : transform) : null;
    }

    /// <summary>The item prefab's "attach" part: the model shown on stands and in hands.</summary>
    public static GameObject GetAttachPrefab(GameObject item) => item.transform.Find("attach")?.gameObject;

    public static GameObject GetAttachGameObject(GameObject prefab) => prefab;
}

public enum VisSlot { HandLeft, HandRight, BackLeft, BackRight, Chest, Legs, Helmet, Shoulder, Utility }

/// <summary>An armour stand: each slot keeps its item in the ZDO (under its index) and shows it on the stand's equipment visuals.</summary>
public class ArmorStand : MonoBehaviour, Interactable
{
    [Serializable]
    public class ArmorStandSlot
    {
        public VisSlot m_slot;
    }

    public ZNetView m_nview;
    public VisEquipment m_visEquipment;
    public List<ArmorStandSlot> m_slots = new();

    void Awake() => m_nview = GetComponent<ZNetView>();

    public bool Interact(Humanoid user, bool hold, bool alt) => false;

    static VisSlot SlotOf(ItemDrop.ItemData item) => item.m_shared.m_itemType switch
    {
        ItemDrop.ItemData.ItemType.Shield or ItemDrop.ItemData.ItemType.Bow => VisSlot.HandLeft,
        ItemDrop.ItemData.ItemType.Helmet => VisSlot.Helmet,
        ItemDrop.ItemData.ItemType.Chest => VisSlot.Chest,
        ItemDrop.ItemData.ItemType.Legs => VisSlot.Legs,
        ItemDrop.ItemData.ItemType.Shoulder => VisSlot.Shoulder,
        ItemDrop.ItemData.ItemType.Utility => VisSlot.Utility,
        _ => VisSlot.HandRight,
    };

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        ZDO zdo = m_nview.GetZDO();
        int index = m_slots.FindIndex(s => s.m_slot == SlotOf(item));
        if (index < 0 || item.m_dropPrefab == null || zdo.GetString(index + "_item") != "") return false;
        user.UnequipItem(item);
        ItemDrop.SaveToZDO(index, item, zdo);
        zdo.Set(index + "_item", item.m_dropPrefab.name);
        user.GetInventory().RemoveOneItem(item);
        return true;
    }

    void Update()
    {
        for (int i = 0; i < m_slots.Count; i++) m_visEquipment.SetItem(m_slots[i].m_slot, m_nview.GetZDO().GetString(i + "_item"));
    }
}

/// <summary>
/// What a character or stand shows in hands and on the back: the items' "attach" models. The owner of a ZNetView
/// publishes the item hashes to its ZDO; other clients show what the ZDO says.
/// </summary>
public class VisEquipment : MonoBehaviour
{
    public string m_rightItem = "", m_leftItem = "", m_rightBackItem = "", m_leftBackItem = "";
    public int m_currentRightItemHash, m_currentLeftItemHash, m_currentRightBackItemHash, m_currentLeftBackItemHash;
    public GameObject m_rightItemInstance, m_leftItemInstance, m_rightBackItemInstance, m_leftBackItemInstance;
    public ZNetView m_nview;

    void Awake() => m_nview = GetComponent<ZNetView>();

    public void SetRightItem(string name) => m_rightItem = name;
    public void SetLeftItem(string name) => m_leftItem = name;
    public void SetRightBackItem(string name) => m_rightBackItem = name;
    public void SetLeftBackItem(string name) => m_leftBackItem = name;

    /// <summary>
    /// Only the two hand and two back slots are handled; Chest, Legs, Helmet, Shoulder and Utility
    /// names are ignored here, while the game's VisEquipment shows those too.
    /// </summary>
    public void SetItem(VisSlot slot, string name)
    {
        if (slot == VisSlot.HandRight) SetRightItem(name);
        else if (slot == VisSlot.HandLeft) SetLeftItem(name);
        else if (slot == VisSlot.BackRight) SetRightBackItem(name);
        else if (slot == VisSlot.BackLeft) SetLeftBackItem(name);
    }

    void Update() => UpdateEquipmentVisuals();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEquipmentVisuals()
    {
        Attach(ref m_currentRightItemHash, ref m_rightItemInstance, Hash(m_rightItem, "RightItem"));
        Attach(ref m_currentLeftItemHash, ref m_leftItemInstance, Hash(m_leftItem, "LeftItem"));
        Attach(ref m_currentRightBackItemHash, ref m_rightBackItemInstance, Hash(m_rightBackItem, "RightBackItem"));
        Attach(ref m_currentLeftBackItemHash, ref m_leftBackItemInstance, Hash(m_leftBackItem, "LeftBackItem"));
    }

    int Hash(string name, string key)
    {
        int hash = string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();
        ZDO zdo = m_nview ? m_nview.GetZDO() : null;
        if (zdo == null) return hash;
        if (m_nview.IsOwner()) zdo.Set(key, hash);
        else hash = zdo.GetInt(key);
        return hash;
    }

    void Attach(ref int current, ref GameObject instance, int hash)
    {
        if (current == hash) return;
        current = hash;
        if (instance) Destroy(instance);
        GameObject prefab = hash == 0 ? null : ObjectDB.instance.GetItemPrefab(hash);
        GameObject attach = prefab ? ItemStand.GetAttachPrefab(prefab) : null;
        instance = attach ? Instantiate(attach, transform) : null;
    }
}
