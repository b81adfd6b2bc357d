namespace AdvancedPlanting.Core
{
    /// <summary>
    /// The five ways a planting run can be laid out, in the order used by
    /// <see cref="PathModeExtensions.Next"/>.
    /// </summary>
    public enum PathMode
    {
        Segment = 0,   // Straight line between two ends
        Arc = 1,       // Circular arc through three points
        Circle = 2,    // Full circle through centre and a point on the edge
        Spline = 3,    // Catmull‑Rom polyline through free points
        Contour = 4    // Closed Catmull‑Rom loop through free points
    }

    /// <summary>Control‑point bookkeeping and display helpers derived from a mode.</summary>
    public static class PathModeExtensions
    {
        /// <summary>Minimum points a build needs before it can produce any geometry.</summary>
        public static int MinControlPoints(this PathMode mode)
        {
            switch (mode)
            {
                case PathMode.Segment: return 2;
                case PathMode.Arc: return 3;
                case PathMode.Circle: return 2;   // centre + edge
                case PathMode.Spline: return 2;
                case PathMode.Contour: return 3;
                default: return 2;
            }
        }

        /// <summary>Fixed point counts stop further mouse clicks once the mode is complete.</summary>
        public static int MaxControlPoints(this PathMode mode)
        {
            switch (mode)
            {
                case PathMode.Segment: return 2;
                case PathMode.Arc: return 3;
                case PathMode.Circle: return 2;
                default: return 0;   // unbounded
            }
        }

        /// <summary>Closed shapes wrap their own tangents instead of storing an end point.</summary>
        public static bool IsClosed(this PathMode mode)
        {
            return mode == PathMode.Circle || mode == PathMode.Contour;
        }

        /// <summary>Stable cycle order used by the panel's button.</summary>
        public static PathMode Next(this PathMode mode)
        {
            // The literal 5 must match the number of PathMode values; adding a mode without
            // updating it leaves the new mode out of the cycle.
            return (PathMode)(((int)mode + 1) % 5);
        }
    }
}
