// Stand-in for the LocationManager library (custom locations registered into ZoneSystem; small replacement).
using System.Collections.Generic;
using SoftReferenceableAssets;
using UnityEngine;

namespace LocationManager
{
    public enum Rotation { Random }

    public enum ShowIcon { Explored }

    public struct Range(float min, float max)
    {
        public float min = min, max = max;
    }

    /// <summary>A location prefab and where the world places it.</summary>
    public class Location
    {
        public static bool ConfigurationEnabled;
        static readonly List<Location> s_all = new();
        public GameObject Prefab;
        public Heightmap.Biome Biome;
        public Heightmap.BiomeArea SpawnArea;
        public int Count;
        public bool Unique, Prioritize, ClearArea;
        public Range SpawnDistance, SpawnAltitude, HeightDelta, ForestThreshold;
        public string GroupName;
        public Rotation Rotation;
        public ShowIcon ShowMapIcon;

        public Location(GameObject prefab)
        {
            Prefab = prefab;
            s_all.Add(this);
        }

        /// <summary>Called by ZoneSystem.SetupLocations: every location into zoneSystem.m_locations.</summary>
        public static void AddLocations(ZoneSystem zoneSystem)
        {
            // Only the prefab, biome, count and spawn distance reach the ZoneLocation. The other
            // settings on this class have no effect in this stub.
            foreach (Location l in s_all)
                zoneSystem.m_locations.Add(new ZoneSystem.ZoneLocation
                {
                    m_prefab = new SoftReference<GameObject>(l.Prefab), m_biome = l.Biome,
                    m_quantity = l.Count, m_minDistance = l.SpawnDistance.min, m_maxDistance = l.SpawnDistance.max,
                });
        }
    }
}
