using ForgeOfEnchantment.Core;
using M2Core.Content;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// The merge's price needs rarity to exist: every trophy prefab in ObjectDB has its
    /// maximum quality raised, so a trophy can carry a quality above 1.
    /// </summary>
    public static class TrophyPrefabSetup
    {
        public static void Register() => GameData.ObjectDbReady += ApplyToObjectDb;

        static void ApplyToObjectDb()
        {
            // ObjectDB may not exist yet, and then nothing is raised.
            if (ObjectDB.instance == null) return;

            int enabled = 0;

            foreach (GameObject prefab in ObjectDB.instance.m_items)
            {
                if (!SocketRules.IsTrophy(prefab)) continue;

                // Written on the shared item data, so every instance of the prefab allows
                // qualities up to 6.
                prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = RarityRoll.Highest;
                enabled++;
            }

            Plugin.Log.LogDebug($"Trophy rarity enabled on {enabled} prefabs.");
        }
    }
}
