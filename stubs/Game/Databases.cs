// Stand-in for the game's registries and helpers: ObjectDB, ZNetScene, Utils, StringExtensionMethods, CheatUtils, PlayerProfile (game, not rebuilt).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers prefabs by name hash so they can be found by name, and offers small helpers for names,
/// child search and hashing.
/// </summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out GameObject item) ? item : null;
    public GameObject GetItemPrefab(ItemDrop.ItemData.SharedData shared) => m_items.Find(i => i.GetComponent<ItemDrop>().m_itemData.m_shared == shared);
    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(r => r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(se => se.NameHash() == nameHash);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
    /// <summary>
    /// Destroys only the local object. The game's ZNetScene also releases the object's ZDO and
    /// destroys it when this peer owns it.
    /// </summary>
    public void Destroy(GameObject go) => Object.Destroy(go);
}

public static class Utils
{
    public enum IterativeSearchType { BreadthFirst, DepthFirst }

    /// <summary>The prefab's name: an instance's name without its "(Clone)" suffix.</summary>
    public static string GetPrefabName(GameObject go)
    {
        int i = go.name.IndexOf('(');
        return i < 0 ? go.name : go.name.Substring(0, i).TrimEnd();
    }

    public static Transform FindChild(Transform parent, string name, IterativeSearchType searchType = IterativeSearchType.BreadthFirst)
    {
        List<Transform> open = new List<Transform> { parent };
        while (open.Count > 0)
        {
            Transform t = open[0];
            open.RemoveAt(0);
            if (t != parent && t.name == name) return t;
            int at = searchType == IterativeSearchType.DepthFirst ? 0 : open.Count;
            for (int i = t.childCount - 1; i >= 0; i--) open.Insert(at, t.GetChild(i));
        }
        return null;
    }
}

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every run and machine (djb2 with xor).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            // These hashes differ from the game's, which mixes even and odd characters in two
            // running hashes.
            int hash = 5381;
            foreach (char c in str) hash = hash * 33 ^ c;
            return hash;
        }
    }
}

public static class CheatUtils
{
    public static bool IsCheated(ZDO zdo) => zdo.GetInt("cheated") != 0;
}

public static class PlayerProfile
{
    public static bool s_bypassCheatChecks;
}
