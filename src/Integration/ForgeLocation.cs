/*
 * Registers a forge location built from a bundled prefab whose named anchor transforms are
 * replaced with objects taken from the vanilla AncientUpgradeStation ruin and from the scene's
 * prefabs. A Harmony prefix on ZoneSystem.SetupLocations runs AddLocation once per session.
 * AddLocation loads the ruin, clones the bundle and fills its anchors through FillAnchors; it then
 * either destroys the clone or hands it to LocationManager with Black Forest placement rules. On a
 * host, PlanInExistingWorld generates sites for the location in an already existing world through
 * a coroutine. A postfix on Minimap.Start adds the location's map icon.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ForgeOfEnchantment.Core.Catalogs;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Integration;

/// <summary>
/// The forge location: a copy of the bundle's location prefab, registered for the Black Forest. Its
/// anchors are filled from the vanilla upgrade station ruin (AncientUpgradeStation): the forge station,
/// hunter statues, forge stands under statue anchors, and vanilla decor named by prefab.
/// </summary>
public static class ForgeLocation
{
    public const string LocationName = "foe_forge_location";
    public const string VanillaLocationName = "AncientUpgradeStation";
    public const string HunterPrefix = "foe_hunter_";
    public const string StationAnchor = "anchor_station";
    public const string HunterAnchorPrefix = "anchor_hunter_";
    public const string VanillaAnchorPrefix = "anchor_vanilla_";
    public const string StandAnchorPrefix = "anchor_stand_";
    public const string StandPrefix = "foe_stand_";
    /// <summary>
    /// Keyed by the vanilla statue name with its copy suffix stripped, so every hunter anchor that
    /// names the same statue gets the same registered clone instead of registering it again.
    /// </summary>
    static readonly Dictionary<string, GameObject> s_hunterClones = new();

    /// <summary>
    /// The location is registered on the first SetupLocations of the session only.
    /// </summary>
    static bool _attempted;

    [HarmonyPatch(typeof(ZoneSystem), "SetupLocations")]
    static class SetupLocationsPatch
    {
        /// <summary>
        /// Runs ahead of other prefixes on SetupLocations, so the entry exists before the rest of
        /// that method runs.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        static void Prefix()
        {
            if (_attempted) return;
            // The flag is set before the attempt, so a throwing AddLocation is logged once and
            // never retried on later SetupLocations calls.
            _attempted = true;
            try { AddLocation(); }
            catch (System.Exception ex) { Plugin.Log.LogError($"Forge location could not be registered; the world loads without it: {ex}"); }
        }
    }

    static void AddLocation()
    {
        ZoneSystem.ZoneLocation ruin = VanillaLocation(VanillaLocationName);
        GameObject bundle = ForgeAssets.Location;
        // Each of the three is needed further on: the bundle is cloned, and the ruin supplies the
        // station, the statues and the moss material.
        if (bundle == null || ruin == null || !ruin.m_prefab.IsValid)
        {
            Plugin.Log.LogError($"Forge location needs the '{LocationName}' bundle and vanilla '{VanillaLocationName}'; no forge location.");
            return;
        }
        // The ruin prefab is loaded first so that Asset can be read from the reference on the next
        // line.
        ruin.m_prefab.Load();
        GameObject ruinParent = ruin.m_prefab.Asset;
        // The moss material has to reach HunterLook before FillAnchors, because every statue and
        // stand clone made there is dressed through HunterLook.Apply.
        HunterLook.UseMoss(RuneStoneMaterial(ruinParent));
        GameObject location = M2Core.Content.Prefabs.Clone(bundle, LocationName);
        location.name = LocationName;
        VanillaReferences.Resolve(location, ruinParent);
        // A location without a filled station anchor is thrown away, so nothing is registered with
        // LocationManager.
        if (!FillAnchors(location, ruinParent)) { Object.Destroy(location); return; }

        LocationManager.Location entry = new(location);
        entry.Biome = Heightmap.Biome.BlackForest;
        entry.SpawnArea = Heightmap.BiomeArea.Median;
        // Up to ten candidate sites are planned, and Unique makes them one location; PlanRoutine
        // reports that the first site someone enters becomes the forge and the others vanish.
        entry.Count = 10;
        entry.Unique = true;
        entry.SpawnDistance = new LocationManager.Range(1500f, 0f);
        entry.Prioritize = true;
        entry.GroupName = LocationName;
        entry.SpawnAltitude = new LocationManager.Range(1f, 1000f);
        entry.HeightDelta = new LocationManager.Range(0f, 3f);
        // The range runs from zero to float.MaxValue, so forest density never rules a site out.
        entry.ForestThreshold = new LocationManager.Range(0f, float.MaxValue);
        entry.Rotation = LocationManager.Rotation.Random;
        entry.ShowMapIcon = LocationManager.ShowIcon.Explored;
        entry.ClearArea = location.GetComponent<Location>().m_clearArea;
        Plugin.Log.LogInfo($"Forge location registered.");
    }

    /// <summary>On the host: plans the location in the unexplored areas of an existing world.</summary>
    public static void PlanInExistingWorld(System.Action<string> report)
    {
        ZoneSystem zoneSystem = ZoneSystem.instance;
        // Location generation belongs to the server, so clients get a message and nothing else
        // happens.
        if (zoneSystem == null || ZNet.instance == null || !ZNet.instance.IsServer())
        {
            report("Only the host or server can plan the forge.");
            return;
        }

        ZoneSystem.ZoneLocation location = zoneSystem.GetLocation(LocationName);
        if (location == null || !location.m_enable)
        {
            report("The forge location is not registered in this world.");
            return;
        }

        // Searching from the world origin finds any existing instance, planned or placed, and
        // m_placed tells the two apart in the report.
        if (zoneSystem.FindClosestLocation(LocationName, Vector3.zero, out ZoneSystem.LocationInstance existing))
        {
            report(string.Format("This world already has a forge at {0:F0} ({1}).", existing.m_position, existing.m_placed ? "standing" : "planned, not yet explored"));
            return;
        }

        report("Planning the forge in an unexplored Black Forest area…");
        // Generation runs as a coroutine on the ZoneSystem, so report is called again later, when
        // the coroutine ends.
        zoneSystem.StartCoroutine(PlanRoutine(zoneSystem, location, report));
    }

    static IEnumerator PlanRoutine(ZoneSystem zoneSystem, ZoneSystem.ZoneLocation location, System.Action<string> report)
    {
        // After the time-sliced generation finishes, the second search tells whether any site met
        // the location's conditions.
        yield return zoneSystem.GenerateLocationsTimeSliced(location, Stopwatch.StartNew(), new ZPackage());
        if (zoneSystem.FindClosestLocation(LocationName, Vector3.zero, out ZoneSystem.LocationInstance planned))
        {
            Plugin.Log.LogInfo(string.Format("Forge planned; candidate site closest to the world's center at {0:F0}.", planned.m_position));
            report(string.Format("Forge planned at up to {0} candidate sites (closest to the center: {1:F0}); ", location.m_quantity, planned.m_position) + "the first one someone enters becomes the forge, the others vanish.");
            yield break;
        }

        report("No unexplored Black Forest area meets the forge's conditions; the forge could not be planned.");
    }

    static ZoneSystem.ZoneLocation VanillaLocation(string name)
    {
        // The first valid entry whose prefab name matches wins, across all location lists.
        foreach (LocationList list in LocationList.GetAllLocationLists())
            foreach (ZoneSystem.ZoneLocation entry in list.m_locations)
                if (entry.m_prefab.IsValid && entry.m_prefab.name == name) return entry;
        return null;
    }

    /// <summary>Fills the location's anchors: the forge station, hunter statues (forge stands where a stand
    /// anchor sits under them) and vanilla decor. Without a station anchor the location is rejected.</summary>
    static bool FillAnchors(GameObject container, GameObject ruin)
    {
        if (ForgeStation.Prefab == null)
        {
            CraftingStation vanilla = ruin.GetComponentInChildren<CraftingStation>(true);
            // The forge station prefab is made lazily from the ruin's first CraftingStation,
            // inactive ones included, when nothing has created it yet.
            if (vanilla != null) ForgeStation.CreateFrom(vanilla.gameObject);
        }
        if (ForgeStation.Prefab == null) { Plugin.Log.LogError("Forge station prefab is not available; cannot place it in the location."); return false; }
        bool anchorFilled = false;
        int standsFilled = 0;

        // The array is a snapshot taken before any anchor changes. Place destroys anchors
        // immediately and StandClone moves stand anchors into clones, so later entries can be
        // destroyed or no longer under the container; the next two checks skip them.
        foreach (Transform anchor in container.GetComponentsInChildren<Transform>(true))
        {
            if (anchor == null || anchor == container.transform) continue;
            if (!anchor.IsChildOf(container.transform)) continue;
            // The parent statue anchor, which the depth-first walk visits first, handles a stand
            // anchor. A stand anchor reached here only gets a warning if no statue anchor sits
            // above it.
            if (anchor.name.StartsWith(StandAnchorPrefix, System.StringComparison.Ordinal))
            {
                if (anchor.parent == null || !anchor.parent.name.StartsWith(HunterAnchorPrefix, System.StringComparison.Ordinal))
                    Plugin.Log.LogWarning($"Forge location: stand anchor '{anchor.name}' is no child of a statue anchor ('{HunterAnchorPrefix}<Prefab>'); the stand is missing.");
                continue;
            }
            if (anchor.name.StartsWith(HunterAnchorPrefix, System.StringComparison.Ordinal))
            {
                // For example, an anchor named "anchor_hunter_StatueA (1)" yields "StatueA".
                string vanillaName = WithoutCopySuffix(anchor.name[HunterAnchorPrefix.Length..]);
                Transform stand = StandChild(anchor);
                GameObject clone = stand != null ? StandClone(vanillaName, stand, ruin) : null;
                // A stand that cannot be built falls back to a plain hunter statue on the same
                // anchor, and only stands that were actually built are counted.
                if (clone != null) standsFilled++;
                else clone = HunterClone(vanillaName, ruin);
                if (clone != null) Place(anchor, clone);
                continue;
            }
            // Apart from statue anchors, an anchor with children is treated as a grouping node and
            // left in place; only leaf anchors are filled.
            if (anchor.childCount > 0) continue;
            if (anchor.name == StationAnchor)
            {
                Place(anchor, ForgeStation.Prefab);
                anchorFilled = true;
            }
            else if (anchor.name.StartsWith(VanillaAnchorPrefix, System.StringComparison.Ordinal))
            {
                GameObject decor = VanillaDecor(anchor.name);
                if (decor != null) Place(anchor, decor);
            }
        }
        // Only stands created in this pass are compared with the catalog's total, so a catalog
        // with more stands than stand anchors only produces a warning.
        int total = ForgeCatalog.Current.Stands.Count;
        if (standsFilled < total)
            Plugin.Log.LogWarning($"Forge location: {standsFilled} of {total} forge stands have an anchor ('{StandAnchorPrefix}<Trophy>'); the forge works without the others.");
        if (!anchorFilled) Plugin.Log.LogError($"Forge location has no '{StationAnchor}' anchor.");
        return anchorFilled;
    }

    /// <summary>The material of the ruin's rune stone, used for the moss on the stones.</summary>
    static Material RuneStoneMaterial(GameObject ruin)
    {
        RuneStone runeStone = ruin.GetComponentInChildren<RuneStone>(true);
        Renderer renderer = runeStone != null ? runeStone.GetComponentInChildren<Renderer>(true) : null;
        if (renderer == null) Plugin.Log.LogWarning("Forge location: no rune stone in the vanilla ruin — no moss on the stones.");
        return renderer != null ? renderer.sharedMaterial : null;
    }

    /// <summary>
    /// The instance takes the anchor's parent, local transform and sibling index, so it lands
    /// exactly where the anchor was in the hierarchy.
    /// </summary>
    static void Place(Transform anchor, GameObject prefab)
    {
        GameObject instance = Object.Instantiate(prefab, anchor.parent);
        instance.name = prefab.name;
        instance.transform.localPosition = anchor.localPosition;
        instance.transform.localRotation = anchor.localRotation;
        instance.transform.localScale = anchor.localScale;
        instance.transform.SetSiblingIndex(anchor.GetSiblingIndex());
        // DestroyImmediate removes the anchor at once, so the prefab copy keeps no leftover
        // anchors, and later loop entries for it and its children read as destroyed.
        Object.DestroyImmediate(anchor.gameObject);
    }

    static string WithoutCopySuffix(string name)
    {
        // This strips a duplicate suffix such as " (2)", so "StatueA (2)" becomes "StatueA"; a
        // name without " (" comes back unchanged.
        int at = name.IndexOf(" (", System.StringComparison.Ordinal);
        return at >= 0 ? name[..at] : name;
    }

    /// <summary>The vanilla prefab a decor anchor names.</summary>
    static GameObject VanillaDecor(string anchorName)
    {
        string vanillaName = WithoutCopySuffix(anchorName[VanillaAnchorPrefix.Length..]);
        GameObject decor = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(vanillaName) : null;
        if (decor == null) Plugin.Log.LogWarning($"Forge location: no vanilla prefab '{vanillaName}' for anchor '{anchorName}'.");
        return decor;
    }

    /// <summary>
    /// A vanilla statue cloned as a hunter statue and registered as a prefab; anchors naming the same
    /// statue share one clone.
    /// </summary>
    static GameObject HunterClone(string vanillaName, GameObject ruin)
    {
        // A cached clone is returned as it is; it was registered when it was first made.
        if (s_hunterClones.TryGetValue(vanillaName, out GameObject cached)) return cached;
        GameObject vanilla = VanillaPart(vanillaName, ruin);
        if (vanilla == null) { Plugin.Log.LogError($"Forge location: vanilla prefab '{vanillaName}' not found; its anchor stays empty."); return null; }
        GameObject clone = HunterLookClone(HunterPrefix + vanillaName, vanilla);
        if (clone == null) return null;
        Register(clone);
        s_hunterClones[vanillaName] = clone;
        return clone;
    }

    /// <summary>A forge stand's anchor under a statue anchor.</summary>
    static Transform StandChild(Transform statueAnchor)
    {
        foreach (Transform child in statueAnchor)
            if (child.name.StartsWith(StandAnchorPrefix, System.StringComparison.Ordinal)) return child;
        return null;
    }

    /// <summary>
    /// A vanilla statue cloned and dressed as a forge stand (ForgeStand). A stand anchor without a
    /// catalog entry for its trophy yields nothing, and the statue is placed plain.
    /// </summary>
    static GameObject StandClone(string vanillaName, Transform standAnchor, GameObject ruin)
    {
        // For example, "anchor_stand_TrophyX" looks up the stand whose trophy is "TrophyX".
        string trophy = WithoutCopySuffix(standAnchor.name[StandAnchorPrefix.Length..]);
        ForgeStandDefinition stand = ForgeCatalog.Current.FindStandByTrophy(trophy);
        if (stand == null) { Plugin.Log.LogWarning($"Forge location: no forge stand takes '{trophy}' (anchor '{standAnchor.name}')."); return null; }
        GameObject vanilla = VanillaPart(vanillaName, ruin);
        if (vanilla == null) { Plugin.Log.LogError($"Forge location: vanilla prefab '{vanillaName}' not found; the stand '{stand.Id}' is missing."); return null; }
        GameObject clone = HunterLookClone(StandPrefix + stand.Id, vanilla);
        if (clone == null) return null;

        // The anchor rides into the clone and becomes the stand there
        standAnchor.SetParent(clone.transform, false);
        // If the stand cannot be dressed, the clone is destroyed along with the anchor it now
        // holds, and FillAnchors falls back to a plain hunter statue.
        if (!ForgeStand.Create(standAnchor, stand)) { Object.Destroy(clone); return null; }
        Register(clone);
        return clone;
    }

    /// <summary>The vanilla prefab of that name, else the ruin's part of that name.</summary>
    static GameObject VanillaPart(string vanillaName, GameObject ruin)
    {
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(vanillaName) : null;
        // A scene prefab of that name is preferred; otherwise the first matching child of the ruin
        // is found depth-first.
        return prefab != null ? prefab : Utils.FindChild(ruin.transform, vanillaName, Utils.IterativeSearchType.DepthFirst)?.gameObject;
    }

    /// <summary>Registers the clone as a prefab.</summary>
    static void Register(GameObject clone) => M2Core.Content.Prefabs.Register(clone);

    /// <summary>A clone under an explicit name, dressed by HunterLook.</summary>
    static GameObject HunterLookClone(string name, GameObject vanilla)
    {
        GameObject clone = M2Core.Content.Prefabs.Clone(vanilla, name);
        if (clone != null) HunterLook.Apply(clone);
        return clone;
    }

    /// <summary>Adds the location's minimap icon once: the bundle's, else the vanilla upgrade station's.</summary>
    static void AddMapIcon()
    {
        Minimap instance = Minimap.instance;
        if (instance == null) return;
        // A LocationName entry already on the list means the icon was added on an earlier
        // Minimap.Start, so nothing is added twice.
        foreach (Minimap.LocationSpriteData existing in instance.m_locationIcons)
            if (existing.m_name == LocationName) return;
        if (ForgeAssets.MapIcon != null)
        {
            instance.m_locationIcons.Add(new Minimap.LocationSpriteData { m_name = LocationName, m_icon = ForgeAssets.MapIcon });
            return;
        }
        // No icon from the bundle: the vanilla upgrade station's pin stands in, when it has one
        foreach (Minimap.LocationSpriteData existing in instance.m_locationIcons)
        {
            if (existing.m_name != VanillaLocationName) continue;
            // This reuses the vanilla station's sprite under the forge's name and stops at the
            // first match.
            instance.m_locationIcons.Add(new Minimap.LocationSpriteData { m_name = LocationName, m_icon = existing.m_icon });
            return;
        }
        Plugin.Log.LogWarning($"No minimap icon registered for '{VanillaLocationName}'; the forge gets no map pin.");
    }

    [HarmonyPatch(typeof(Minimap), "Start")]
    static class MinimapStartPatch
    {
        /// <summary>
        /// The icon list belongs to the Minimap instance, so it is filled each time a Minimap
        /// starts.
        /// </summary>
        static void Postfix() => AddMapIcon();
    }
}
