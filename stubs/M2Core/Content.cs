// Stand-in for M2Core's game content helpers (outside library, small replacement).
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace M2Core.Content
{
    /// <summary>The game's start-up moments; the host raises them in the game's order.</summary>
    public static class GameData
    {
        public static event Action VanillaPrefabsReady;
        public static event Action ObjectDbReady;
        public static void RaiseVanillaPrefabsReady() => VanillaPrefabsReady?.Invoke();
        public static void RaiseObjectDbReady() => ObjectDbReady?.Invoke();
    }

    public static class Prefabs
    {
        static GameObject s_holder;

        /// <summary>A deep copy named name, kept under an inactive holder so it does not show in the world.</summary>
        public static GameObject Clone(GameObject source, string name)
        {
            if (s_holder == null)
            {
                s_holder = new GameObject("M2Core_Prefabs");
                s_holder.SetActive(false);
            }
            GameObject clone = Object.Instantiate(source, s_holder.transform);
            clone.name = name;
            return clone;
        }

        /// <summary>Into ZNetScene's prefabs and, for items, ObjectDB's.</summary>
        public static void Register(GameObject prefab)
        {
            int hash = prefab.name.GetStableHashCode();
            ZNetScene.instance.m_prefabs.Add(prefab);
            ZNetScene.instance.m_namedPrefabs[hash] = prefab;
            if (prefab.GetComponent<ItemDrop>() == null || ObjectDB.instance == null) return;
            ObjectDB.instance.m_items.Add(prefab);
            ObjectDB.instance.m_itemByHash[hash] = prefab;
        }

        public static GameObject Find(string name) =>
            ZNetScene.instance != null && ZNetScene.instance.m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject prefab) ? prefab : null;
    }

    public static class ObjectDbContent
    {
        static readonly List<StatusEffect> s_effects = new();

        static ObjectDbContent() => GameData.ObjectDbReady += Apply;

        /// <summary>Into ObjectDB's status effects, now and whenever ObjectDB is ready.</summary>
        public static void AddStatusEffect(StatusEffect effect)
        {
            s_effects.Add(effect);
            Apply();
        }

        static void Apply()
        {
            if (ObjectDB.instance == null) return;
            foreach (StatusEffect effect in s_effects)
                if (!ObjectDB.instance.m_StatusEffects.Contains(effect)) ObjectDB.instance.m_StatusEffects.Add(effect);
        }
    }
}
