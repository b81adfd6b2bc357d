using System;
using System.Collections.Generic;

namespace AdvancedPlanting.Core
{
    /// <summary>
    /// Input to a layout pass. Everything the generator needs is in this one object.
    /// </summary>
    public sealed class LayoutRequest
    {
        public PathMode Mode = PathMode.Spline;
        public List<Vec2> ControlPoints = new List<Vec2>();

        /// <summary>Along‑row distance between plants in metres.</summary>
        public float Spacing = 2.0f;

        /// <summary>
        /// Cross‑row distance between consecutive rows, in metres. Zero or negative falls back to
        /// <see cref="Spacing"/>.
        /// </summary>
        public float RowSpacing = 0f;

        public float EffectiveRowSpacing => RowSpacing > 0 ? RowSpacing : Spacing;

        /// <summary>Number of parallel rows when a closed area is not being filled.</summary>
        public int Rows = 1;

        /// <summary>
        /// When set, closed areas are filled with evenly spaced concentric contours.
        /// Otherwise explicit rows are laid out with <see cref="Rows"/> and <see cref="Side"/>.
        /// </summary>
        public bool Fill;

        /// <summary>Which side open curves grow additional rows toward.</summary>
        public RowSide Side;

        /// <summary>0 = on the grid, 1 = up to the maximum jitter offset off it.</summary>
        public float Jitter = 0.0f;

        /// <summary>Chance in [0, 1] that a candidate point is dropped.</summary>
        public float Thinning = 0.0f;

        /// <summary>
        /// Refuse to build when the curve's bounding box is larger than this many metres.
        /// Zero disables the check.
        /// </summary>
        public float MaxExtent = 0f;

        /// <summary>
        /// Scale in metres of the low‑frequency warp noise; larger values create broader clusters.
        /// </summary>
        public float WarpScale = 6.0f;

        /// <summary>Hard upper limit so a stray click with high spacing cannot hang the build.</summary>
        public int MaxPoints = 400;

        /// <summary>Polyline resolution in metres used to evaluate curved modes.</summary>
        public float Resolution = CurveBuilder.DefaultResolution;

        /// <summary>Seed for the jitter and thinning noise.</summary>
        public uint Seed = 1u;

        /// <summary>Closest permitted centre‑to‑centre distance between neighbouring plants.</summary>
        public float MinDistance = 1.0f;
    }

    /// <summary>One placed point with the row it belongs to.</summary>
    public readonly struct LayoutPoint
    {
        public readonly Vec2 Position;
        public readonly int Row;
        public readonly int IndexInRow;

        public LayoutPoint(Vec2 position, int row, int indexInRow)
        {
            Position = position;
            Row = row;
            IndexInRow = indexInRow;
        }
    }

    public sealed class LayoutResult
    {
        public List<LayoutPoint> Points { get; } = new List<LayoutPoint>();
        public List<Polyline> RowCurves { get; } = new List<Polyline>();

        /// <summary>True when generation stopped because the point ceiling was reached.</summary>
        public bool Truncated { get; set; }

        /// <summary>Candidate positions dropped because no free spot was found for them.</summary>
        public int Rejected { get; set; }

        /// <summary>True when the request exceeded MaxExtent and nothing was built.</summary>
        public bool TooLarge { get; set; }

        /// <summary>Bounding‑box extent of the evaluated curve in metres.</summary>
        public float Extent { get; set; }

        public bool IsEmpty => Points.Count == 0;
    }

    /// <summary>
    /// Places plants along an evaluated curve at a fixed spacing, optionally adding
    /// rows offset to either side and jittering each point within a clear slot.
    ///
    /// Positions are pure 2D points on the X/Z plane.
    /// </summary>
    public static class PlantingLayout
    {
        private const int JitterRetries = 5;   // attempts per point before falling back to the grid position
        private const int MaxContourRows = 200;

