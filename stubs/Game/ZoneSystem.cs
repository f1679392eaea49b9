// Stand-in for the game's ZoneSystem (world locations; minimal, others extend it) and its soft asset reference.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using SoftReferenceableAssets;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public List<ZoneLocation> m_locations = new();

    public Dictionary<Vector2i, LocationInstance> m_locationInstances = new();
    public HashSet<string> m_globalKeys = new();
    public const float c_ZoneSize = 64f;

    void Awake() => instance = this;

    public bool GetGlobalKey(GlobalKeys key) => GetGlobalKey(key.ToString());
    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name.ToLower());
    public void SetGlobalKey(string name) => m_globalKeys.Add(name.ToLower());
    public void RemoveGlobalKey(string name) => m_globalKeys.Remove(name.ToLower());

    public ZoneLocation GetLocation(string name) => m_locations.Find(l => l.m_prefab.IsValid && l.m_prefab.name == name);

    public bool FindClosestLocation(string name, Vector3 point, out LocationInstance closest)
    {
        closest = default;
        float best = float.MaxValue;
        foreach (LocationInstance instance in m_locationInstances.Values)
        {
            float d = Vector3.Distance(instance.m_position, point);
            if (instance.m_location.m_prefab.name != name || d >= best) continue;
            best = d;
            closest = instance;
        }
        return best < float.MaxValue;
    }

    /// <summary>Plans up to m_quantity sites in free zones of the location's biome and distance,
    /// nearest rings first, a ring a frame.</summary>
    public IEnumerator GenerateLocationsTimeSliced(ZoneLocation location, Stopwatch timeSliceStopwatch, ZPackage iterationsPkg)
    {
        // Zones are taken in fixed rings around the origin, not at random per world seed as in the
        // game. The stopwatch and package arguments are ignored here.
        int placed = 0;
        for (int ring = 0; ring < 160 && placed < location.m_quantity; ring++)
        {
            for (int x = -ring; x <= ring; x++)
                for (int y = -ring; y <= ring; y++)
                {
                    if (placed >= location.m_quantity || (System.Math.Abs(x) != ring && System.Math.Abs(y) != ring)) continue;
                    var zone = new Vector2i(x, y);
                    var center = new Vector3(x * c_ZoneSize, 0f, y * c_ZoneSize);
                    float distance = center.magnitude;
                    if (m_locationInstances.ContainsKey(zone) || distance < location.m_minDistance
                        || (location.m_maxDistance > 0f && distance > location.m_maxDistance)
                        || (WorldGenerator.instance.GetBiome(center) & location.m_biome) == 0) continue;
                    m_locationInstances[zone] = new LocationInstance { m_location = location, m_position = center };
                    placed++;
                }
            yield return null;
        }
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    /// <summary>The game's location lists, then the libraries' locations (LocationManager).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLocations()
    {
        m_locations.Clear();
        foreach (LocationList list in LocationList.GetAllLocationLists()) m_locations.AddRange(list.m_locations);
        LocationManager.Location.AddLocations(this);
    }

    public class ZoneLocation
    {
        public bool m_enable = true;
        public string m_name;
        public SoftReference<GameObject> m_prefab;
        public Heightmap.Biome m_biome;
        public int m_quantity;
        public float m_minDistance, m_maxDistance;
    }
}

public enum GlobalKeys { NoCraftCost, NoWorkbench }

namespace SoftReferenceableAssets
{
    /// <summary>An asset held directly: always loaded.</summary>
    public struct SoftReference<T>(T asset) where T : Object
    {
        public T Asset = asset;
        public bool IsValid => Asset != null;
        public string name => Asset.name;
        public void Load() { }
    }
}
