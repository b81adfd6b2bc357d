// Stand-in for the game: the running game with its player profile, stats and skill types.
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    /// <summary>How fast tools wear, a world setting; 1 is normal.</summary>
    public static float m_durabilityRate = 1f;

    public PlayerProfile m_playerProfile = new PlayerProfile();

    private void Awake()
    {
        instance = this;
    }

    public PlayerProfile GetPlayerProfile()
    {
        return m_playerProfile;
    }

    public void IncrementPlayerStat(PlayerStatType stat, float amount = 1f, bool cheated = false)
    {
        m_playerProfile.IncrementStat(stat, amount, cheated);
    }
}

/// <summary>The player's saved record; cheated actions are not counted.</summary>
public class PlayerProfile
{
    /// <summary>Lets cheated actions count like honest ones.</summary>
    public static bool s_bypassCheatChecks;

    public readonly Dictionary<PlayerStatType, float> m_playerStats = new Dictionary<PlayerStatType, float>();
    public readonly Dictionary<string, float> m_buildPiecesPlaced = new Dictionary<string, float>();

    public void IncrementStat(PlayerStatType stat, float amount, bool cheated)
    {
        if (cheated && !s_bypassCheatChecks)
        {
            return;
        }
        m_playerStats.TryGetValue(stat, out float value);
        m_playerStats[stat] = value + amount;
    }

    public void IncrementStatBuildPiecePlaced(string pieceName, float amount, bool cheated)
    {
        if (cheated && !s_bypassCheatChecks)
        {
            return;
        }
        m_buildPiecesPlaced.TryGetValue(pieceName, out float value);
        m_buildPiecesPlaced[pieceName] = value + amount;
    }
}

public enum PlayerStatType
{
    Builds,
    PiecesBuilt,
    SeedsSown
}

public class Skills
{
    public enum SkillType
    {
        None,
        Farming
    }
}
