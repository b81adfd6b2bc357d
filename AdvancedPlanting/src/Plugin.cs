/*
 * Runs a figure-planting mode on top of the game's normal piece placement. Each frame it caches
 * the local player, selected piece, its Plant component and prefab name, and does nothing while no
 * plant is selected. Keys, scroll and clicks add control points to the shared FigureState. Ghost
 * updates rebuild LayoutService slots at a throttled rate, validate them a batch at a time, and
 * push them to the ghost pool and curve overlay. Planting goes through Planter, either all valid
 * slots per click or one slot per timed interval, and the figure is cleared once every slot is
 * planted.
 */
using System;
using System.Collections.Generic;
using AdvancedPlanting.Core;
using AdvancedPlanting.UI;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// The loader skips this plugin when a plugin with the listed GUID is also installed.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInIncompatibility("advize.PlantEasily")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id, so UnpatchAll in OnDestroy removes only patches
        /// made under this id.
        /// </summary>
        public const string PluginGuid = "ralrovan.AdvancedPlanting";
        public const string PluginName = "AdvancedPlanting";
        public const string PluginVersion = "0.4.3";
        public const string PluginAuthor = "ralrovan";

        /// <summary>
        /// Set in Awake and reset to null in OnDestroy.
        /// </summary>
        public static Plugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        public ModConfig Settings { get; private set; }
        public FigureState State { get; private set; }
        public LayoutService Layout { get; private set; }
        public SettingsWindow Window { get; private set; }
        internal PlantingWheel Wheel { get; private set; }

        private GhostPool _ghosts;
        private CurveRenderer _overlay;
        private StatusPanel _panel;
        private BuildKeyHints _keyHints;
        private Harmony _harmony;

        /// <summary>
        /// Sums scroll deltas until they reach the player's scroll threshold, then turns into one
        /// row step and resets.
        /// </summary>
        private float _scrollAccumulator;
        /// <summary>
        /// Unscaled time at which a completed validation pass is restarted to catch changes in the
        /// world.
        /// </summary>
        private float _nextRevalidate;
        /// <summary>
        /// Earliest unscaled time for the next rebuild; with RebuildInterval at 0.08 s, cursor
        /// movement causes at most about 12 rebuilds a second.
        /// </summary>
        private float _nextRebuild;
        /// <summary>
        /// Cursor position the current layout was built around; null when it was built without one
        /// (finished figure or no active ghost).
        /// </summary>
        private Vector3? _builtCursor;
        private const float RebuildInterval = 0.08f;
        /// <summary>
        /// Slots checked per ghost update while a validation pass is incomplete; a 200-slot layout
        /// needs 5 updates.
        /// </summary>
        private const int ValidationsPerFrame = 40;
        /// <summary>
        /// Layout version and snap index last sent to the ghosts and overlay. SnapTarget only
        /// returns -1 or an index of 0 or more, so -2 forces the first apply.
        /// </summary>
        private int _appliedVersion = -1;
        private int _appliedSnap = -2;
        /// <summary>
        /// False when the ghost pool could not show every slot, which forces another apply on the
        /// next update.
        /// </summary>
        private bool _ghostsComplete = true;
        /// <summary>
        /// Reused on each apply instead of allocating a new list.
        /// </summary>
        private readonly List<PlantSlot> _ghostSlots = new List<PlantSlot>();
        private bool _previewVisible;
        /// <summary>
        /// Compared with scaled Time.time, unlike the rebuild and revalidation timers, which use
        /// unscaled time.
        /// </summary>
        private float _nextAutoPlant;
        /// <summary>
        /// Starts negative so it cannot equal a real frame number before the wheel first opens.
        /// </summary>
        public int WheelOpenedFrame { get; private set; } = -10;
        /// <summary>
        /// Frame of the last full validation; lets EnsureValidated skip repeat work within one
        /// frame.
        /// </summary>
        private int _validatedFrame = -1;

        /// <summary>
        /// Refreshed by RefreshContext at the start of every Update; all null outside plant
        /// placement.
        /// </summary>
        private Player _player;
        private Piece _piece;
        private Plant _plant;
        private string _prefabName;

        private void Awake()
        {
            // Settings comes first because State, Layout, the overlay and the panel read it in
            // their constructors.
            Instance = this;
            Log = Logger;

            Settings = new ModConfig(Config);
            Loc.Load();
            Icons.Prewarm();
            UiKit.Prewarm();

            State = new FigureState { Enabled = Settings.EnabledByDefault.Value };
            Layout = new LayoutService(Settings);
            Window = new SettingsWindow(this);
            Wheel = new PlantingWheel(this);

            _ghosts = new GhostPool();
            _overlay = new CurveRenderer(Settings);
            _panel = new StatusPanel(Settings);
            _keyHints = new BuildKeyHints();

            // Patching runs last, after every service the handlers use has been created.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Log.LogInfo($"{PluginName} {PluginVersion} by {PluginAuthor} loaded.");
        }

        private void OnDestroy()
        {
            // Null-conditional calls cover an Awake that failed partway and left some fields
            // unset.
            _harmony?.UnpatchAll(PluginGuid);
            _ghosts?.DestroyRoots();
            _overlay?.Destroy();
            Window?.Destroy();
            _panel?.Destroy();
            Instance = null;
        }

        /// <summary>
        /// Clears the cached context before checking, so any failed check leaves every field null.
        /// Returns true only when the local player is in placement mode and the selected piece
        /// carries a Plant component. The prefab name is the key for spacing stored per plant.
        /// </summary>
        private bool RefreshContext()
        {
            _player = Player.m_localPlayer;
            _piece = null;
            _plant = null;
            _prefabName = null;

            if (_player == null || !_player.InPlaceMode())
            {
                return false;
            }
            Piece selected = _player.GetSelectedPiece();
            if (selected == null)
            {
                return false;
            }
            Plant plant = selected.GetComponent<Plant>();
            if (plant == null)
            {
                return false;
            }
            _piece = selected;
            _plant = plant;
            _prefabName = selected.gameObject.name;
            return true;
        }

        public bool HasPlantContext
        {
            get { return _piece != null && _player != null; }
        }

        /// <summary>
        /// Figure handling runs only with the mode switched on and a plant selected.
        /// </summary>
        private bool FigureModeActive
        {
            get { return State.Enabled && HasPlantContext; }
        }

        public bool OpeningWheel { get; private set; }
        public float WheelKeyDownTime { get; private set; }

        public bool WindowBlocksInput
        {
            get { return Window != null && Window.IsBlockingInput; }
        }

        public string PlantDisplayName
        {
            get { return _piece != null ? GameText.Localize(_piece.m_name) : ""; }
        }

        public float MinSpacing
        {
            get { return Layout.MinDistance(_plant); }
        }

        public float CurrentSpacing
        {
            // Reads the spacing saved for this prefab, falling back to the layout's default for
            // the plant.
            get { return State.GetSpacing(_prefabName, Layout.DefaultSpacing(_plant)); }
        }

        public float JitterRoom
        {
            // Half the gap between chosen and minimum spacing, never negative. For example,
            // spacing 1.5 with a minimum of 1.0 gives 0.25.
            get { return Mathf.Max(0f, (CurrentSpacing - MinSpacing) * 0.5f); }
        }

        public void SetSpacing(float value)
        {
            // Passes the current plant's minimum along with the new value.
            State.SetSpacing(_prefabName, value, MinSpacing);
        }

        public string WheelKeyName
        {
            get { return Settings.WheelKey.Value.ToString(); }
        }

        public bool ShowsFigureHints
        {
            get { return FigureModeActive && !Window.IsOpen; }
        }

        public bool KeyHintsShowing { get; private set; }

        internal void KeyHintsUpdated(KeyHints hints)
        {
            _keyHints.Update(hints, this);
            // Hints count as showing only when the hint builder is available, the game's key hints
            // are enabled, figure mode is active and the settings window is closed.
            KeyHintsShowing = _keyHints.Available && hints.m_keyHintsEnabled && ShowsFigureHints;
        }

        public void SetFigureMode(bool on)
        {
            // Returns early when nothing changes, so the centre message is not repeated.
            if (State.Enabled == on)
            {
                return;
            }
            State.Enabled = on;
            // Marking dirty makes the next ghost update rebuild the layout.
            State.MarkDirty();
            // Turning the mode off closes the window and removes any ghosts and lines still shown.
            if (!on)
            {
                Window.Close();
                HidePreview();
            }
            _player?.Message(MessageHud.MessageType.Center,
                Loc.T(on ? "msg.figure_mode" : "msg.single_mode"));
        }

        private void Update()
        {
            // Losing the plant context closes the window and hides the preview every frame.
            // HidePreview returns at once when nothing is shown.
            if (!RefreshContext())
            {
                Window.Close();
                HidePreview();
                return;
            }
            Icons.UploadStep();
            Window.Update();
            HandleWheelKey();
            HandleQuickKeys();
            // The wheel key is handled before this check, so the mode can be switched on again
            // from the wheel while it is off.
            if (!State.Enabled)
            {
                HidePreview();
                return;
            }
            UpdateAutoContinue();
        }

        /// <summary>
        /// Each key is tested on its own, so several actions can fire in the same frame.
        /// </summary>
        private void HandleQuickKeys()
        {
            // Keys are ignored while the radial menu, settings window or piece selection has
            // focus.
            if (!State.Enabled || Hud.InRadial() || Window.IsBlockingInput ||
                Hud.IsPieceSelectionVisible())
            {
                return;
            }
            if (!_player.TakeInput())
            {
                return;
            }
            if (Pressed(Settings.FinishKey.Value) && State.CanFinish)
            {
                State.Finish();
                _player.Message(MessageHud.MessageType.Center, Loc.T("msg.ready", StatusPanel.ModeName(State.Mode)));
            }
            // Fill only applies to closed paths, so the key does nothing on open ones.
            if (Pressed(Settings.FillKey.Value) && State.IsClosedPath)
            {
                State.SetFill(!State.Fill);
                _player.Message(MessageHud.MessageType.Center,
                    Loc.T(State.Fill ? "wheel.fill.on" : "wheel.fill.off"));
            }
            if (Pressed(Settings.ClearKey.Value) && !State.IsEmpty)
            {
                State.Clear();
                _player.Message(MessageHud.MessageType.Center, Loc.T("msg.cleared"));
            }
        }

        private static bool Pressed(KeyCode key)
        {
            // KeyCode.None means the action is unbound and never counts as pressed.
            return key != KeyCode.None && ZInput.GetKeyDown(key, true);
        }

        /// <summary>
        /// Returns true when the scroll was used here and false to leave it to the game. Scrolls
        /// below 0.001 count as no input.
        /// </summary>
        public bool HandleMouseWheel(Player player)
        {
            if (!Settings.RowsOnMouseWheel.Value || player != _player || !FigureModeActive)
            {
                return false;
            }
            if (Window.IsBlockingInput || Hud.InRadial() || Hud.IsPieceSelectionVisible())
            {
                return false;
            }
            float scroll = ZInput.GetMouseScrollWheel();
            if (Mathf.Abs(scroll) < 0.001f)
            {
                return false;
            }
            // Rows do not apply to a filled closed path, so the scroll is consumed without
            // changing anything.
            if (State.IsClosedPath && State.Fill)
            {
                return true;
            }
            // Small deltas add up: with a threshold of 0.1, two scrolls of 0.06 reach 0.12 and
            // give one row step. The threshold is kept at 0.01 or more.
            _scrollAccumulator += scroll;
            float threshold = Mathf.Max(0.01f, player.m_scrollAmountThreshold);
            if (Mathf.Abs(_scrollAccumulator) < threshold)
            {
                return true;
            }
            int step = _scrollAccumulator > 0f ? 1 : -1;
            _scrollAccumulator = 0f;
            int previousRows = State.Rows;
            State.SetRows(State.Rows + step);
            // The message appears only when SetRows actually changed the row count.
            if (State.Rows != previousRows)
            {
                _player.Message(MessageHud.MessageType.TopLeft, Loc.T("msg.rows", State.Rows));
            }
            return true;
        }

        private void HandleWheelKey()
        {
            KeyCode key = Settings.WheelKey.Value;
            if (key == KeyCode.None || !ZInput.GetKeyDown(key, true))
            {
                return;
            }
            // The key-down time is recorded before the blocking checks, so it updates even when
            // the wheel does not open.
            WheelKeyDownTime = Time.unscaledTime;
            if (Hud.InRadial() || Window.IsBlockingInput || Hud.IsPieceSelectionVisible())
            {
                return;
            }
            if (!_player.TakeInput())
            {
                return;
            }
            OpenWheel();
        }

        /// <summary>
        /// Opens the game's radial menu with the HUD's config. OpeningWheel is true only during the
        /// Open call, and the finally block resets it even when Open throws.
        /// </summary>
        private void OpenWheel()
        {
            Hud hud = Hud.instance;
            if (hud == null || hud.m_radialMenu == null || hud.m_config == null)
            {
                return;
            }
            OpeningWheel = true;
            try
            {
                WheelOpenedFrame = Time.frameCount;
                // CanOpen is forced on before the call.
                hud.m_radialMenu.CanOpen = true;
                hud.m_radialMenu.Open(hud.m_config, null);
            }
            catch (Exception ex)
            {
                Log.LogError("Could not open the planting wheel: " + ex);
            }
            finally
            {
                OpeningWheel = false;
            }
        }

        /// <summary>
        /// Returns true when the click was used for the figure and false to leave it to the game's
        /// placement.
        /// </summary>
        public bool HandlePlacementClick(Player player)
        {
            if (player != _player || !FigureModeActive)
            {
                return false;
            }
            if (Window.IsBlockingInput || Hud.InRadial() || Hud.IsPieceSelectionVisible())
            {
                return false;
            }
            if (!ZInput.GetButtonDown("Attack") && !ZInput.GetButtonDown("JoyPlace"))
            {
                return false;
            }
            // A finished figure with valid slots returns false so the click reaches normal
            // placement, after warning when the tool's attack stamina cannot be paid. A finished
            // figure with nothing valid is cleared, and this click starts a new figure.
            if (State.Finished)
            {
                EnsureValidated();
                if (Layout.ValidCount > 0)
                {
                    ItemDrop.ItemData tool = player.GetRightItem();
                    if (tool != null && !player.HaveStamina(tool.m_shared.m_attack.m_attackStamina))
                    {
                        player.Message(MessageHud.MessageType.Center,
                            Loc.T("msg.no_stamina") + (State.AutoContinue ? "" : Loc.T("msg.no_stamina.auto_hint")));
                    }
                    return false;
                }
                State.Clear();
            }
            GameObject ghost = player.m_placementGhost;
            if (ghost == null || !ghost.activeSelf)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("msg.aim"));
                return true;
            }
            Vector3 point = ghost.transform.position;
            // Clicking within snap radius of the last point, or of the first point of a contour,
            // finishes the figure.
            if (SnapTarget(point) >= 0)
            {
                State.Finish();
                player.Message(MessageHud.MessageType.Center, Loc.T("msg.ready", StatusPanel.ModeName(State.Mode)));
                return true;
            }
            // A click within 0.2 m of the previous point is consumed but adds nothing, which drops
            // accidental double clicks.
            if (State.ControlPoints.Count > 0 &&
                FlatDistance(State.ControlPoints[State.ControlPoints.Count - 1], point) < 0.2f)
            {
                return true;
            }
            // Rejects a point that would make the figure wider than the configured maximum.
            float extent = ExtentWith(point);
            if (extent > Settings.MaxFigureSize.Value)
            {
                player.Message(MessageHud.MessageType.Center, TooLargeText(extent));
                return true;
            }
            State.AddPoint(point);
            if (State.Finished)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("msg.ready", StatusPanel.ModeName(State.Mode)));
            }
            return true;
        }

        /// <summary>
        /// Returns -1 unless the figure can be finished. The last point is tested first, so it wins
        /// when both ends are within range. Only contours can snap to point 0, which closes the
        /// shape.
        /// </summary>
        private int SnapTarget(Vector3 cursor)
        {
            if (!State.CanFinish)
            {
                return -1;
            }
            float radius = Settings.SnapRadius.Value;
            int last = State.ControlPoints.Count - 1;
            if (FlatDistance(State.ControlPoints[last], cursor) <= radius)
            {
                return last;
            }
            if (State.Mode == PathMode.Contour && FlatDistance(State.ControlPoints[0], cursor) <= radius)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Circle with only a centre: the new point is the edge, so the size is the diameter. An
        /// edge 4 m away gives 8. Otherwise the size is the longer side of the ground bounding box
        /// with the new point. Points (0,0) and (3,1) plus (5,-2) give width 5 and depth 3, so 5.
        /// </summary>
        private float ExtentWith(Vector3 extra)
        {
            if (State.Mode == PathMode.Circle && State.ControlPoints.Count == 1)
            {
                return 2f * FlatDistance(State.ControlPoints[0], extra);
            }
            float minX = extra.x;
            float maxX = extra.x;
            float minZ = extra.z;
            float maxZ = extra.z;
            foreach (Vector3 point in State.ControlPoints)
            {
                minX = Mathf.Min(minX, point.x);
                maxX = Mathf.Max(maxX, point.x);
                minZ = Mathf.Min(minZ, point.z);
                maxZ = Mathf.Max(maxZ, point.z);
            }
            return Mathf.Max(maxX - minX, maxZ - minZ);
        }

        public string TooLargeText(float extent)
        {
            return Loc.T("msg.too_large", Mathf.RoundToInt(extent), Mathf.RoundToInt(Settings.MaxFigureSize.Value));
        }

        /// <summary>
        /// Ignores height, so slopes do not change snapping, spacing checks or figure size.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        private Vector3? CursorPoint()
        {
            GameObject ghost = _player != null ? _player.m_placementGhost : null;
            if (ghost == null || !ghost.activeSelf)
            {
                return null;
            }
            return ghost.transform.position;
        }

        private void RebuildNow()
        {
            // A finished figure is built without the cursor, so its preview stops following the
            // mouse.
            Vector3? cursor = State.Finished ? null : CursorPoint();
            try
            {
                Layout.Rebuild(State, cursor, _plant, _prefabName);
            }
            catch (Exception ex)
            {
                Log.LogError("Layout rebuild failed: " + ex);
                // A failed rebuild leaves an empty layout. Dirty is still cleared below, so it
                // does not retry every frame until something changes.
                Layout.Clear();
            }
            _builtCursor = cursor;
            State.ClearDirty();
            _nextRebuild = Time.unscaledTime + RebuildInterval;
            _nextRevalidate = Time.unscaledTime + Settings.RevalidateInterval.Value;
        }

        /// <summary>
        /// Does a full synchronous validation before planting decisions. It skips only when already
        /// validated this frame and nothing is dirty, and rebuilds first when the layout is stale
        /// or was built for another prefab.
        /// </summary>
        private void EnsureValidated()
        {
            if (_validatedFrame == Time.frameCount && !State.Dirty)
            {
                return;
            }
            if (State.Dirty || Layout.BuiltForPrefab != _prefabName)
            {
                RebuildNow();
            }
            Layout.ValidateAll(State, _piece, _plant, _player);
            _validatedFrame = Time.frameCount;
        }

        public void OnPlacementGhostUpdated(Player player)
        {
            if (player != Player.m_localPlayer)
            {
                return;
            }
            if (!FigureModeActive)
            {
                HidePreview();
                return;
            }
            float now = Time.unscaledTime;
            // A rebuild is needed when the state is dirty, the prefab changed, or, for an
            // unfinished figure, the ghost appeared or vanished or moved more than 0.1 m.
            bool needsRebuild = State.Dirty || Layout.BuiltForPrefab != _prefabName;
            Vector3? cursor = CursorPoint();
            if (!needsRebuild && !State.Finished)
            {
                // && binds tighter than ||, so the distance is only computed when both positions
                // exist.
                needsRebuild = cursor.HasValue != _builtCursor.HasValue ||
                               cursor.HasValue && FlatDistance(cursor.Value, _builtCursor.Value) > 0.1f;
            }
            // A rebuild that is due but throttled is not lost: the conditions still hold on the
            // next update, once _nextRebuild has passed.
            if (needsRebuild && now >= _nextRebuild)
            {
                RebuildNow();
            }
            // Finishes an incomplete pass in batches; a completed pass is restarted after each
            // revalidation interval.
            if (!Layout.PassComplete)
            {
                Layout.ValidateStep(State, _piece, _plant, _player, ValidationsPerFrame);
            }
            else if (now >= _nextRevalidate)
            {
                Layout.BeginRevalidation();
                _nextRevalidate = now + Settings.RevalidateInterval.Value;
            }
            int snap = cursor.HasValue ? SnapTarget(cursor.Value) : -1;
            // Skips the apply when the layout, snap target and ghosts are unchanged and already
            // visible.
            if (Layout.Version == _appliedVersion && snap == _appliedSnap && _ghostsComplete && _previewVisible)
            {
                return;
            }
            // Ghosts are shown only for valid or pending slots, while the overlay receives every
            // slot with the plant's grow radius.
            _ghostSlots.Clear();
            foreach (PlantSlot slot in Layout.Slots)
            {
                if (slot.IsValid || slot.IsPending)
                {
                    _ghostSlots.Add(slot);
                }
            }
            _ghostsComplete = _ghosts.Apply(player.m_placementGhost, _ghostSlots);
            _overlay.Apply(Layout.RowLines, State.ControlPoints, snap, Layout.Slots,
                _plant != null ? _plant.m_growRadius : 0f, Layout.TooLarge);
            _appliedVersion = Layout.Version;
            _appliedSnap = snap;
            _previewVisible = true;
        }

        private void HidePreview()
        {
            if (!_previewVisible)
            {
                return;
            }
            _ghosts.HideAll();
            _overlay.HideAll();
            _previewVisible = false;
            // Resetting the version forces a full apply the next time the preview appears.
            _appliedVersion = -1;
        }

        /// <summary>
        /// Returns false to leave the placement to the game, and true when the figure handled it,
        /// with a message shown. placedAny reports whether at least one plant went down.
        /// </summary>
        public bool TryPlantFigure(Player player, Piece piece, out bool placedAny)
        {
            placedAny = false;
            if (!FigureModeActive || player != _player || piece == null || !State.Finished)
            {
                return false;
            }
            if (piece.GetComponent<Plant>() == null)
            {
                return false;
            }
            EnsureValidated();
            if (Layout.ValidCount == 0)
            {
                player.Message(MessageHud.MessageType.Center,
                    Loc.T("msg.nothing", PlacementValidator.Describe(Layout.TopBlockReason)));
                return true;
            }

            // Plants every valid slot it can; the callback records each planted spot in State
            // before counts are refreshed.
            Planter.Outcome outcome = Planter.Plant(player, piece, Layout.Slots, true, int.MaxValue,
                spot => State.MarkPlanted(spot));
            placedAny = outcome.Planted > 0;
            Layout.RefreshPlanted(State);

            string text = Loc.T("msg.planted", outcome.Planted);
            if (Layout.ValidCount > 0)
            {
                text += Loc.T("msg.left", Layout.ValidCount);
                // Only one reason is added, checked in order: stamina, then seeds, then tool.
                if (outcome.OutOfStamina)
                {
                    text += " " + Loc.T(State.AutoContinue ? "msg.left.auto" : "msg.left.stamina");
                }
                else if (outcome.OutOfSeeds)
                {
                    text += " " + Loc.T("msg.left.seeds");
                }
                else if (outcome.ToolBroken)
                {
                    text += " " + Loc.T("msg.left.tool");
                }
            }
            if (outcome.Blocked > 0)
            {
                text += Loc.T("msg.blocked", outcome.Blocked,
                    PlacementValidator.Describe(Layout.TopBlockReason));
            }
            player.Message(MessageHud.MessageType.TopLeft, text);
            CompleteIfDone();
            return true;
        }

        /// <summary>
        /// Plants at most one slot per interval while a finished figure has valid slots and the
        /// player can take input.
        /// </summary>
        private void UpdateAutoContinue()
        {
            if (!State.AutoContinue || !State.Finished || Window.IsBlockingInput)
            {
                return;
            }
            if (Time.time < _nextAutoPlant || Layout.ValidCount == 0)
            {
                return;
            }
            if (Hud.InRadial() || !_player.TakeInput())
            {
                return;
            }
            // The timer is set before the staleness check, so a stale layout delays the next
            // attempt by a full interval.
            _nextAutoPlant = Time.time + Settings.AutoContinueInterval.Value;

            // Never plant from a stale analysis.
            if (State.Dirty || !Layout.FullyValidated)
            {
                return;
            }
            // Stops quietly when the player cannot pay for even one plant.
            if (Layout.ValidCount == 0 || !Planter.CanAffordOne(_player, _piece))
            {
                return;
            }
            Planter.Outcome outcome = Planter.Plant(_player, _piece, Layout.Slots, false, 1,
                spot => State.MarkPlanted(spot));
            if (outcome.Planted == 0)
            {
                return;
            }
            Layout.RefreshPlanted(State);
            CompleteIfDone();
        }

        /// <summary>
        /// Clears the figure only when nothing valid or blocked remains and at least one plant was
        /// placed, so an empty layout never counts as complete.
        /// </summary>
        private void CompleteIfDone()
        {
            if (Layout.ValidCount > 0 || Layout.BlockedCount > 0 || Layout.PlantedCount == 0)
            {
                return;
            }
            _player?.Message(MessageHud.MessageType.Center, Loc.T("msg.complete", Layout.PlantedCount));
            State.Clear();
        }

        public string NextActionHint()
        {
            if (State.Finished)
            {
                if (Layout.ValidCount <= 0)
                {
                    return Loc.T("hint.new_figure");
                }
                return Loc.T("hint.plant", Layout.ValidCount);
            }
            // The prompt depends on the mode and how many points are already placed; for example,
            // an arc with one point asks for its middle.
            int placed = State.ControlPoints.Count;
            switch (State.Mode)
            {
                case PathMode.Segment:
                    return Loc.T(placed == 0 ? "hint.line.start" : "hint.line.end");
                case PathMode.Arc:
                    return Loc.T(placed == 0 ? "hint.arc.start" : placed == 1 ? "hint.arc.middle" : "hint.arc.end");
                case PathMode.Circle:
                    return Loc.T(placed == 0 ? "hint.circle.center" : "hint.circle.edge");
                case PathMode.Spline:
                    return placed >= 2 ? Loc.T("hint.curve.next") : Loc.T("hint.curve.point",
                        placed + 1);
                case PathMode.Contour:
                    return placed >= 3 ? Loc.T("hint.shape.next") : Loc.T("hint.shape.point",
                        placed + 1);
            }
            return "";
        }

        /// <summary>
        /// Builds (label, key) pairs for the hint bar. Up to seven can apply, so the cap of six
        /// drops the final wheel entry when all of them do.
        /// </summary>
        public List<KeyValuePair<string, string>> CurrentHints()
        {
            var controls = new List<KeyValuePair<string, string>>(6);
            string attackKey = GameText.Localize("$KEY_Attack");

            controls.Add(new KeyValuePair<string, string>(NextActionHint(), attackKey));
            string finishHint = FinishHint();
            if (finishHint != null)
            {
                controls.Add(new KeyValuePair<string, string>(finishHint, attackKey));
                if (Settings.FinishKey.Value != KeyCode.None)
                {
                    controls.Add(new KeyValuePair<string, string>(Loc.T("hint.finish_key"),
                        KeyName(Settings.FinishKey.Value)));
                }
            }
            // Scrolling is swallowed for a filled closed path, so the rows hint is left out there.
            bool wheelOverrides = State.IsClosedPath && State.Fill;
            if (Settings.RowsOnMouseWheel.Value && !wheelOverrides)
            {
                controls.Add(new KeyValuePair<string, string>(
                    Loc.T("hint.rows", State.Rows), Loc.T("hint.mouse_wheel")));
            }
            if (State.IsClosedPath && Settings.FillKey.Value != KeyCode.None)
            {
                controls.Add(new KeyValuePair<string, string>(
                    Loc.T("hint.fill_key", Loc.T(State.Fill ? "hint.on" : "hint.off")),
                    KeyName(Settings.FillKey.Value)));
            }
            if (!State.IsEmpty && Settings.ClearKey.Value != KeyCode.None)
            {
                controls.Add(new KeyValuePair<string, string>(Loc.T("hint.clear_key"),
                    KeyName(Settings.ClearKey.Value)));
            }
            controls.Add(new KeyValuePair<string, string>(Loc.T("hint.wheel"), WheelKeyName));
            if (controls.Count > 6)
            {
                controls.RemoveRange(6, controls.Count - 6);
            }
            return controls;
        }

        private static string KeyName(KeyCode key)
        {
            return key == KeyCode.Backspace ? "Backspace" : key.ToString();
        }

        public string FinishHint()
        {
            // Null tells CurrentHints to leave out both finish entries.
            if (State.Finished || !State.CanFinish)
            {
                return null;
            }
            return Loc.T(State.Mode == PathMode.Contour ? "hint.shape.close" : "hint.curve.finish");
        }

        public string ResourceLine()
        {
            if (_player == null || _piece == null)
            {
                return "";
            }
            int count = Layout.ValidCount;
            int seeds = SeedsAvailable();
            float stamina = _player.GetBuildStamina();
            // How many plants current stamina pays for: 50 stamina at 6 per plant gives 8. With no
            // stamina cost there is no limit.
            int byStamina = stamina > 0.01f ? Mathf.FloorToInt(_player.GetStamina() / stamina) : int.MaxValue;

            // Counts are tinted when seeds or stamina fall short of the valid slot count.
            string seedPart = seeds >= count ? seeds.ToString() : "<color=#ff8080>" + seeds + "</color>";
            string line = Loc.T("panel.seeds", seedPart, count);
            if (stamina > 0.01f)
            {
                int plantable = Mathf.Min(count, byStamina);
                string staminaPart = plantable >= count
                    ? plantable.ToString()
                    : "<color=#ffd080>" + plantable + "</color>";
                line += "   " + Loc.T("panel.stamina", staminaPart);
            }
            return line;
        }

        public string CostSummary()
        {
            if (Layout.Slots.Count == 0)
            {
                return Loc.T("window.cost.empty");
            }
            float stamina = _player != null ? _player.GetBuildStamina() : 0f;
            int plantable = Layout.ValidCount;
            string text = Loc.T("window.cost.counts", plantable, Layout.PlantedCount,
                Layout.BlockedCount) + "\n";
            text += Loc.T("window.cost.seeds", plantable, SeedsAvailable());
            if (stamina > 0.01f && _player != null)
            {
                // Stamina needed is rounded up: 7 plants at 5.5 each need 38.5, shown as 39.
                text += " " + Loc.T("window.cost.stamina", Mathf.CeilToInt(plantable * stamina),
                    Mathf.FloorToInt(_player.GetStamina()),
                    Mathf.FloorToInt(_player.GetMaxStamina()));
            }
            return text;
        }

        /// <summary>
        /// Each resource with a positive amount limits the count to inventory divided by the
        /// per-plant amount, and the smallest limit wins. 10 of one item at 1 each and 5 of another
        /// at 2 each gives 2. With no positive requirement it returns 0.
        /// </summary>
        private int SeedsAvailable()
        {
            if (_player == null || _piece == null || _piece.m_resources == null)
            {
                return 0;
            }
            int result = int.MaxValue;
            Inventory inventory = _player.GetInventory();
            foreach (Piece.Requirement req in _piece.m_resources)
            {
                int amount = req != null && req.m_resItem != null ? req.GetAmount(0) : 0;
                if (amount > 0)
                {
                    result = Mathf.Min(result,
                        inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) / amount);
                }
            }
            return result == int.MaxValue ? 0 : result;
        }

        /// <summary>
        /// Runs after Update, so the panel reflects this frame's context and mode. It hides while
        /// the window, radial menu or piece selection is open.
        /// </summary>
        private void LateUpdate()
        {
            bool show = HasPlantContext && State.Enabled
                        && !Window.IsOpen && !Hud.InRadial() && !Hud.IsPieceSelectionVisible();
            if (show)
            {
                _panel.Show(this);
            }
            else
            {
                _panel.Hide();
            }
        }
    }
}
