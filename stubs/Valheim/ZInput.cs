// Stand-in for the game's input: a plain per-frame input state that the host sets and clears.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The host presses keys and buttons and turns the wheel during a frame, and calls
/// <see cref="EndFrame"/> when the frame is over, so every press lasts exactly one frame.
/// </summary>
public static class ZInput
{
    private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
    private static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
    private static readonly HashSet<string> s_buttonsDown = new HashSet<string>();
    private static float s_scroll;

    public static void PressKey(KeyCode key)
    {
        s_keysDown.Add(key);
    }

    public static void ReleaseKey(KeyCode key)
    {
        s_keysUp.Add(key);
    }

    /// <summary>Presses a named button, such as "Attack" for the place button.</summary>
    public static void PressButton(string name)
    {
        s_buttonsDown.Add(name);
    }

    /// <summary>Turns the wheel this frame; positive is away from the player.</summary>
    public static void Scroll(float amount)
    {
        s_scroll += amount;
    }

    public static void EndFrame()
    {
        s_keysDown.Clear();
        s_keysUp.Clear();
        s_buttonsDown.Clear();
        s_scroll = 0f;
    }

    public static bool GetKeyDown(KeyCode key, bool logWarning = true)
    {
        return s_keysDown.Contains(key);
    }

    public static bool GetKeyUp(KeyCode key, bool logWarning = true)
    {
        return s_keysUp.Contains(key);
    }

    public static bool GetButtonDown(string name)
    {
        return s_buttonsDown.Contains(name);
    }

    public static float GetMouseScrollWheel()
    {
        return s_scroll;
    }
}
