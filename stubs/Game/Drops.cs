// Stand-in for the game's drops and spawned effects: CharacterDrop, DropTable, EffectList (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Rolls a dying character's loot, fills drop tables and spawns effect prefabs, with only the
/// fields their bodies read.
/// </summary>
public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1, m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer, m_levelMultiplier = true, m_levelMultiplierNotAmount, m_dontScale;
    }

    public List<Drop> m_drops = new List<Drop>();
    public Character m_character;
    public bool m_dropsEnabled = true;

    public void Awake()
    {
        m_character = GetComponent<Character>();
        if (m_character != null) m_character.m_onDeath += OnDeath;
    }

    public void SetDropsEnabled(bool enabled) => m_dropsEnabled = enabled;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        if (m_dropsEnabled) DropItems(GenerateDropList(), transform.position + Vector3.up * 0.75f, 0.5f);
    }

    /// <summary>Rolls each drop: higher levels raise the chance and the amount (2^(level-1)).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> list = new List<KeyValuePair<GameObject, int>>();
        int factor = m_character != null ? Mathf.Max(1, (int)Mathf.Pow(2f, m_character.GetLevel() - 1)) : 1;
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null || Random.value > (drop.m_levelMultiplier ? drop.m_chance * factor : drop.m_chance)) continue;
            int amount = Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
            if (drop.m_levelMultiplier && !drop.m_levelMultiplierNotAmount) amount *= factor;
            if (drop.m_onePerPlayer) amount = ZNet.instance.GetNrOfPlayers();
            if (amount > 0) list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, Mathf.Min(amount, 100)));
        }
        return list;
    }

    /// <summary>Spawns every drop around the centre; each spawned item wakes (ItemDrop.Awake).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea)
    {
        foreach (KeyValuePair<GameObject, int> drop in drops)
            for (int i = 0; i < drop.Value; i++)
            {
                Vector3 offset = Random.insideUnitSphere * dropArea;
                UnityEngine.Object.Instantiate(drop.Key, centerPos + new Vector3(offset.x, 0f, offset.z), Quaternion.identity);
            }
    }
}

[Serializable]
public class DropTable
{
    [Serializable]
    public class DropData
    {
        public GameObject m_item;
        public int m_stackMin = 1, m_stackMax = 1;
    }

    public List<DropData> m_drops = new List<DropData>();
    public float m_dropChance = 1f;

    /// <summary>Each entry once, as a stack of its rolled size.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<GameObject> GetDropList()
    {
        List<GameObject> list = new List<GameObject>();
        if (Random.value > m_dropChance) return list;
        foreach (DropData drop in m_drops)
            for (int n = Random.Range(drop.m_stackMin, drop.m_stackMax + 1); n > 0; n--) list.Add(drop.m_item);
        return list;
    }
}

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true, m_attach;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>
    /// The scale and variant arguments are taken and ignored here, while the game's EffectList
    /// applies them to the effects it creates; owner is ignored as well.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID owner = default)
    {
        List<GameObject> made = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
            if (effect.m_enabled && effect.m_prefab != null)
                made.Add(UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot, effect.m_attach ? baseParent : null));
        return made.ToArray();
    }
}