        /// <summary>Generates the layout for one request.</summary>
        public static LayoutResult Generate(LayoutRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            var result = new LayoutResult();
            if (request.ControlPoints == null || request.ControlPoints.Count < request.Mode.MinControlPoints())
            {
                return result;
            }

            // Spacing at or below 5 cm gives an empty result, which keeps point counts bounded
            // before MaxPoints applies.
            if (request.Spacing <= 0.05f)
            {
                return result;
            }

            if (request.MaxExtent > 0f)
            {
                // This first check uses only the raw clicks, so an oversized request fails before
                // any curve is evaluated.
                float reqExtent = ExtentOf(request.ControlPoints);
                // A circle’s extent is the diameter between its two input points.
                if (request.Mode == PathMode.Circle && request.ControlPoints.Count >= 2)
                {
                    reqExtent = 2f * Vec2.Distance(request.ControlPoints[0], request.ControlPoints[1]);
                }
                if (reqExtent > request.MaxExtent)
                {
                    result.TooLarge = true;
                    result.Extent = reqExtent;
                    return result;
                }
            }

            Polyline curve = CurveBuilder.Build(request.Mode, request.ControlPoints, request.Resolution);
            result.Extent = ExtentOf(curve.Points);

            // The evaluated curve can extend past its clicks, as an arc bulging beyond its three
            // points does, so the check is repeated on the curve.
            if (request.MaxExtent > 0f && result.Extent > request.MaxExtent)
            {
                result.TooLarge = true;
                result.RowCurves.Add(curve);
                return result;
            }

            if (curve.IsDegenerate)
            {
                // A single-point curve, such as a zero-radius circle, still gets one plant at that
                // point.
                if (curve.Count == 1)
                {
                    result.RowCurves.Add(curve);
                    result.Points.Add(new LayoutPoint(curve.Points[0], 0, 0));
                }
                return result;
            }

            float maxJitter = MaxJitterOffset(request);
            // The hash cell is at least 0.5 m, so a tiny MinDistance does not create a huge number
            // of buckets.
            var accepted = new SpatialHash(Math.Max(0.5f, request.MinDistance));

            foreach (var row in BuildRows(request, curve))
            {
                result.RowCurves.Add(row.Curve);

                var distances = row.Curve.EvenDistances(request.Spacing);
                for (int i = 0; i < distances.Count; i++)
                {
                    // MaxPoints is checked before each candidate, so the result never holds more
                    // than MaxPoints points.
                    if (result.Points.Count >= request.MaxPoints)
                    {
                        result.Truncated = true;
                        return result;
                    }

                    Vec2 gridPoint = row.Curve.PointAt(distances[i]);
                    // The noise key comes from the grid position, not the index, so thinning and
                    // jitter stay the same when earlier points change.
                    int cell = QuantizedId(gridPoint);

                    // The offset seed makes the thinning decision independent of the jitter noise
                    // at the same cell.
                    if (request.Thinning > 0f && Noise.Float01(cell, request.Seed + 0x51A7u) < request.Thinning)
                    {
                        continue;
                    }

                    if (!TryPlace(request, gridPoint, cell, maxJitter, accepted, out Vec2 final))
                    {
                        result.Rejected++;
                        continue;
                    }

                    // Accepted points are added in row order, so earlier rows take precedence when
                    // spacing conflicts.
                    accepted.Add(final);
                    result.Points.Add(new LayoutPoint(final, row.Index, i));
                }
            }

            return result;
        }

        private static float ExtentOf(IReadOnlyList<Vec2> pts)
        {
            if (pts == null || pts.Count == 0) return 0f;
            float minX = float.MaxValue, maxX = float.MinValue;
            float minZ = float.MaxValue, maxZ = float.MinValue;
            foreach (var p in pts)
            {
                if (p.X < minX) minX = p.X; if (p.X > maxX) maxX = p.X;
                if (p.Z < minZ) minZ = p.Z; if (p.Z > maxZ) maxZ = p.Z;
            }
            return Math.Max(maxX - minX, maxZ - minZ);
        }

        /// <summary>Maximum offset any generated point can move from its grid slot.</summary>
        public static float MaxJitterOffset(LayoutRequest request)
        {
            // Half of the gap between the tighter spacing and MinDistance. Two neighbours each
            // moving this far still stay at least MinDistance apart. Example: spacing 2, row
            // spacing 2, min 1 gives 0.5.
            float slack = (Math.Min(request.Spacing, request.EffectiveRowSpacing) - request.MinDistance) * 0.5f;
            return slack > 0f ? slack : 0f;
        }

        private static bool TryPlace(
            LayoutRequest request, Vec2 gridPoint, int cell, float maxJitter,
            SpatialHash accepted, out Vec2 final)
        {
            if (request.Jitter <= 0f || maxJitter <= 0f)
            {
                final = gridPoint;
                return accepted.IsFree(final, request.MinDistance);
            }

            float amplitude = request.Jitter * maxJitter;
            // Low‑frequency warp gives neighbouring plants similar offsets (bunching)
            // while the per‑point term breaks up the regularity of a grid.
            float warpScale = request.WarpScale > 0.1f ? request.WarpScale : 6f;
            // The warp is scaled to 0.6 and the local term to 0.4, so their combined length is at
            // most 1 and the offset stays within the amplitude.
            Vec2 warp = Noise.SmoothVector2D(gridPoint.X / warpScale, gridPoint.Z / warpScale, request.Seed) * 0.6f;

            for (int attempt = 0; attempt < JitterRetries; attempt++)
            {
                // Each retry uses a different seed, giving a new disk sample for the same cell.
                uint s = request.Seed + (uint)attempt * 0x9E3779B9u;
                Vec2 local = Noise.InUnitDisk(cell, s) * 0.4f;
                Vec2 candidate = gridPoint + (warp + local) * amplitude;
                if (accepted.IsFree(candidate, request.MinDistance))
                {
                    final = candidate;
                    return true;
                }
            }

            // When every jittered candidate is blocked, the unjittered grid position is tried
            // last.
            final = gridPoint;
            return accepted.IsFree(final, request.MinDistance);
        }

