// Stand-in for the game: buildable pieces, plants, vines, the tool's piece table and effect lists.
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public Requirement[] m_resources = new Requirement[0];
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_vegetationGroundOnly;
    public bool m_noInWater;
    public bool m_allowedInDeepSnow;
    public Heightmap.Biome m_onlyInBiome = Heightmap.Biome.None;
    public EffectList m_placeEffect = new EffectList();

    /// <summary>The world key that makes this piece free to build.</summary>
    public string FreeBuildKey()
    {
        return "NoBuildCost";
    }

    /// <summary>One item the piece costs.</summary>
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;

        /// <summary>Pieces have no quality levels here, so every level costs the same.</summary>
        public int GetAmount(int qualityLevel)
        {
            return m_amount;
        }
    }
}

public class Plant : MonoBehaviour
{
    public enum Status
    {
        Healthy,
        NoSpace,
        NotCultivated,
        WrongBiome
    }

    public float m_growRadius;
    public float m_growRadiusVines;
    public bool m_needCultivatedGround;
    /// <summary>The biomes the plant grows in.</summary>
    public Heightmap.Biome m_biome;
    public bool m_tolerateHeat;
    public bool m_tolerateCold;
    public Status m_status = Status.Healthy;

    public Status GetStatus()
    {
        return m_status;
    }
}

/// <summary>A climbing plant; plants keep their vine grow radius clear of it.</summary>
public class Vine : MonoBehaviour
{
}

/// <summary>What a building tool builds: the selected piece and the skill building trains.</summary>
public class PieceTable
{
    public Piece m_selectedPiece;
    public Skills.SkillType m_skill = Skills.SkillType.None;
}

/// <summary>Effects played on an event; there is no renderer or sound, so it holds nothing.</summary>
public class EffectList
{
}
