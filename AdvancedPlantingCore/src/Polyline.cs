using System;
using System.Collections.Generic;

namespace AdvancedPlanting.Core
{
    /// <summary>
    /// An evaluated open or closed polyline with cumulative arc length.
    /// </summary>
    public sealed class Polyline
    {
        private readonly List<Vec2> _points;
        private readonly float[] _cumulative;

        public bool IsClosed { get; }
        public IReadOnlyList<Vec2> Points => _points;
        public int Count => _points.Count;
        public float Length { get; }

        public Polyline(IEnumerable<Vec2> points, bool closed)
        {
            _points = RemoveDuplicates(points, closed);
            // Fewer than three distinct points cannot form a loop, so the polyline is then treated
            // as open.
            IsClosed = closed && _points.Count >= 3;

            // A closed line has one extra edge back to the first point; its length is included in
            // Length.
            int edges = IsClosed ? _points.Count : Math.Max(0, _points.Count - 1);
            _cumulative = new float[edges + 1];

            float total = 0f;
            for (int i = 0; i < edges; i++)
            {
                Vec2 a = _points[i];
                Vec2 b = _points[(i + 1) % _points.Count];
                total += Vec2.Distance(a, b);
                _cumulative[i + 1] = total;
            }
            Length = total;
        }

        private static List<Vec2> RemoveDuplicates(IEnumerable<Vec2> points, bool closed)
        {
            var clean = new List<Vec2>();
            foreach (var p in points)
            {
                if (clean.Count == 0 || Vec2.SqrDistance(clean[clean.Count - 1], p) > 1e-8f)
                {
                    clean.Add(p);
                }
            }
            // A closing point equal to the first one is implicit for closed lines.
            if (closed && clean.Count > 2 && Vec2.SqrDistance(clean[0], clean[clean.Count - 1]) <= 1e-8f)
            {
                clean.RemoveAt(clean.Count - 1);
            }
            return clean;
        }

        /// <summary>True when the line has no meaningful extent (fewer than two points or no length).</summary>
        public bool IsDegenerate => _points.Count < 2 || Length < 1e-5f;

        /// <summary>Position at the given arc length. Closed lines wrap around.</summary>
        public Vec2 PointAt(float distance)
        {
            if (_points.Count == 0) return Vec2.Zero;
            if (_points.Count == 1 || Length <= 0f) return _points[0];

            distance = NormalizeDistance(distance);
            int edge = FindEdge(distance);

            float start = _cumulative[edge];
            float end = _cumulative[edge + 1];
            float edgeLen = end - start;
            float local = edgeLen <= 0f ? 0f : (distance - start) / edgeLen;

            Vec2 a = _points[edge];
            Vec2 b = _points[(edge + 1) % _points.Count];
            return Vec2.Lerp(a, b, local);
        }

        /// <summary>Unit tangent pointing in the direction of travel.</summary>
        public Vec2 TangentAt(float distance)
        {
            if (_points.Count < 2 || Length <= 0f)
            {
                return new Vec2(1f, 0f);
            }

            distance = NormalizeDistance(distance);
            int edge = FindEdge(distance);

            Vec2 tangent = EdgeDirection(edge);

            // At vertices blend the two adjacent edges so plants do not flip 90° at corners.
            float edgeStart = _cumulative[edge];
            float edgeEnd = _cumulative[edge + 1];
            // Vertex blending is skipped at the true ends of an open line, since there is no
            // adjacent edge there.
            bool atStart = distance - edgeStart < 1e-3f && (IsClosed || edge > 0);
            bool atEnd = edgeEnd - distance < 1e-3f && (IsClosed || edge < EdgeCount - 1);

            if (atStart)
            {
                int prev = (edge - 1 + EdgeCount) % EdgeCount;
                tangent = (EdgeDirection(prev) + tangent).Normalized;
            }
            else if (atEnd)
            {
                int next = (edge + 1) % EdgeCount;
                tangent = (tangent + EdgeDirection(next)).Normalized;
            }

            // Opposite edges, as at a hairpin, cancel to zero, so the plain edge direction is used
            // instead.
            return tangent.SqrLength < 1e-8f ? EdgeDirection(edge) : tangent;
        }

        /// <summary>Left‑hand normal at the given arc length (in the horizontal plane).</summary>
        public Vec2 NormalAt(float distance)
        {
            return TangentAt(distance).PerpLeft;
        }

        private int EdgeCount => _cumulative.Length - 1;

        private Vec2 EdgeDirection(int edge)
        {
            Vec2 a = _points[edge];
            Vec2 b = _points[(edge + 1) % _points.Count];
            return (b - a).Normalized;
        }

        private float NormalizeDistance(float distance)
        {
            if (IsClosed)
            {
                // Closed lines wrap any distance, negative included, onto the loop; open lines
                // clamp it to the ends.
                distance %= Length;
                if (distance < 0) distance += Length;
                return distance;
            }
            if (distance < 0f) return 0f;
            if (distance > Length) return Length;
            return distance;
        }

