// Stand-in for the game: the ground's heightmap and biome, the zone system, and the areas that forbid building.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A square of ground centred on its object, m_width on a side, in one biome. Ground within
/// m_cultivatedHalfSize of the centre on both X and Z is cultivated.
/// </summary>
public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Mountain = 4,
        AshLands = 32,
        DeepNorth = 64
    }

    public float m_width;
    public Biome m_biome;
    public float m_cultivatedHalfSize;
    /// <summary>How grassy uncultivated ground is, 0 to 1; cultivated ground is bare.</summary>
    public float m_vegetation = 1f;

    /// <summary>The active heightmap whose square holds the point, or null.</summary>
    public static Heightmap FindHeightmap(Vector3 point)
    {
        foreach (Heightmap heightmap in Resources.FindObjectsOfTypeAll<Heightmap>())
        {
            if (heightmap.gameObject.activeInHierarchy && heightmap.Within(point, heightmap.m_width * 0.5f))
            {
                return heightmap;
            }
        }
        return null;
    }

    public static Biome FindBiome(Vector3 point)
    {
        Heightmap heightmap = FindHeightmap(point);
        return heightmap != null ? heightmap.m_biome : Biome.None;
    }

    public Biome GetBiome(Vector3 point, float oceanLevel = 0.02f, bool waterAlwaysOcean = false)
    {
        return m_biome;
    }

    public bool IsCultivated(Vector3 worldPos)
    {
        return Within(worldPos, m_cultivatedHalfSize);
    }

    public float GetCultivationMask(Vector3 worldPos)
    {
        return IsCultivated(worldPos) ? 1f : 0f;
    }

    public float GetVegetationMask(Vector3 worldPos)
    {
        return IsCultivated(worldPos) ? 0f : m_vegetation;
    }

    private bool Within(Vector3 point, float halfSize)
    {
        Vector3 centre = transform.position;
        return Mathf.Abs(point.x - centre.x) <= halfSize && Mathf.Abs(point.z - centre.z) <= halfSize;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public int m_terrainRayMask;
    public float m_waterLevel;
    /// <summary>World keys that are set, such as the one that makes building free.</summary>
    public readonly List<string> m_globalKeys = new List<string>();

    private void Awake()
    {
        instance = this;
        m_terrainRayMask = LayerMask.GetMask("terrain");
    }

    public bool GetGlobalKey(string name)
    {
        return m_globalKeys.Contains(name);
    }
}

/// <summary>A place in the world; one with m_noBuild forbids building within its radius.</summary>
public class Location : MonoBehaviour
{
    public bool m_noBuild = true;
    public float m_exteriorRadius = 10f;

    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        foreach (Location location in Resources.FindObjectsOfTypeAll<Location>())
        {
            if (location.m_noBuild && location.gameObject.activeInHierarchy &&
                Vector3.Distance(location.transform.position, point) < location.m_exteriorRadius)
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>A ward: nobody but its owner may build within its radius.</summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 32f;

    /// <summary>False when the point, widened by radius, lies in an active ward.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        foreach (PrivateArea area in Resources.FindObjectsOfTypeAll<PrivateArea>())
        {
            if (area.gameObject.activeInHierarchy &&
                Vector3.Distance(area.transform.position, point) < area.m_radius + radius)
            {
                return false;
            }
        }
        return true;
    }
}

/// <summary>A shield dome; inside it plants bear heat and cold.</summary>
public class ShieldGenerator : MonoBehaviour
{
    public float m_radius = 10f;

    public static bool IsInsideShield(Vector3 point)
    {
        foreach (ShieldGenerator shield in Resources.FindObjectsOfTypeAll<ShieldGenerator>())
        {
            if (shield.gameObject.activeInHierarchy && Vector3.Distance(shield.transform.position, point) < shield.m_radius)
            {
                return true;
            }
        }
        return false;
    }
}
