using ForgeOfEnchantment.Core;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>The component that marks a station as the forge.</summary>
    public class ForgeStationMarker : MonoBehaviour
    {
    }

    /// <summary>
    /// Builds the forge station prefab from a copy of the stock upgrade station,
    /// so the mesh, the collider, the recipe hook and the anvil fire points are
    /// Valheim's own.
    /// </summary>
    public static class ForgeStation
    {
        public const string PrefabName = "foe_forge";
        public const string VanillaStationPrefab = "UpgradeStation";

        public static GameObject Prefab { get; private set; }

        public static void Register()
        {
            // Creation waits for the vanilla prefabs. CreateFrom is also reached from another
            // hook, so either path may run first.
            M2Core.Content.GameData.VanillaPrefabsReady += CreateFromZNetScene;
        }

        public static bool IsForge(CraftingStation station) =>
            station != null && station.GetComponent<ForgeStationMarker>() != null;

        public static bool IsCurrentStation(Player player) =>
            player != null && IsForge(player.GetCurrentCraftingStation());

        /// <summary>Called from the hook that caught the vanilla objects.</summary>
        public static void CreateFrom(GameObject source)
        {
            // The first successful call wins. Later calls, from either path, change nothing.
            if (Prefab != null || source == null) return;

            Prefab = M2Core.Content.Prefabs.Clone(source, PrefabName);
            // Configuration happens before registration, so the registered prefab already carries
            // the forge settings and marker.
            Configure(Prefab);
            M2Core.Content.Prefabs.Register(Prefab);
            Plugin.Log.LogInfo($"Forge prefab created from '{source.name}'.");
        }

        static void CreateFromZNetScene()
        {
            if (Prefab != null) return;
            GameObject source = M2Core.Content.Prefabs.Find(VanillaStationPrefab);
            if (source == null)
            {
                Plugin.Log.LogDebug("'UpgradeStation' not loaded yet; the forge is created from the location asset instead.");
                return;
            }
            CreateFrom(source);
        }

        static void Configure(GameObject prefab)
        {
            var station = prefab.GetComponent<CraftingStation>();
            if (station == null)
            {
                Plugin.Log.LogError($"'{prefab.name}' has no CraftingStation component.");
                return;
            }
            station.m_name = "$foe_station_name";
            station.m_upgrader = true;
            station.m_hasCraftTab = false;
            station.m_canRepair = false;
            station.m_craftRequireRoof = false;
            station.m_craftRequireFire = false;
            station.m_showBasicRecipies = false;

            // IsForge identifies the forge only by this marker. The check keeps a source that
            // already has one from getting a second.
            if (prefab.GetComponent<ForgeStationMarker>() == null)
                prefab.AddComponent<ForgeStationMarker>();

            HunterLook.Apply(prefab);
            HunterLook.ApplyToStation(prefab);
            UseOwnRaven(prefab);
        }

        /// <summary>
        /// The inherited guide point spends the game's one-time craft cue first.
        /// The forge gets its own book cue without pretending that topic is done.
        /// </summary>
        static void UseOwnRaven(GameObject prefab)
        {
            // Passing true also finds a guide point on an inactive child.
            GuidePoint guide = prefab.GetComponentInChildren<GuidePoint>(true);
            if (guide == null) return;
            // The old text only lends its spawn and priority settings. With none, the defaults are
            // always-spawn and priority 0.
            Raven.RavenText inherited = guide.m_text;
            guide.m_text = new Raven.RavenText
            {
                m_key = "foe_tut_forge",
                m_topic = "$foe_tut_forge_topic",
                m_text = "$foe_tut_forge",
                m_label = "",
                m_munin = false,
                m_isTutorial = true,
                m_alwaysSpawn = inherited != null ? inherited.m_alwaysSpawn : true,
                m_priority = inherited != null ? inherited.m_priority : 0
            };
        }
    }
}