        private int FindEdge(float distance)
        {
            int lo = 0;
            // Binary search for the last edge whose start is at or below the distance; hi stops at
            // the last edge, so distance = Length maps onto that edge.
            int hi = _cumulative.Length - 2;
            while (lo < hi)
            {
                // The midpoint rounds up so lo = mid always makes progress.
                int mid = (lo + hi + 1) >> 1;
                if (_cumulative[mid] <= distance) lo = mid;
                else hi = mid - 1;
            }
            return lo;
        }

        /// <summary>
        /// Shoelace area in 2D. Positive values mean counter‑clockwise winding.
        /// </summary>
        public float SignedArea()
        {
            if (_points.Count < 3) return 0f;
            float sum = 0f;
            for (int i = 0; i < _points.Count; i++)
            {
                Vec2 a = _points[i];
                Vec2 b = _points[(i + 1) % _points.Count];
                sum += Vec2.Cross(a, b);
            }
            return sum * 0.5f;
        }

        /// <summary>
        /// Shortest distance from a point to the polyline, tested segment by segment.
        /// </summary>
        public float DistanceTo(Vec2 p)
        {
            if (_points.Count == 0) return float.PositiveInfinity;
            if (_points.Count == 1) return Vec2.Distance(p, _points[0]);

            float best = float.PositiveInfinity;
            for (int e = 0; e < EdgeCount; e++)
            {
                Vec2 a = _points[e];
                Vec2 b = _points[(e + 1) % _points.Count];
                float d = DistancePointSegment(p, a, b);
                if (d < best) best = d;
            }
            return best;
        }

        public static float DistancePointSegment(Vec2 p, Vec2 a, Vec2 b)
        {
            Vec2 ab = b - a;
            float len2 = ab.SqrLength;
            if (len2 <= 1e-12f) return Vec2.Distance(p, a);

            float t = Vec2.Dot(p - a, ab) / len2;
            if (t < 0f) t = 0f;
            else if (t > 1f) t = 1f;
            return Vec2.Distance(p, a + ab * t);
        }

        /// <summary>
        /// Evenly spaced positions along the line, about <paramref name="spacing"/> apart.
        /// Closed lines sample exactly on the loop; open lines always include both ends
        /// and the spacing is stretched slightly so the final gap is not tiny.
        /// </summary>
        public List<float> EvenDistances(float spacing)
        {
            var result = new List<float>();
            if (IsDegenerate || spacing <= 0f)
            {
                if (_points.Count > 0) result.Add(0f);
                return result;
            }

            if (IsClosed)
            {
                // The small epsilon stops a length that is an exact multiple of spacing from
                // losing a step to float error. Example: length 10, spacing 3 gives 3 steps of
                // 3.33.
                int steps = Math.Max(1, (int)Math.Floor(Length / spacing + 1e-4f));
                float step = Length / steps;
                for (int i = 0; i < steps; i++)
                {
                    result.Add(i * step);
                }
            }
            else
            {
                int steps = Math.Max(1, (int)Math.Floor(Length / spacing + 1e-4f));
                float step = Length / steps;
                for (int i = 0; i <= steps; i++)
                {
                    // The clamp keeps float rounding on the last sample from going past the end.
                    result.Add(Math.Min(Length, i * step));
                }
            }

            return result;
        }

        /// <summary>Resamples the polyline at a constant arc‑length step.</summary>
        public Polyline Resample(float step)
        {
            if (IsDegenerate || step <= 0f) return this;

            var pts = new List<Vec2>();
            foreach (float d in EvenDistances(step))
            {
                pts.Add(PointAt(d));
            }
            return new Polyline(pts, IsClosed);
        }

        /// <summary>
        /// Densifies without changing the exact corner vertices, capping the distance
        /// between consecutive points. Used before proximity tests so a coarse spline
        /// segment cannot hide a close approach by only testing its endpoints.
        /// </summary>
        public Polyline Densify(float maxEdge)
        {
            if (IsDegenerate || maxEdge <= 0f) return this;

            var pts = new List<Vec2>();
            for (int e = 0; e < EdgeCount; e++)
            {
                Vec2 a = _points[e];
                Vec2 b = _points[(e + 1) % _points.Count];
                float edgeLen = Vec2.Distance(a, b);
                // Each edge is split into equal parts no longer than maxEdge, keeping the original
                // vertices. Example: a 0.25 m edge at 0.1 gives 3 parts.
                int extra = Math.Max(1, (int)Math.Ceiling(edgeLen / maxEdge));
                for (int k = 0; k < extra; k++)
                {
                    pts.Add(Vec2.Lerp(a, b, (float)k / extra));
                }
            }
            if (!IsClosed) pts.Add(_points[_points.Count - 1]);
            return new Polyline(pts, IsClosed);
        }
    }
}
