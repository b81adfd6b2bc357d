/*
 * Turns a FigureState into placement slots for the overlay and the ghosts. Rebuild takes the
 * control points plus an optional cursor point and gets 2D points and row curves from
 * PlantingLayout.Generate. It then projects each point onto the ground with PlacementValidator,
 * marks spots already planted and samples the row curves into 3D lines. New slots start Pending,
 * and ValidateStep checks a bounded number per call from a cursor, so repeated calls finish a pass
 * over several frames; BeginRevalidation restarts a pass and ValidateAll completes one at once.
 * CountStatuses recomputes the counters and the most common block reason, and Version increases
 * with each update so consumers can detect changes.
 */
using System;
using System.Collections.Generic;
using AdvancedPlanting.Core;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// A struct, so list entries are changed by copying, editing and writing back, as ValidateStep
    /// and RefreshPlanted do.
    /// </summary>
    public struct PlantSlot
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Quaternion Rotation;
        public PointStatus Status;
        public int Row;

        public bool IsValid => Status == PointStatus.Valid;
        public bool IsPlanted => Status == PointStatus.Planted;
        public bool IsPending => Status == PointStatus.Pending;
        /// <summary>
        /// Blocked means any status other than Valid, Planted or Pending, for example NoGround.
        /// </summary>
        public bool IsBlocked => !IsValid && !IsPlanted && !IsPending;
    }

    /// <summary>
    /// Owns the evaluated figure: layout points, per-point status and derived data for
    /// rendering and the counter. Generation runs on state changes; validation runs in
    /// bounded steps so a big path never freezes one frame.
    /// </summary>
    public sealed class LayoutService
    {
        /// <summary>
        /// Horizontal radius within which a planted position counts as covering a slot.
        /// </summary>
        private const float PlantedTolerance = 0.2f;
        /// <summary>
        /// Row curves are sampled at roughly one sample per unit of length.
        /// </summary>
        private const float RowLineStep = 1f;

        private readonly ModConfig _config;
        /// <summary>
        /// One count per PointStatus value, used to find the top block reason. Status values are
        /// used directly as indices, so they must be below 32.
        /// </summary>
        private readonly int[] _statusCounts = new int[32];
        private int _validateCursor;
        /// <summary>
        /// True while no validation pass is running. Rebuild sets it to false once slots exist.
        /// </summary>
        private bool _passComplete = true;

        public readonly List<PlantSlot> Slots = new List<PlantSlot>();
        public readonly List<List<Vector3>> RowLines = new List<List<Vector3>>();
        public readonly List<Vector3> PreviewPoints = new List<Vector3>();

        public bool Truncated { get; private set; }
        public bool TooLarge { get; private set; }
        public float Extent { get; private set; }
        public int ValidCount { get; private set; }
        public int PlantedCount { get; private set; }
        public int PendingCount { get; private set; }
        /// <summary>
        /// Each slot falls in exactly one of the four groups, so blocked is whatever remains.
        /// </summary>
        public int BlockedCount => Slots.Count - ValidCount - PlantedCount - PendingCount;
        /// <summary>
        /// Valid here means that no block reason applies.
        /// </summary>
        public PointStatus TopBlockReason { get; private set; } = PointStatus.Valid;
        /// <summary>
        /// Incremented by Clear, by the too-large path of Rebuild and by every CountStatuses call.
        /// </summary>
        public int Version { get; private set; }
        public bool FullyValidated => PendingCount == 0;
        public bool PassComplete => _passComplete;
        public string BuiltForPrefab { get; private set; }

        public LayoutService(ModConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Grow radius times the configured factor, rounded to hundredths. A missing plant uses 1,
        /// and a radius of 0.05 or less uses 0.5. With radius 0.5 and factor 2.2 the result is 1.1.
        /// </summary>
        public float DefaultSpacing(Plant plant)
        {
            float grow = plant != null ? plant.m_growRadius : 1f;
            if (grow <= 0.05f)
            {
                grow = 0.5f;
            }
            return Mathf.Round(grow * _config.DefaultSpacingFactor.Value * 100f) / 100f;
        }

        /// <summary>
        /// Uses the same grow radius fallbacks as DefaultSpacing, plus the configured margin.
        /// </summary>
        public float MinDistance(Plant plant)
        {
            float grow = plant != null ? plant.m_growRadius : 1f;
            if (grow <= 0.05f)
            {
                grow = 0.5f;
            }
            return grow + _config.MinDistanceMargin.Value;
        }

        public void Clear()
        {
            Slots.Clear();
            RowLines.Clear();
            PreviewPoints.Clear();
            Truncated = false;
            TooLarge = false;
            Extent = 0f;
            ValidCount = PlantedCount = PendingCount = 0;
            TopBlockReason = PointStatus.Valid;
            BuiltForPrefab = null;
            _validateCursor = 0;
            _passComplete = true;
            Version++;
        }

        public void Rebuild(FigureState state, Vector3? cursor, Plant plant, string prefabName)
        {
            // Always starts from an empty state, so slots, lines and counters never mix two
            // layouts.
            Clear();
            BuiltForPrefab = prefabName;

            PreviewPoints.AddRange(state.ControlPoints);
            int maxPts = state.Mode.MaxControlPoints();
            // The cursor is added as a trailing preview point only while the figure is open and
            // the mode has room. For example, a 3-point mode with 2 placed points shows the cursor
            // as the third.
            if (!state.Finished && cursor.HasValue && (maxPts == 0 || PreviewPoints.Count < maxPts))
            {
                PreviewPoints.Add(cursor.Value);
            }

            // With too few points for the mode there is no layout. With two or more points, a raw
            // polyline 0.15 above them shows progress. Slots stays empty, so validation has
            // nothing to do.
            if (PreviewPoints.Count < state.Mode.MinControlPoints())
            {
                if (PreviewPoints.Count >= 2)
                {
                    // Not a figure yet, but show the raw points being laid.
                    List<Vector3> raw = new List<Vector3>();
                    foreach (Vector3 v in PreviewPoints)
                    {
                        raw.Add(v + Vector3.up * 0.15f);
                    }
                    RowLines.Add(raw);
                }
                return;
            }

            // Spacing is stored per prefab, and row spacing equals it. Fill applies only to closed
            // paths. Resolution is a quarter of the spacing clamped to 0.1..0.5, so a spacing of
            // 1.2 gives 0.3.
            float spacing = state.GetSpacing(prefabName, DefaultSpacing(plant));
            LayoutRequest request = new LayoutRequest
            {
                Mode = state.Mode,
                Spacing = spacing,
                RowSpacing = spacing,
                Rows = state.Rows,
                Fill = state.Fill && state.IsClosedPath,
                Side = state.Side,
                Jitter = state.Jitter,
                Thinning = state.Thinning,
                Seed = state.Seed,
                MinDistance = MinDistance(plant),
                WarpScale = _config.WarpScale.Value,
                MaxPoints = _config.MaxPlants.Value,
                Resolution = Mathf.Clamp(spacing / 4f, 0.1f, 0.5f),
                MaxExtent = _config.MaxFigureSize.Value
            };
            foreach (Vector3 p in PreviewPoints)
            {
                // Only X and Z go to the layout. Heights are resolved per point afterwards.
                request.ControlPoints.Add(new Vec2(p.x, p.z));
            }

            LayoutResult layout = PlantingLayout.Generate(request);
            Truncated = layout.Truncated;
            TooLarge = layout.TooLarge;
            Extent = layout.Extent;

            // Too large: the outline is drawn and closed for closed paths with more than two
            // points. No slots are added and the pass stays complete.
            if (TooLarge)
            {
                // Too large: show the outline, place nothing.
                List<Vector3> outline = new List<Vector3>();
                foreach (Vector3 v in PreviewPoints)
                {
                    outline.Add(v + Vector3.up * 0.15f);
                }
                if (state.IsClosedPath && outline.Count > 2)
                {
                    outline.Add(outline[0]);
                }
                RowLines.Add(outline);
                Version++;
                return;
            }

            // Height used where no ground is found, taken from the first preview point.
            float fallbackY = PreviewPoints[0].y;
            foreach (LayoutPoint lp in layout.Points)
            {
                PlantSlot slot = new PlantSlot { Row = lp.Row, Normal = Vector3.up, Status = PointStatus.Pending };
                // Points without ground get the fallback height and NoGround, which ValidateStep
                // never rechecks. The planted check below still runs and overrides either status.
                if (PlacementValidator.TryGetGround(lp.Position.X, lp.Position.Z, out float y, out Vector3 normal))
                {
                    slot.Position = new Vector3(lp.Position.X, y, lp.Position.Z);
                    slot.Normal = normal;
                }
                else
                {
                    slot.Position = new Vector3(lp.Position.X, fallbackY, lp.Position.Z);
                    slot.Status = PointStatus.NoGround;
                }
                if (state.IsPlanted(slot.Position, PlantedTolerance))
                {
                    slot.Status = PointStatus.Planted;
                }
                // Rotation depends only on position and seed, so a spot keeps its rotation across
                // rebuilds.
                slot.Rotation = RotationFor(slot.Position, state.Seed);
                Slots.Add(slot);
            }

            BuildRowLines(layout, fallbackY);
            _validateCursor = 0;
            _passComplete = false;
            CountStatuses();
        }

        /// <summary>Validates up to <paramref name="budget"/> pending slots. Returns true once the pass completes.</summary>
        public bool ValidateStep(FigureState state, Piece piece, Plant plant, Player player, int budget)
        {
            // With no pass running or no slots this returns false. Only the call that finishes a
            // pass returns true.
            if (_passComplete || Slots.Count == 0)
            {
                _passComplete = true;
                return false;
            }
            bool changed = false;
            // The end is capped at the slot count; for example, 100 slots, cursor 90 and budget 25
            // give 100. Taking the Min first keeps an int.MaxValue budget from overflowing.
            int end = _validateCursor + Mathf.Min(Slots.Count - _validateCursor, budget);
            while (_validateCursor < end)
            {
                PlantSlot slot = Slots[_validateCursor];
                // NoGround and Planted are final and skipped. Any other status is checked again,
                // so a Valid slot can become blocked when the world changes.
                if (slot.Status != PointStatus.NoGround && slot.Status != PointStatus.Planted)
                {
                    PointStatus status = state.IsPlanted(slot.Position, PlantedTolerance)
                        ? PointStatus.Planted
                        : PlacementValidator.Check(slot.Position, piece, plant, player);
                    if (status != slot.Status)
                    {
                        slot.Status = status;
                        // Written back because slot is a copy.
                        Slots[_validateCursor] = slot;
                        changed = true;
                    }
                }
                _validateCursor++;
            }
            if (_validateCursor >= Slots.Count)
            {
                _passComplete = true;
            }
            // Counts are recomputed only when a status changed or the pass ended.
            if (changed || _passComplete)
            {
                CountStatuses();
            }
            return _passComplete;
        }

        /// <summary>
        /// Restarts from the first slot without resetting statuses, so the counters keep the
        /// previous results until slots change.
        /// </summary>
        public void BeginRevalidation()
        {
            if (Slots.Count == 0)
            {
                return;
            }
            _validateCursor = 0;
            _passComplete = false;
        }

        /// <summary>Completes any in-flight pass immediately and revalidates everything (used by Preview All).</summary>
        public void ValidateAll(FigureState state, Piece piece, Plant plant, Player player)
        {
            // Starts a fresh full pass only when the last one finished with nothing pending.
            // Otherwise it finishes the running pass from its cursor. The unlimited budget
            // processes every remaining slot in one call.
            if (_passComplete && PendingCount == 0)
            {
                BeginRevalidation();
            }
            ValidateStep(state, piece, plant, player, int.MaxValue);
        }

        /// <summary>
        /// Marks slots that are now planted without running a full revalidation.
        /// </summary>
        public void RefreshPlanted(FigureState state)
        {
            bool changed = false;
            for (int i = 0; i < Slots.Count; i++)
            {
                PlantSlot slot = Slots[i];
                if (!slot.IsPlanted && state.IsPlanted(slot.Position, PlantedTolerance))
                {
                    slot.Status = PointStatus.Planted;
                    Slots[i] = slot;
                    changed = true;
                }
            }
            if (changed)
            {
                CountStatuses();
            }
        }

        /// <summary>
        /// Block reasons are tallied only for blocked slots. The search skips index 0 and replaces
        /// the leader only on a strictly larger count, so ties keep the lower status value. With
        /// nothing blocked, TopBlockReason stays Valid.
        /// </summary>
        private void CountStatuses()
        {
            Array.Clear(_statusCounts, 0, _statusCounts.Length);
            ValidCount = PlantedCount = PendingCount = 0;
            foreach (PlantSlot slot in Slots)
            {
                if (slot.IsValid)
                {
                    ValidCount++;
                }
                else if (slot.IsPlanted)
                {
                    PlantedCount++;
                }
                else if (slot.IsPending)
                {
                    PendingCount++;
                }
                else
                {
                    _statusCounts[(int)slot.Status]++;
                }
            }
            int top = 0;
            TopBlockReason = PointStatus.Valid;
            for (int i = 1; i < _statusCounts.Length; i++)
            {
                if (_statusCounts[i] > top)
                {
                    top = _statusCounts[i];
                    TopBlockReason = (PointStatus)i;
                }
            }
            Version++;
        }

        private Quaternion RotationFor(Vector3 pos, uint seed)
        {
            if (!_config.RandomRotation.Value)
            {
                return Quaternion.identity;
            }
            // Quantizes the position to 0.05 steps and mixes X and Z by multiplying and XOR-ing
            // into an integer key. Positions in the same 0.05 cell therefore share a rotation.
            int key = Mathf.RoundToInt(pos.x * 20f) * 73856093 ^ Mathf.RoundToInt(pos.z * 20f) * 19349663;
            // The 0..1 noise value is scaled to 0..360 degrees about the vertical axis.
            float angle = Noise.Float01(key, seed + 0x2545F491u) * 360f;
            return Quaternion.Euler(0f, angle, 0f);
        }

        private void BuildRowLines(LayoutResult layout, float fallbackY)
        {
            foreach (Polyline curve in layout.RowCurves)
            {
                if (curve.IsDegenerate)
                {
                    continue;
                }
                // At least two steps; a length of 4.3 gives 5 steps and 6 samples.
                int steps = Mathf.Max(2, Mathf.CeilToInt(curve.Length / RowLineStep));
                List<Vector3> line = new List<Vector3>(steps + 1);
                for (int i = 0; i <= steps; i++)
                {
                    Vec2 p = curve.PointAt(curve.Length * i / steps);
                    // Each sample is lifted 0.15 above the ground, or above the fallback height
                    // where no ground is found.
                    float y = PlacementValidator.TryGetGroundHeight(p.X, p.Z, out float gy) ? gy : fallbackY;
                    line.Add(new Vector3(p.X, y + 0.15f, p.Z));
                }
                RowLines.Add(line);
            }
        }
    }
}
