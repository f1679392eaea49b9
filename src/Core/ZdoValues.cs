/*
 * Helpers for ZDO objects: lookups return null when the view or ID is unusable, and setters write
 * only when the stored value differs, reading 0, 0f or "" as the default for a missing key.
 */
using UnityEngine;

namespace ForgeOfEnchantment.Core
{
    public static class ZdoValues
    {
        /// <summary>
        /// Null unless the view reports ownership.
        /// </summary>
        public static ZDO Owned(ZNetView view) => view != null && view.IsValid() && view.IsOwner() ? view.GetZDO() : null;

        public static ZDO Of(ZNetView view) => view != null && view.IsValid() ? view.GetZDO() : null;

        public static ZDO Of(ZDOID id) => id.IsNone() || ZDOMan.instance == null ? null : ZDOMan.instance.GetZDO(id);

        public static void Set(ZDO zdo, string key, int value)
        {
            if (zdo.GetInt(key, 0) != value) zdo.Set(key, value);
        }

        public static void Set(ZDO zdo, string key, float value)
        {
            if (!Mathf.Approximately(zdo.GetFloat(key, 0f), value)) zdo.Set(key, value);
        }

        public static void Set(ZDO zdo, string key, string value)
        {
            if (zdo.GetString(key, "") != value) zdo.Set(key, value);
        }
    }
}
