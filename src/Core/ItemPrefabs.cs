using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    /// Reading an item prefab's shared data without spawning it - 'GameObject.GetComponent' on the prefab
    /// itself is safe (no Awake/OnEnable), while ZNetScene.GetPrefab would instantiate a live item and leak it
    /// into the world as a physics object.
    public static class ItemPrefabs
    {
        public static UnityEngine.Sprite Icon(string prefab)
        {
            ItemDrop drop = Drop(prefab);
            return drop != null ? drop.m_itemData.GetIcon() : null;
        }

        public static string SharedName(string prefab)
        {
            ItemDrop drop = Drop(prefab);
            // When the prefab cannot be found, the id itself is answered, so a label still shows
            // something.
            return drop != null ? drop.m_itemData.m_shared.m_name : prefab;
        }

        public static string Name(ItemDrop.ItemData item)
        {
            // The drop prefab name comes first. The lookup by shared data is the fallback, and it
            // answers null when ObjectDB is not up or no prefab matches.
            if (item.m_dropPrefab != null) return item.m_dropPrefab.name;
            UnityEngine.GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(item.m_shared) : null;
            return prefab != null ? prefab.name : null;
        }

        private static ItemDrop Drop(string prefab)
        {
            // This answers null before ObjectDB exists and for a null or empty name.
            UnityEngine.GameObject go = ObjectDB.instance != null && !string.IsNullOrEmpty(prefab) ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            return go != null ? go.GetComponent<ItemDrop>() : null;
        }
    }
}
