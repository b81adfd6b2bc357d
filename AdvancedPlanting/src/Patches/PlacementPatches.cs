using HarmonyLib;
using UnityEngine;

namespace AdvancedPlanting.Patches;

/// <summary>
/// Figure pieces behave like the crop the player is carrying: the ghost update and the placement
/// are handed to the planting pipeline.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
internal static class Player_UpdatePlacementGhost_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Player __instance)
    {
        Plugin.Instance?.OnPlacementGhostUpdated(__instance);
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.TryPlacePiece))]
internal static class Player_TryPlacePiece_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(Player __instance, Piece piece, ref bool __result)
    {
        Plugin plugin = Plugin.Instance;
        if (plugin == null) return true;
        // Returning true lets the game's own TryPlacePiece run; when the mod plants the figure,
        // its result replaces the game's and the original is skipped.
        if (!plugin.TryPlantFigure(__instance, piece, out bool handled)) return true;
        __result = handled;
        return false;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
internal static class Player_UpdatePlacement_Patch
{
    internal struct ClickState
    {
        public bool Consumed;
        public float LastToolUseTime;
        public int PlaceRotation;
    }

    [HarmonyPrefix]
    private static void Prefix(Player __instance, bool takeInput, out ClickState __state)
    {
        // The rotation is captured before the game updates it, so the postfix can undo a wheel
        // step.
        __state = new ClickState { PlaceRotation = __instance.m_placeRotation };
        Plugin plugin = Plugin.Instance;
        if (plugin == null || !takeInput) return;
        if (!plugin.HandlePlacementClick(__instance)) return;

        // The click was handled here: the tool-use timestamp is set to now so Valheim's own
        // placement skips this click, and the postfix puts the old timestamp back.
        __state.Consumed = true;
        __state.LastToolUseTime = __instance.m_lastToolUseTime;
        // The game's placement reads the last tool use time, so setting it to now holds back its
        // own placement for this click.
        __instance.m_lastToolUseTime = Time.time;
    }

    [HarmonyPostfix]
    private static void Postfix(Player __instance, bool takeInput, ClickState __state)
    {
        Plugin plugin = Plugin.Instance;
        // When the mod handles the mouse wheel, the placement rotation Valheim changed this frame
        // is put back.
        if (plugin != null && takeInput && plugin.HandleMouseWheel(__instance))
            __instance.m_placeRotation = __state.PlaceRotation;

        if (!__state.Consumed) return;

        // The handled click is not read again as a held place key.
        __instance.m_lastToolUseTime = __state.LastToolUseTime;
        // A very old press time keeps the click from counting as a held place key afterwards.
        __instance.m_placePressedTime = -9999f;
    }
}

/// <summary>
/// The radial's place-mode block is lifted while the planting wheel is being opened.
/// </summary>
[HarmonyPatch(typeof(Valheim.UI.RadialBase), "InRadialBlockingPlaceMode", MethodType.Getter)]
internal static class RadialBase_InRadialBlockingPlaceMode_Patch
{
    [HarmonyPostfix]
    private static void Postfix(ref bool __result)
    {
        // Only the getter's result is changed, and only while OpeningWheel is set; otherwise the
        // game's value stands.
        if (__result && Plugin.Instance != null && Plugin.Instance.OpeningWheel) __result = false;
    }
}

/// <summary>
/// The planting wheel is opened through the game's OpenRadialConfig entry point while the mod
/// asks for it.
/// </summary>
[HarmonyPatch(typeof(OpenRadialConfig), nameof(OpenRadialConfig.InitRadialConfig))]
internal static class OpenRadialConfig_InitRadialConfig_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(Valheim.UI.RadialBase radial)
    {
        Plugin plugin = Plugin.Instance;
        if (plugin == null || !plugin.OpeningWheel) return true;

        radial.OnInteractionDelay = delay => PlayerController.SetTakeInputDelay(delay);
        radial.ShouldAnimateIn = true;
        KeyCode key = plugin.Settings.WheelKey.Value;

        // Pressing the wheel key again after the opening frame closes the wheel; releasing it after
        // holding it past the radial's hold delay uses the highlighted entry.
        System.Func<bool> wasClosed = radial.GetClose;
        // The existing close check is kept and the wheel key is added; the frame check stops the
        // press that opened the wheel from closing it at once.
        radial.GetClose = () => (wasClosed != null && wasClosed()) ||
            (Time.frameCount != plugin.WheelOpenedFrame && ZInput.GetKeyDown(key, true));
        System.Func<bool> wasReleased = radial.GetReleaseToUse;
        // Releasing the key within the hold delay does not use an entry, so a quick tap leaves the
        // wheel open.
        radial.GetReleaseToUse = () => (wasReleased != null && wasReleased()) ||
            (ZInput.GetKeyUp(key, true) && Time.unscaledTime - plugin.WheelKeyDownTime > Valheim.UI.RadialData.SO.HoldCloseDelay);

        radial.Open(plugin.Wheel, null);
        // Returning false skips the game's InitRadialConfig so the radial opens with the mod's
        // wheel rather than the game's.
        return false;
    }
}

/// <summary>
/// While a planting window is open it takes the input: the piece selection counts as visible and
/// the player and player controller take no input.
/// </summary>
[HarmonyPatch(typeof(Hud), nameof(Hud.IsPieceSelectionVisible))]
internal static class Hud_IsPieceSelectionVisible_Patch
{
    [HarmonyPostfix]
    private static void Postfix(ref bool __result)
    {
        // Reporting the piece selection as visible makes the game treat its own UI as open while
        // the window blocks input.
        if (!__result && Plugin.Instance != null && Plugin.Instance.WindowBlocksInput) __result = true;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.TakeInput))]
internal static class Player_TakeInput_Patch
{
    [HarmonyPostfix]
    private static void Postfix(ref bool __result)
    {
        if (__result && Plugin.Instance != null && Plugin.Instance.WindowBlocksInput) __result = false;
    }
}

[HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
internal static class PlayerController_TakeInput_Patch
{
    [HarmonyPostfix]
    private static void Postfix(ref bool __result)
    {
        if (__result && Plugin.Instance != null && Plugin.Instance.WindowBlocksInput) __result = false;
    }
}

/// <summary>
/// Valheim locks and hides the cursor on its own mouse-capture pass, so while a window blocks input
/// the cursor is freed again right after that pass.
/// </summary>
[HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
internal static class GameCamera_UpdateMouseCapture_Patch
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        if (Plugin.Instance == null || !Plugin.Instance.WindowBlocksInput) return;
        // This runs after the game's capture pass each time it runs, undoing that pass's lock for
        // as long as the window blocks input.
        ZCursor.LockState = CursorLockMode.None;
        ZCursor.Show();
    }
}

/// <summary>
/// The key hints are handed to the mod after the game has updated them.
/// </summary>
[HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
internal static class KeyHints_UpdateHints_Patch
{
    [HarmonyPostfix]
    private static void Postfix(KeyHints __instance) => Plugin.Instance?.KeyHintsUpdated(__instance);
}