        /// <summary>
        /// Cell id for a grid position. Quantised to 5 cm so edits that shift a row's
        /// start by floating error never change which noise value a point receives.
        /// </summary>
        private static int QuantizedId(Vec2 p)
        {
            // Scaling by 20 rounds to 5 cm cells.
            int qx = (int)Math.Round(p.X * 20f);
            int qz = (int)Math.Round(p.Z * 20f);
            unchecked { return qx * 73856093 ^ qz * 19349663; }
        }

        private struct RowCurve
        {
            public Polyline Curve;
            public int Index;
        }

        private static IEnumerable<RowCurve> BuildRows(LayoutRequest request, Polyline guide)
        {
            float rowSpacing = request.EffectiveRowSpacing;

            if (guide.IsClosed && request.Fill)
            {
                // Filling: concentric contours until the container stops accepting them.
                float inward = Offset.InwardSign(guide);
                yield return new RowCurve { Curve = guide, Index = 0 };

                // Each pass offsets the original guide by k row spacings instead of the previous
                // contour, so errors do not build up. The loop stops at the first k with no
                // surviving fragment, or at 200 rows.
                for (int k = 1; k < MaxContourRows; k++)
                {
                    var contours = Offset.OffsetPolyline(guide, inward * rowSpacing * k, request.Resolution);
                    bool any = false;
                    foreach (var c in contours)
                    {
                        if (c.IsDegenerate) continue;
                        any = true;
                        yield return new RowCurve { Curve = c, Index = k };
                    }
                    if (!any) break;
                }
                yield break;
            }

            // Explicit rows: Rows total lines spaced apart from one another, growing toward
            // the chosen side or centred on the guide.
            float sideSign = guide.IsClosed ? Offset.InwardSign(guide) : 1f;
            // On closed guides the sign is chosen so positive offsets mean inward, whatever the
            // winding.
            int count = Math.Max(1, request.Rows);
            for (int k = 0; k < count; k++)
            {
                int offset;
                switch (request.Side)
                {
                    case RowSide.Left: offset = k; break;
                    case RowSide.Right: offset = -k; break;
                    // Integer division centres the rows; an even count puts the extra row on the
                    // negative side. Example: 4 rows give offsets −1, 0, 1, 2.
                    default: offset = k - (count - 1) / 2; break;   // Auto: centred on the guide
                }

                if (offset == 0)
                {
                    yield return new RowCurve { Curve = guide, Index = 0 };
                    continue;
                }

                var variants = Offset.OffsetPolyline(guide, sideSign * rowSpacing * offset, request.Resolution);
                foreach (var v in variants)
                {
                    if (v.IsDegenerate) continue;
                    yield return new RowCurve { Curve = v, Index = offset };
                }
            }
        }

        /// <summary>Coarse grid of the points accepted so far, so each check is O(1).</summary>
        private sealed class SpatialHash
        {
            private readonly float _cell;
            private readonly Dictionary<long, List<Vec2>> _buckets = new Dictionary<long, List<Vec2>>();

            public SpatialHash(float cellSize) { _cell = cellSize; }

            /// <summary>
            /// The X cell fills the high 32 bits and the Z cell the low 32 bits, cast to uint to
            /// avoid sign extension, so keys are distinct.
            /// </summary>
            private long Key(int cx, int cz) { unchecked { return ((long)cx << 32) ^ (uint)cz; } }

            public void Add(Vec2 p)
            {
                long key = Key(Cell(p.X), Cell(p.Z));
                if (!_buckets.TryGetValue(key, out List<Vec2> list))
                {
                    list = new List<Vec2>();
                    _buckets[key] = list;
                }
                list.Add(p);
            }

            public bool IsFree(Vec2 p, float minDistance)
            {
                if (minDistance <= 0) return true;
                float limit = minDistance * minDistance;
                // Enough neighbouring cells are searched to cover MinDistance even when it is
                // larger than one cell.
                int reach = (int)Math.Ceiling(minDistance / _cell);
                int cx = Cell(p.X), cz = Cell(p.Z);

                for (int dx = -reach; dx <= reach; dx++)
                    for (int dz = -reach; dz <= reach; dz++)
                    {
                        if (!_buckets.TryGetValue(Key(cx + dx, cz + dz), out List<Vec2> list)) continue;
                        for (int i = 0; i < list.Count; i++)
                        {
                            // The strict comparison allows a point at exactly MinDistance.
                            if (Vec2.SqrDistance(list[i], p) < limit) return false;
                        }
                    }
                return true;
            }

            private int Cell(float v)
            {
                int c = (int)(v / _cell);
                return v < 0f && c * _cell != v ? c - 1 : c;   // floor for negatives
            }
        }
    }
}
