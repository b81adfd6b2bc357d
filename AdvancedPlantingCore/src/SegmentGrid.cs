using System;
using System.Collections.Generic;

namespace AdvancedPlanting.Core
{
    /// <summary>Uniform grid over a polyline's edges. Answers "is there any track
    ///     segment within r of p?" by probing only the cells that the disc overlaps —
    ///     a few dozen point-segment tests, constant in track length, regardless of
    ///     how long the host's curve is.</summary>
    public sealed class SegmentGrid
    {
        private readonly IReadOnlyList<Vec2> _pts;
        private readonly int _edgeCount;
        private readonly float _cell;
        private readonly Dictionary<long, List<int>> _cells = new Dictionary<long, List<int>>();

        public SegmentGrid(Polyline polyline, float cellSize)
        {
            _pts = polyline.Points;
            // The 0.05 minimum keeps a zero or tiny cell size from dividing by zero or exploding
            // the cell count.
            _cell = Math.Max(0.05f, cellSize);
            int n = _pts.Count;
            // A closed path adds the edge from the last point back to the first; fewer than two
            // points gives no edges.
            _edgeCount = polyline.IsClosed ? n : Math.Max(0, n - 1);

            for (int e = 0; e < _edgeCount; e++)
            {
                Vec2 a = _pts[e], b = _pts[(e + 1) % n];
                // An edge is added to every cell of its bounding box, which may include cells it
                // never crosses; the exact distance test in the query filters those out.
                int x0 = Cell(Math.Min(a.X, b.X)), x1 = Cell(Math.Max(a.X, b.X));
                int z0 = Cell(Math.Min(a.Z, b.Z)), z1 = Cell(Math.Max(a.Z, b.Z));
                for (int cx = x0; cx <= x1; cx++)
                    for (int cz = z0; cz <= z1; cz++)
                        Bucket(cx, cz).Add(e);
            }
        }

        /// <summary>True if any stored edge passes strictly within <paramref name="radius"/>
        ///     of <paramref name="p"/>. Checks only the covering cells; exact for the
        ///     whole disc, since a point inside the disc sits in a cell the loop visits.</summary>
        public bool AnyCloserThan(Vec2 p, float radius)
        {
            // The test is strict, so no point is closer than zero.
            if (radius <= 0f) return false;
            // Rounds up so the probed square covers the whole disc; radius 1.2 with cell 0.5 gives
            // span 3, a 7×7 block.
            int span = (int)Math.Ceiling(radius / _cell);
            int cx = Cell(p.X), cz = Cell(p.Z);
            int n = _pts.Count;
            for (int x = cx - span; x <= cx + span; x++)
                for (int z = cz - span; z <= cz + span; z++)
                {
                    if (!_cells.TryGetValue(Key(x, z), out List<int> es)) continue;
                    foreach (int e in es)
                        if (Polyline.DistancePointSegment(p, _pts[e], _pts[(e + 1) % n]) < radius)
                            return true;
                }
            return false;
        }

        private List<int> Bucket(int x, int z)
        {
            long k = Key(x, z);
            if (!_cells.TryGetValue(k, out List<int> b))
                _cells[k] = b = new List<int>(4);
            return b;
        }

        /// <summary>
        /// Floor rather than truncation, so -0.3 with cell 1 lands in cell -1, not 0.
        /// </summary>
        private int Cell(float v) => (int)Math.Floor(v / _cell);

        /// <summary>
        /// x fills the high 32 bits and z is cast to uint first, so a negative z cannot sign-extend
        /// over x; every (x, z) pair gets a distinct key.
        /// </summary>
        private static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;
    }
}
