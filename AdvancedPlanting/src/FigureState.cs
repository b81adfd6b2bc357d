/*
 * Holds the figure being laid out: its control points, the positions already planted and the
 * generation settings (mode, rows, side, jitter, thinning, fill, seed). Each setter normalizes its
 * input and returns early when nothing changes. Otherwise it sets Dirty, so a consumer can
 * regenerate and then call ClearDirty. Finished blocks further points: fixed-size modes finish on
 * their own when the maximum point count is reached, and open-ended modes finish through Finish.
 * Planted positions are matched by horizontal distance only.
 */
using System.Collections.Generic;
using AdvancedPlanting.Core;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// The figure being drawn/edited plus its generation parameters.
    /// </summary>
    public sealed class FigureState
    {
        public readonly List<Vector3> ControlPoints = new List<Vector3>();
        /// <summary>
        /// Filled by MarkPlanted and emptied only by Clear, so it survives point edits and mode
        /// changes.
        /// </summary>
        public readonly List<Vector3> Planted = new List<Vector3>();

        public PathMode Mode = PathMode.Spline;
        public int Rows = 1;
        public RowSide Side = RowSide.Both;
        public float Jitter;
        public float Thinning;
        public bool Fill;
        /// <summary>
        /// Starts at 1, and RerollSeed never leaves it at 0.
        /// </summary>
        public uint Seed = 1;
        public bool Enabled = true;
        public bool AutoContinue;

        // Per-prefab spacing override, keyed by prefab name.
        private readonly Dictionary<string, float> _spacingByPrefab = new Dictionary<string, float>();

        public bool IsClosedPath => Mode.IsClosed();
        public void SetFill(bool fill)
        {
            if (fill == Fill) return;
            Fill = fill;
            Dirty = true;
        }

        /// <summary>
        /// Starts true so the first consumer generates a layout without waiting for an edit.
        /// </summary>
        public bool Dirty { get; private set; } = true;
        public bool Finished { get; private set; }
        public void MarkDirty()
        {
            Dirty = true;
        }
        public void ClearDirty()
        {
            Dirty = false;
        }

        public bool IsEmpty => ControlPoints.Count == 0;
        public bool HasEnoughPoints => ControlPoints.Count >= Mode.MinControlPoints();
        /// <summary>
        /// A positive MaxControlPoints marks a fixed-size mode, and 0 means unbounded.
        /// </summary>
        public bool IsFixedSize => Mode.MaxControlPoints() > 0;
        /// <summary>
        /// Only open-ended modes are finished by hand. Fixed-size modes finish inside AddPoint or
        /// SetMode.
        /// </summary>
        public bool CanFinish => !Finished && !IsFixedSize && HasEnoughPoints;

        /// <summary>
        /// Ignored once finished. For a mode with a maximum of 3, the third point sets Finished and
        /// a fourth call does nothing until RemoveLastPoint runs.
        /// </summary>
        public void AddPoint(Vector3 p)
        {
            if (Finished)
            {
                return;
            }
            ControlPoints.Add(p);
            int max = Mode.MaxControlPoints();
            if (max > 0 && ControlPoints.Count >= max)
            {
                Finished = true;
            }
            Dirty = true;
        }

        public void Finish()
        {
            if (!CanFinish)
            {
                return;
            }
            Finished = true;
            Dirty = true;
        }

        public void RemoveLastPoint()
        {
            if (ControlPoints.Count == 0)
            {
                return;
            }
            ControlPoints.RemoveAt(ControlPoints.Count - 1);
            // Removing any point reopens the figure, including a full fixed-size one.
            Finished = false;
            Dirty = true;
        }

        public void Clear()
        {
            ControlPoints.Clear();
            Planted.Clear();
            Finished = false;
            Dirty = true;
        }

        public void SetMode(PathMode mode)
        {
            if (mode == Mode)
            {
                return;
            }
            Mode = mode;
            int max = mode.MaxControlPoints();
            if (max > 0 && ControlPoints.Count > max)
            {
                // Moving to a mode with a smaller maximum trims trailing points; for example, 5
                // points in a 3-point mode keep the first 3 and the figure is marked finished.
                // Moving to an unbounded mode clears Finished.
                ControlPoints.RemoveRange(max, ControlPoints.Count - max);
            }
            Finished = max > 0 && ControlPoints.Count >= max;
            Dirty = true;
        }

        public void SetSide(RowSide side)
        {
            if (side == Side)
            {
                return;
            }
            Side = side;
            Dirty = true;
        }

        public void CycleSide()
        {
            // Steps through side values 0, 1, 2 and then wraps back to 0.
            SetSide((RowSide)(((int)Side + 1) % 3));
        }

        public void RerollSeed()
        {
            // Multiply-add in uint arithmetic, which wraps modulo 2^32. The zero check keeps the
            // seed nonzero.
            Seed = Seed * 1664525u + 1013904223u;
            if (Seed == 0)
            {
                Seed = 1;
            }
            Dirty = true;
        }

        public void SetRows(int rows)
        {
            // Clamped to 1..50 before the comparison, so out-of-range input lands on the nearest
            // limit.
            rows = Mathf.Clamp(rows, 1, 50);
            if (rows == Rows)
            {
                return;
            }
            Rows = rows;
            Dirty = true;
        }

        public void SetJitter(float value)
        {
            // Rounded to hundredths and then clamped to 0..1, so 0.456 becomes 0.46. Approximately
            // absorbs float noise, so repeating the same input does not mark the state dirty.
            value = Mathf.Clamp01(Mathf.Round(value * 100f) / 100f);
            if (Mathf.Approximately(value, Jitter))
            {
                return;
            }
            Jitter = value;
            Dirty = true;
        }

        public void SetThinning(float value)
        {
            // Uses the same rounding with an upper limit of 0.9, so 0.97 becomes 0.9.
            value = Mathf.Clamp(Mathf.Round(value * 100f) / 100f, 0f, 0.9f);
            if (Mathf.Approximately(value, Thinning))
            {
                return;
            }
            Thinning = value;
            Dirty = true;
        }

        /// <summary>
        /// On the first lookup for a prefab the fallback is stored, so later calls return that
        /// stored value even when they pass a different fallback. Null or empty names get the
        /// fallback and nothing is stored.
        /// </summary>
        public float GetSpacing(string prefabName, float fallback)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return fallback;
            }
            if (_spacingByPrefab.TryGetValue(prefabName, out float value))
            {
                return value;
            }
            _spacingByPrefab[prefabName] = fallback;
            return fallback;
        }

        public void SetSpacing(string prefabName, float value, float minimum)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return;
            }
            // Rounded to the nearest 0.05 and never below minimum. For example, 1.37 becomes 1.35,
            // or 1.5 when minimum is 1.5.
            value = Mathf.Max(minimum, Mathf.Round(value * 20f) / 20f);
            if (_spacingByPrefab.TryGetValue(prefabName, out float existing) && Mathf.Approximately(existing, value))
            {
                return;
            }
            _spacingByPrefab[prefabName] = value;
            Dirty = true;
        }

        public void MarkPlanted(Vector3 p)
        {
            Planted.Add(p);
        }

        /// <summary>
        /// Compares on the X/Z plane only, ignoring height, by scanning every planted point with
        /// squared distances. With tolerance 0.2, a point 0.1 east and 0.15 north gives 0.0325 ≤
        /// 0.04, so it counts as planted.
        /// </summary>
        public bool IsPlanted(Vector3 p, float tolerance)
        {
            float limit = tolerance * tolerance;
            for (int i = 0; i < Planted.Count; i++)
            {
                float dx = Planted[i].x - p.x;
                float dz = Planted[i].z - p.z;
                if (dx * dx + dz * dz <= limit)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
