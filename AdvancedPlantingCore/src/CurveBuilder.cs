/*
 * Converts clicked control points into an evaluated polyline for each path mode. Build first trims
 * the input to the mode's maximum count and returns an empty open polyline if too few points
 * remain. It then dispatches to a densified straight segment, an arc through three points found by
 * TryCircumcircle, a centre-and-edge circle, or an open or closed centripetal Catmull-Rom spline.
 * Every curved builder derives its sample count from arc or chord length divided by the
 * resolution, with a per-shape minimum. The class holds only constants, so calls share no state.
 */
using System;
using System.Collections.Generic;

namespace AdvancedPlanting.Core
{
    /// <summary>
    /// Turns click positions into the control polygon of a mode and evaluates it
    /// into a polyline. All geometry is 2D over terrain X/Z.
    /// </summary>
    public static class CurveBuilder
    {
        /// <summary>Default resolution in metres used when none is supplied.</summary>
        public const float DefaultResolution = 0.1f;

        private const float Tau = 6.2831855f;

        /// <summary>Builds the evaluated curve for <paramref name="mode"/> from its control points.</summary>
        public static Polyline Build(PathMode mode, IReadOnlyList<Vec2> controlPoints, float resolution = DefaultResolution)
        {
            if (controlPoints == null) throw new ArgumentNullException(nameof(controlPoints));
            // A non-positive resolution would make the step counts divide by zero or go negative,
            // so it is replaced by the 0.1 m default instead of being rejected.
            if (resolution <= 0) resolution = DefaultResolution;

            // Trimming runs before the minimum check, so surplus clicks in a fixed-count mode are
            // ignored; for example, four points in Arc mode become the first three.
            List<Vec2> pts = TrimToMode(mode, controlPoints);
            if (pts.Count < mode.MinControlPoints())
            {
                return new Polyline(Array.Empty<Vec2>(), false);
            }

            switch (mode)
            {
                case PathMode.Segment:
                    return new Polyline(new[] { pts[0], pts[pts.Count - 1] }, false).Densify(resolution);
                case PathMode.Arc:
                    return BuildArc(pts[0], pts[1], pts[2], false, resolution);
                case PathMode.Circle:
                    return BuildCircle(pts[0], pts[1], resolution);
                case PathMode.Spline:
                    return BuildCatmullRom(pts, false, resolution);
                case PathMode.Contour:
                    return BuildCatmullRom(pts, true, resolution);
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        private static List<Vec2> TrimToMode(PathMode mode, IReadOnlyList<Vec2> controlPoints)
        {
            int max = mode.MaxControlPoints();
            var result = new List<Vec2>(controlPoints.Count);
            for (int i = 0; i < controlPoints.Count; i++)
            {
                // Spline and Contour report a maximum of 0, so this guard never triggers and every
                // point is copied.
                if (max > 0 && result.Count >= max) break;
                result.Add(controlPoints[i]);
            }
            return result;
        }

        /// <summary>
        /// Circumcentre of three points. Returns false when the points are nearly collinear,
        /// in which case the caller falls back to a straight polyline.
        /// </summary>
        public static bool TryCircumcircle(Vec2 a, Vec2 b, Vec2 c, out Vec2 center, out float radius)
        {
            // d is zero exactly when the three points are collinear. Below 1e-6 the centre
            // division below would blow up, so this case reports failure.
            float d = 2f * (a.X * (b.Z - c.Z) + b.X * (c.Z - a.Z) + c.X * (a.Z - b.Z));
            if (Math.Abs(d) < 1e-6f)
            {
                center = Vec2.Zero;
                radius = 0f;
                return false;
            }

            float aa = a.SqrLength, bb = b.SqrLength, cc = c.SqrLength;
            // Example: a=(0,0), b=(1,0), c=(0,1) gives d=2, aa=0, bb=1 and cc=1, so x=0.5 and
            // z=0.5, and the radius is about 0.707.
            float x = (aa * (b.Z - c.Z) + bb * (c.Z - a.Z) + cc * (a.Z - b.Z)) / d;
            float z = (aa * (c.X - b.X) + bb * (a.X - c.X) + cc * (b.X - a.X)) / d;
            center = new Vec2(x, z);
            radius = Vec2.Distance(center, a);

            // Even when d passes, radii outside 1e-4 to 100000 return false. Nearly collinear
            // points that would yield an enormous circle then take the straight fallback, while
            // center and radius are still filled in.
            return radius > 1e-4f && radius < 100000f;
        }

        private static Polyline BuildArc(Vec2 start, Vec2 mid, Vec2 end, bool fullCircle, float resolution)
        {
            if (!TryCircumcircle(start, mid, end, out Vec2 center, out float radius))
            {
                return new Polyline(new[] { start, mid, end }, false).Densify(resolution);
            }

            float startAngle = (float)Math.Atan2(start.Z - center.Z, start.X - center.X);
            float midAngle = (float)Math.Atan2(mid.Z - center.Z, mid.X - center.X);
            float endAngle = (float)Math.Atan2(end.Z - center.Z, end.X - center.X);

            // Sweep direction is decided by choosing the turn that contains the middle point.
            float positiveSweep = Wrap(endAngle - startAngle);          // [0, 2π)
            // The arc runs from start at startAngle + 0, heading toward end at startAngle +
            // positiveSweep. Example: start 0, end π/2 and mid π/4 give a sweep of π/2. Moving mid
            // to π gives a sweep of π/2−2π = −3π/2, which goes the other way round and still
            // passes through mid.
            bool positiveContains = Wrap(midAngle - startAngle) <= positiveSweep;

            float sweep = positiveContains ? positiveSweep : positiveSweep - Tau;
            if (fullCircle)
            {
                sweep = positiveContains ? Tau : -Tau;
            }

            float arcLength = Math.Abs(sweep) * radius;
            // The floor of 8 stops short arcs collapsing into a few chords. For example, radius 2
            // with sweep π/2 is about 3.14 m, which gives 32 steps at 0.1 m.
            int steps = Math.Max(8, (int)Math.Ceiling(arcLength / resolution));

            var pts = new List<Vec2>(steps + 1);
            // A full circle omits the last sample because it would repeat the first. An open arc
            // keeps both ends, giving steps+1 points.
            int count = fullCircle ? steps : steps + 1;
            for (int i = 0; i < count; i++)
            {
                float a = startAngle + sweep * i / steps;
                pts.Add(new Vec2(center.X + radius * (float)Math.Cos(a), center.Z + radius * (float)Math.Sin(a)));
            }
            return new Polyline(pts, fullCircle);
        }

        /// <summary>Evaluates a circle given its centre and one point on its edge.</summary>
        public static Polyline BuildCircle(Vec2 center, Vec2 edge, float resolution)
        {
            float radius = Vec2.Distance(center, edge);
            // A radius under 1 mm yields a single-point polyline, which reports IsDegenerate.
            if (radius < 0.001f) return new Polyline(new[] { center }, false);

            float start = (float)Math.Atan2(edge.Z - center.Z, edge.X - center.X);
            // Example: radius 1 at 0.1 m gives ceil(62.83) = 63 points, and tiny circles still get
            // 12.
            int steps = Math.Max(12, (int)Math.Ceiling(Tau * radius / resolution));
            var pts = new List<Vec2>(steps);
            for (int i = 0; i < steps; i++)
            {
                // Sampling starts at the edge point's angle, so the first output point is the
                // clicked edge point.
                float a = start + Tau * i / steps;
                pts.Add(new Vec2(center.X + radius * (float)Math.Cos(a), center.Z + radius * (float)Math.Sin(a)));
            }
            return new Polyline(pts, true);
        }

        private static float Wrap(float angle)
        {
            // C# % keeps the dividend's sign, so negative results are shifted up; for example,
            // −π/2 becomes 3π/2.
            angle %= Tau;
            if (angle < 0) angle += Tau;
            return angle;
        }

        /// <summary>
        /// Evaluates a centripetal Catmull‑Rom spline through the control points.
        /// When <paramref name="closed"/> is set the curve loops back to the start.
        /// </summary>
        public static Polyline BuildCatmullRom(IReadOnlyList<Vec2> control, bool closed, float resolution)
        {
            var pts = new List<Vec2>(control.Count);
            foreach (var p in control)
            {
                // Consecutive points within 1e-4 m are dropped, because a zero-length span would
                // collapse its knot interval.
                if (pts.Count == 0 || Vec2.SqrDistance(pts[pts.Count - 1], p) > 1e-8f)
                {
                    pts.Add(p);
                }
            }
            // On a loop, a last point that repeats the first is redundant, since the wrap-around
            // span already joins them.
            if (closed && pts.Count > 2 && Vec2.SqrDistance(pts[0], pts[pts.Count - 1]) <= 1e-8f)
            {
                pts.RemoveAt(pts.Count - 1);
            }

            if (pts.Count < 2)
            {
                return new Polyline(pts, false);
            }

            // A two‑point open spline degenerates to a line; skip the machinery.
            if (pts.Count == 2 && !closed)
            {
                return new Polyline(pts, false).Densify(resolution);
            }

            // Only two distinct points can reach here, and they cannot form a loop, so they are
            // returned as an open densified line.
            if (closed && pts.Count < 3)
            {
                return new Polyline(pts, false).Densify(resolution);
            }

            var result = new List<Vec2>();
            int n = pts.Count;
            // A closed loop has n spans including last-to-first; an open curve has n−1.
            int spanCount = closed ? n : n - 1;

            for (int i = 0; i < spanCount; i++)
            {
                Vec2 p0 = GetControl(pts, i - 1, closed);
                Vec2 p1 = GetControl(pts, i, closed);
                Vec2 p2 = GetControl(pts, i + 1, closed);
                Vec2 p3 = GetControl(pts, i + 2, closed);

                float chord = Vec2.Distance(p1, p2);
                // Each span emits t in [0,1) and at least 4 samples. A span's end point therefore
                // comes from the next span's t=0, so there are no duplicates. For example, a 1 m
                // chord at 0.1 m gives 10 samples.
                int steps = Math.Max(4, (int)Math.Ceiling(chord / resolution));

                for (int s = 0; s < steps; s++)
                {
                    float t = (float)s / steps;
                    result.Add(EvaluateCentripetal(p0, p1, p2, p3, t));
                }
            }

            if (!closed)
            {
                // No span reaches t=1, so an open curve's final control point is appended here.
                result.Add(pts[pts.Count - 1]);
            }

            return new Polyline(result, closed);
        }

        private static Vec2 GetControl(List<Vec2> pts, int index, bool closed)
        {
            int n = pts.Count;
            if (closed)
            {
                // Indices wrap on loops: −1 maps to n−1, and n maps to 0.
                index %= n;
                if (index < 0) index += n;
                return pts[index];
            }

            if (index < 0)
            {
                // Missing end neighbours are mirrored; pts[0]=(0,0) and pts[1]=(1,0) give (−1,0).
                return pts[0] + (pts[0] - pts[1]);
            }
            if (index >= n)
            {
                return pts[n - 1] + (pts[n - 1] - pts[n - 2]);
            }
            return pts[index];
        }

        private static Vec2 EvaluateCentripetal(Vec2 p0, Vec2 p1, Vec2 p2, Vec2 p3, float t)
        {
            float t0 = 0f;
            // Alpha 0.5 spaces the knots by the square root of the chord, so a 4 m chord advances
            // the knot by 2.
            float t1 = t0 + Knot(p0, p1, 0.5f);
            float t2 = t1 + Knot(p1, p2, 0.5f);
            float t3 = t2 + Knot(p2, p3, 0.5f);

            // Maps t in [0,1] onto [t1,t2], the knot range of the p1–p2 span.
            float tt = t1 + (t2 - t1) * t;

            if (t2 - t1 < 1e-6f)
            {
                return Vec2.Lerp(p1, p2, t);
            }

            // Three blends, then two, then one evaluate the cubic at tt. The result equals p1 at
            // tt=t1 and p2 at tt=t2.
            Vec2 a1 = Blend(p0, p1, t0, t1, tt);
            Vec2 a2 = Blend(p1, p2, t1, t2, tt);
            Vec2 a3 = Blend(p2, p3, t2, t3, tt);

            Vec2 b1 = Blend(a1, a2, t0, t2, tt);
            Vec2 b2 = Blend(a2, a3, t1, t3, tt);

            return Blend(b1, b2, t1, t2, tt);
        }

        private static float Knot(Vec2 a, Vec2 b, float alpha)
        {
            // The 1e-5 clamp keeps coincident neighbours from producing a zero knot gap.
            return (float)Math.Pow(Math.Max(Vec2.Distance(a, b), 1e-5f), alpha);
        }

        private static Vec2 Blend(Vec2 a, Vec2 b, float ta, float tb, float t)
        {
            float denom = tb - ta;
            // Knots only increase, so this catches near-equal knots where dividing would give
            // infinities.
            if (denom < 1e-6f)
            {
                return a;
            }
            return a * ((tb - t) / denom) + b * ((t - ta) / denom);
        }
    }
}
