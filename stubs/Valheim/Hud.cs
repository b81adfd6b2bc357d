// Stand-in for the game's screen: the HUD with its radial menu, key hints, inventory window, messages, camera and cursor.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using Valheim.UI;

/// <summary>The HUD: it holds the radial menu and the config the radial opens with.</summary>
public class Hud : MonoBehaviour
{
    public static Hud instance;

    public RadialBase m_radialMenu;
    public OpenRadialConfig m_config = new OpenRadialConfig();
    /// <summary>Whether the build menu's piece selection is open.</summary>
    public bool m_pieceSelectionVisible;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The frame the radial closes on still counts, so the press that closed it does not reach
    /// the game or open it again in the same frame.
    /// </summary>
    public static bool InRadial()
    {
        RadialBase radial = instance != null ? instance.m_radialMenu : null;
        return radial != null && (radial.IsOpen || radial.ClosedFrame == Time.frameCount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsPieceSelectionVisible()
    {
        return instance != null && instance.m_pieceSelectionVisible;
    }
}

/// <summary>The control hints at the screen's edge; the build hints show while the player builds.</summary>
public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;

    public bool m_keyHintsEnabled = true;
    public GameObject m_buildHints;
    public TMP_Text m_buildRotateKey;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        UpdateHints();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHints()
    {
        Player player = Player.m_localPlayer;
        bool build = m_keyHintsEnabled && player != null && player.InPlaceMode();
        if (m_buildHints != null && m_buildHints.activeSelf != build)
        {
            m_buildHints.SetActive(build);
        }
    }
}

/// <summary>The inventory and crafting window; its recipe name text carries the game's font.</summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public TMP_Text m_recipeName;

    private void Awake()
    {
        instance = this;
    }
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

/// <summary>The camera; each frame it captures the mouse unless a menu wants the cursor.</summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        UpdateMouseCapture();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        if (Hud.InRadial() || Hud.IsPieceSelectionVisible())
        {
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }
        else
        {
            ZCursor.LockState = CursorLockMode.Locked;
            ZCursor.Hide();
        }
    }
}

/// <summary>The mouse cursor's lock and visibility.</summary>
public static class ZCursor
{
    public static CursorLockMode LockState { get; set; }
    public static bool Visible { get; private set; }

    public static void Show()
    {
        Visible = true;
    }

    public static void Hide()
    {
        Visible = false;
    }
}

/// <summary>
/// Per-object material property overrides, such as the red tint of a ghost that cannot be placed.
/// With no renderer, the overrides are only recorded.
/// </summary>
public class MaterialMan
{
    public static MaterialMan instance { get; } = new MaterialMan();

    public readonly Dictionary<GameObject, Dictionary<int, Color>> m_overrides = new Dictionary<GameObject, Dictionary<int, Color>>();

    public void SetValue(GameObject go, int nameId, Color value, bool propagate = false)
    {
        if (!m_overrides.TryGetValue(go, out Dictionary<int, Color> values))
        {
            m_overrides[go] = values = new Dictionary<int, Color>();
        }
        values[nameId] = value;
    }

    public void ResetValue(GameObject go, int nameId)
    {
        if (m_overrides.TryGetValue(go, out Dictionary<int, Color> values))
        {
            values.Remove(nameId);
        }
    }
}
