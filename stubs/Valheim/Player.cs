// Stand-in for the game: the local player in build mode, placing pieces with the ghost and paying for them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// The host sets <see cref="m_aimPoint"/> to the ground point the player looks at; each frame the
/// ghost follows it and the place button puts the selected piece down there.
/// </summary>
public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>The X and Z the player aims at, or null when aiming at nothing.</summary>
    public Vector3? m_aimPoint;
    public int m_placeRayMask;

    public PieceTable m_buildPieces;
    public ItemDrop.ItemData m_rightItem;
    public GameObject m_placementGhost;
    public int m_placeRotation;
    /// <summary>Starts before any game time, so a click on the first frame is not taken as used.</summary>
    public float m_lastToolUseTime = -1f;
    public float m_placePressedTime;
    public float m_scrollAmountThreshold = 0.1f;
    public bool m_noPlacementCost;
    public int m_buildRemoveDebt;
    public float m_deepSnowBuildHeight = 0.5f;

    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    /// <summary>Stamina regained per second.</summary>
    public float m_staminaRegen = 6f;
    public readonly Dictionary<Skills.SkillType, float> m_skillRaises = new Dictionary<Skills.SkillType, float>();

    private readonly Inventory _inventory = new Inventory();
    private Piece _ghostSource;

    private void Awake()
    {
        m_localPlayer = this;
        m_placeRayMask = LayerMask.GetMask("terrain");
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        UpdatePlacement(TakeInput(), dt);
        m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * dt);
    }

    public bool InPlaceMode()
    {
        return m_buildPieces != null;
    }

    public Piece GetSelectedPiece()
    {
        return m_buildPieces != null ? m_buildPieces.m_selectedPiece : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        return !Hud.InRadial() && !Hud.IsPieceSelectionVisible();
    }

    public ItemDrop.ItemData GetRightItem()
    {
        return m_rightItem;
    }

    public Inventory GetInventory()
    {
        return _inventory;
    }

    /// <summary>
    /// Moves the ghost, turns it on the mouse wheel and places the piece on the place button; the
    /// game pays for the one piece when TryPlacePiece says it placed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacement(bool takeInput, float dt)
    {
        if (!InPlaceMode())
        {
            if (m_placementGhost != null)
            {
                m_placementGhost.SetActive(false);
            }
            return;
        }
        UpdatePlacementGhost();
        if (!takeInput)
        {
            return;
        }
        float scroll = ZInput.GetMouseScrollWheel();
        if (scroll != 0f)
        {
            m_placeRotation += scroll > 0f ? 1 : -1;
        }
        // A tool use stamped with this very moment means the click was already taken this frame.
        if ((!ZInput.GetButtonDown("Attack") && !ZInput.GetButtonDown("JoyPlace")) || m_lastToolUseTime == Time.time)
        {
            return;
        }
        m_placePressedTime = Time.time;
        Piece piece = GetSelectedPiece();
        ItemDrop.ItemData tool = GetRightItem();
        float stamina = GetBuildStamina();
        // Without the stamina or with a broken tool the click does nothing.
        if (piece == null || tool == null || !HaveStamina(stamina) ||
            tool.m_shared.m_useDurability && tool.m_durability <= 0f)
        {
            return;
        }
        if (!TryPlacePiece(piece))
        {
            return;
        }
        m_lastToolUseTime = Time.time;
        if (!m_noPlacementCost)
        {
            ConsumeResources(piece.m_resources, 0);
        }
        UseStamina(stamina);
        if (tool.m_shared.m_useDurability)
        {
            tool.m_durability -= GetPlaceDurability(tool) * Game.m_durabilityRate;
        }
    }

    /// <summary>
    /// The ghost is a copy of the selected piece with its colliders off, standing on the ground
    /// straight below the aim point; it hides where no ground is found.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacementGhost()
    {
        Piece piece = GetSelectedPiece();
        if (_ghostSource != piece || (piece != null && m_placementGhost == null))
        {
            if (m_placementGhost != null)
            {
                Destroy(m_placementGhost);
            }
            m_placementGhost = null;
            _ghostSource = piece;
            if (piece != null)
            {
                m_placementGhost = Instantiate(piece.gameObject);
                m_placementGhost.name = piece.gameObject.name;
                foreach (Collider collider in m_placementGhost.GetComponentsInChildren<Collider>(true))
                {
                    collider.enabled = false;
                }
            }
        }
        if (m_placementGhost == null)
        {
            return;
        }
        RaycastHit hit = default;
        bool found = m_aimPoint.HasValue && Physics.Raycast(
            new Vector3(m_aimPoint.Value.x, 6000f, m_aimPoint.Value.z), Vector3.down, out hit, 10000f, m_placeRayMask);
        m_placementGhost.SetActive(found);
        if (found)
        {
            m_placementGhost.transform.position = hit.point;
            m_placementGhost.transform.rotation = Quaternion.Euler(0f, 22.5f * m_placeRotation, 0f);
        }
    }

    /// <summary>Places one piece at the ghost when the player has its resources and the spot allows it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Piece piece)
    {
        if (piece == null || m_placementGhost == null || !m_placementGhost.activeSelf)
        {
            return false;
        }
        if (!m_noPlacementCost && !HaveRequirements(piece))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return false;
        }
        Vector3 pos = m_placementGhost.transform.position;
        if (!CanPlace(piece, pos))
        {
            Message(MessageHud.MessageType.Center, "$msg_invalidplacement");
            return false;
        }
        PlacePiece(piece, pos, m_placementGhost.transform.rotation, true, false);
        return true;
    }

    /// <summary>Puts an active copy of the piece into the world; nothing is checked or paid here.</summary>
    public GameObject PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack, bool cheated)
    {
        GameObject placed = Instantiate(piece.gameObject, pos, rot);
        placed.name = piece.gameObject.name;
        placed.SetActive(true);
        return placed;
    }

    private static bool CanPlace(Piece piece, Vector3 pos)
    {
        if (Location.IsInsideNoBuildLocation(pos) || !PrivateArea.CheckAccess(pos, 0f, true, false))
        {
            return false;
        }
        Plant plant = piece.GetComponent<Plant>();
        Heightmap heightmap = Heightmap.FindHeightmap(pos);
        if ((piece.m_cultivatedGroundOnly || (plant != null && plant.m_needCultivatedGround)) &&
            (heightmap == null || !heightmap.IsCultivated(pos)))
        {
            return false;
        }
        if (plant == null || plant.m_growRadius <= 0f)
        {
            return true;
        }
        // A plant needs its grow radius free of other pieces and healthy plants.
        foreach (Collider collider in Physics.OverlapSphere(pos, plant.m_growRadius, LayerMask.GetMask("piece", "piece_nonsolid")))
        {
            Plant other = collider.GetComponent<Plant>();
            if (other == null || other.GetStatus() == Plant.Status.Healthy)
            {
                return false;
            }
        }
        return true;
    }

    public bool HaveRequirements(Piece piece)
    {
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req.m_resItem != null &&
                _inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(0))
            {
                return false;
            }
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements)
        {
            if (req.m_resItem != null)
            {
                _inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel) * multiplier);
            }
        }
    }

    /// <summary>Building costs the stamina of the tool's attack.</summary>
    public float GetBuildStamina()
    {
        return m_rightItem != null ? m_rightItem.m_shared.m_attack.m_attackStamina : 0f;
    }

    public float GetPlaceDurability(ItemDrop.ItemData tool)
    {
        return tool.m_shared.m_useDurabilityDrain;
    }

    public float GetStamina()
    {
        return m_stamina;
    }

    public float GetMaxStamina()
    {
        return m_maxStamina;
    }

    public bool HaveStamina(float amount = 0f)
    {
        return m_stamina >= amount;
    }

    public void UseStamina(float v)
    {
        m_stamina = Mathf.Max(0f, m_stamina - v);
    }

    /// <summary>Free placement is the game's no-cost cheat.</summary>
    public bool NoCostCheat()
    {
        return m_noPlacementCost;
    }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        m_skillRaises.TryGetValue(skill, out float raised);
        m_skillRaises[skill] = raised + value;
    }

    /// <summary>Prints "[Center] text" or "[TopLeft] text", with the game's $ tokens translated.</summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        Console.Out.WriteLine("[" + type + "] " + Localization.instance.Localize(msg));
    }
}

/// <summary>
/// Takes the player's movement input; a delay set after a menu choice keeps the same press from
/// reaching it.
/// </summary>
public class PlayerController : MonoBehaviour
{
    private static float s_takeInputAfter;

    public static void SetTakeInputDelay(float delay)
    {
        s_takeInputAfter = Time.time + delay;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        return Time.time >= s_takeInputAfter;
    }
}
