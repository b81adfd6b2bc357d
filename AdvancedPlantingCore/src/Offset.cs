using System;
using System.Collections.Generic;

namespace AdvancedPlanting.Core
{
    /// <summary>
    /// Offsets a polyline to either side along its local normal. Used for additional
    /// rows of the same mode: a contour produces concentric contours, everything else
    /// produces a parallel line on the same side.
    ///
    /// Near tight bends the naive offset self‑intersects; the loop is split at those
    /// points and only the verified fragments are returned, so densification never
    /// creates a second row that crosses itself or the original guide.
    /// </summary>
    public static class Offset
    {
        public static List<Polyline> OffsetPolyline(Polyline source, float distance, float resolution = CurveBuilder.DefaultResolution)
        {
            var result = new List<Polyline>();
            if (source == null || source.IsDegenerate) return result;
            if (Math.Abs(distance) < 1e-5f)
            {
                result.Add(source);
                return result;
            }

            Polyline dense = source.Densify(resolution);
            // The clearance test allows 2% plus one resolution step of slack, so points sampled
            // from the guide itself at the exact distance are not rejected. Example: distance 2,
            // resolution 0.1 gives 1.86.
            float distanceToTest = Math.Abs(distance) * 0.98f - resolution;
            if (distanceToTest < 0) distanceToTest = 0;

            float guideLength = dense.Length;
            int guideSteps = Math.Max(2, (int)Math.Ceiling(guideLength / resolution));
            if (dense.IsClosed) guideSteps = Math.Max(3, guideSteps);

            // Only genuinely close areas need the denser sampling cost.
            float testResolution = Math.Min(2f, Math.Max(resolution, Math.Abs(distance) * 0.15f));
            var pool = testResolution > resolution * 1.5f ? dense.Resample(testResolution) : dense;
            var sparseGrid = new SegmentGrid(pool, Math.Max(resolution * 2f, distanceToTest * 0.5f));

            var kept = new List<Vec2>();
            var pieces = new List<List<Vec2>>();
            // Whether the samples on both sides of a closed loop's seam survived.
            bool seamKept = true;
            // An open line samples both ends (steps + 1 samples); a closed loop leaves out the end
            // that would repeat its start.
            int steps = dense.IsClosed ? guideSteps : guideSteps + 1;

            for (int i = 0; i < steps; i++)
            {
                float dist = dense.IsClosed
                    ? guideLength * i / guideSteps
                    : Math.Min(guideLength, guideLength * i / guideSteps);
                Vec2 p = dense.PointAt(dist) + dense.NormalAt(dist) * distance;
                // A sample too close to the guide means the offset folded over a tight bend; the
                // current run is ended there and a new fragment starts after the gap.
                if (sparseGrid.AnyCloserThan(p, distanceToTest))
                {
                    if (i == 0 || i == steps - 1) seamKept = false;
                    if (kept.Count > 0) { pieces.Add(kept); kept = new List<Vec2>(); }
                    continue;
                }
                kept.Add(p);
            }

            if (kept.Count > 0) pieces.Add(kept);
            if (pieces.Count == 0) return result;

            // A closed guide whose offset is one intact ring stays a ring; a ring the
            // gap‑check tore up is rejoined at the seam instead of returned as
            // separate rows with gaps where the original did not have any.
            if (dense.IsClosed)
            {
                // Every sample survived, so the offset is kept as a closed ring.
                if (pieces.Count == 1 && pieces[0].Count == steps)
                {
                    result.Add(new Polyline(pieces[0], true));
                    return result;
                }

                if (pieces.Count > 1 && seamKept)
                {
                    // On a loop whose seam survived, the first and last fragments meet there, so
                    // the last one is joined onto the front of the first.
                    var last = pieces[pieces.Count - 1];
                    last.AddRange(pieces[0]);
                    pieces[0] = last;
                    pieces.RemoveAt(pieces.Count - 1);
                }
            }

            foreach (var piece in pieces)
            {
                var line = new Polyline(piece, false);
                if (!line.IsDegenerate) result.Add(line);
            }
            return result;
        }

        /// <summary>
        /// Sign that pushes a closed guide inward. Negative values push outward.
        /// The sign follows the winding direction so "+2m" always means "inside by 2m"
        /// regardless of whether the shape was drawn clockwise or counter‑clockwise.
        /// </summary>
        public static float InwardSign(Polyline closed)
        {
            if (closed == null || !closed.IsClosed) return 1f;
            // A counter-clockwise loop has positive area, and for it the left-hand normal points
            // inward.
            return closed.SignedArea() >= 0f ? 1f : -1f;
        }
    }
}
