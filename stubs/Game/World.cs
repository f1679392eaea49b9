// Stand-in for the game's world: Game, the wind's and ships' patched members, minimap, biomes, locations, choppable and minable things, sound and trail holders (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;
    public static float m_durabilityRate = 1f;

    void Awake() => instance = this;

    /// <summary>The world session begins (the host has set up the rest already).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    public int ScaleDrops(GameObject drop, int amountMin, int amountMax) => UnityEngine.Random.Range(amountMin, amountMax);
}

public class EnvMan : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetWindDir() => Vector3.forward;
}

public class ShipControlls : MonoBehaviour
{
    public long m_user;
    public long GetUser() => m_user;
}

/// <summary>A ship: only the sailing members the plug-in patches, with plain bodies (nothing sails here).</summary>
public class Ship : MonoBehaviour
{
    public ShipControlls m_shipControlls;
    public List<Player> m_players = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWindAngle() => 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWindAngleFactor() => 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetSailForce(float sailSize, float dt) => Vector3.zero;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSail() { }
}

/// <summary>The map: a grid of explored cells around the world's centre; the local player explores as they go.</summary>
public class Minimap : MonoBehaviour
{
    public class LocationSpriteData
    {
        public string m_name;
        public Sprite m_icon;
    }

    public static Minimap instance;
    public List<LocationSpriteData> m_locationIcons = new();
    public float m_exploreRadius = 100f, m_pixelSize = 64f;
    public int m_textureSize = 256;
    public bool[] m_explored;

    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => m_explored = new bool[m_textureSize * m_textureSize];

    void Update()
    {
        if (Player.m_localPlayer) Explore(Player.m_localPlayer.transform.position, m_exploreRadius);
    }

    /// <summary>Marks the cells within <paramref name="radius"/> of <paramref name="p"/>; true when any was new.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Explore(Vector3 p, float radius)
    {
        int r = Mathf.CeilToInt(radius / m_pixelSize), cx = Mathf.FloorToInt(p.x / m_pixelSize) + m_textureSize / 2, cy = Mathf.FloorToInt(p.z / m_pixelSize) + m_textureSize / 2;
        bool any = false;
        for (int y = Math.Max(0, cy - r); y <= Math.Min(m_textureSize - 1, cy + r); y++)
            for (int x = Math.Max(0, cx - r); x <= Math.Min(m_textureSize - 1, cx + r); x++)
                if (new Vector2(x - cx, y - cy).magnitude * m_pixelSize <= radius && !m_explored[y * m_textureSize + x])
                    any = m_explored[y * m_textureSize + x] = true;
        return any;
    }
}

public class Heightmap : MonoBehaviour
{
    [Flags] public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
    public enum BiomeArea { Median }
}

/// <summary>The stand-in world has one biome everywhere (<see cref="m_biome"/>, set by the host).</summary>
public class WorldGenerator
{
    public static WorldGenerator instance;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    public Heightmap.Biome GetBiome(Vector3 point) => m_biome;
}

public class Location : MonoBehaviour
{
    public bool m_clearArea = true;
}

/// <summary>A set of the game's locations; ZoneSystem gathers all of them.</summary>
public class LocationList : MonoBehaviour
{
    static readonly List<LocationList> s_allLocationLists = new();
    public List<ZoneSystem.ZoneLocation> m_locations = new();

    void Awake() => s_allLocationLists.Add(this);
    void OnDestroy() => s_allLocationLists.Remove(this);
    public static List<LocationList> GetAllLocationLists() => s_allLocationLists;
}

public class RuneStone : MonoBehaviour { }

/// <summary>Something hit until destroyed, then its drops fall. The game's trees, logs, rocks and destructibles work so.</summary>
public class Destructible : MonoBehaviour, IDestructible
{
    public float m_health = 10f;
    public DropTable m_dropWhenDestroyed = new();

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit) => Hit(this, ref m_health, m_dropWhenDestroyed, hit);

    public static void Hit(Component target, ref float health, DropTable drops, HitData hit)
    {
        if (health <= 0f) return;
        health -= hit.GetTotalDamage();
        if (health > 0f) return;
        foreach (GameObject drop in drops.GetDropList()) Instantiate(drop, target.transform.position, Quaternion.identity);
        Destroy(target.gameObject);
    }
}

public class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public DropTable m_dropWhenDestroyed = new();

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit) => Destructible.Hit(this, ref m_health, m_dropWhenDestroyed, hit);
}

public class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 60f;
    public DropTable m_dropWhenDestroyed = new();

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit) => Destructible.Hit(this, ref m_health, m_dropWhenDestroyed, hit);
}

public class MineRock : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public DropTable m_dropItems = new();

    public void Damage(HitData hit) => RPC_Hit(0L, hit, 0);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Hit(long sender, HitData hit, int hitAreaIndex) => Destructible.Hit(this, ref m_health, m_dropItems, hit);
}

public class MineRock5 : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public DropTable m_dropItems = new();

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit) => Destructible.Hit(this, ref m_health, m_dropItems, hit);
}

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_minPitch, m_maxPitch, m_minVol, m_maxVol;
}

public class MeleeWeaponTrail : MonoBehaviour
{
    public Color[] _colors;
}

/// <summary>A rope drawn from its object to a peer's (the harpoon's line).</summary>
public class LineConnect : MonoBehaviour
{
    public ZNetView m_peer;
    public void SetPeer(ZNetView peer) => m_peer = peer;
    public void SetSlack(float slack) { }
}
