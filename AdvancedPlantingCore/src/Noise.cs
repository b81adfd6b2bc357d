using System;

namespace AdvancedPlanting.Core
{
    /// <summary>
    /// Deterministic value noise keyed by position rather than object identity.
    ///
    /// Edits and terrain modifications reuse the points a mode has already produced.
    /// If the jitter were a shared Random instance, deleting one point on a spline
    /// would shift the jitter of every point after it. Keying the noise to the
    /// quantised position keeps untouched regions bit‑identical across regenerations.
    /// </summary>
    public static class Noise
    {
        /// <summary>Integer avalanche hash producing a uniformly distributed 32‑bit value.</summary>
        public static uint Hash(int position, uint seed)
        {
            unchecked
            {
                // Every step uses wrapping 32-bit arithmetic; the unchecked block keeps overflow
                // from throwing if the project turns on checked arithmetic.
                uint h = (uint)position * 0xB5297A4Du + seed;
                h = (h ^ (h >> 8)) + 0x68E31DA4u;
                h = (h ^ (h << 8)) * 0x1B56C4E9u;
                return h ^ (h >> 8);
            }
        }

        public static uint Hash(int x, int y, uint seed)
        {
            unchecked
            {
                // Folds the two coordinates into one key before hashing. Distinct pairs can
                // collide, which only repeats a noise value.
                return Hash(x + 198491317 * y, seed);
            }
        }

        /// <summary>Maps a hash to a float in [0, 1].</summary>
        public static float Float01(int position, uint seed)
        {
            // Dividing by uint.MaxValue includes both 0 and 1. Float rounding means values near
            // the top can round to exactly 1.
            return Hash(position, seed) / (float)uint.MaxValue;
        }

        /// <summary>Maps a two‑dimensional hash to a float in [0, 1].</summary>
        public static float Float01(int x, int y, uint seed)
        {
            return Hash(x, y, seed) / (float)uint.MaxValue;
        }

        /// <summary>Signed counterpart of <see cref="Float01(int,uint)"/>.</summary>
        public static float FloatSigned(int position, uint seed)
        {
            return Float01(position, seed) * 2f - 1f;
        }

        /// <summary>Uniform point inside the unit disk.</summary>
        public static Vec2 InUnitDisk(int position, uint seed)
        {
            // The square root on the radius spreads samples evenly by area; a linear radius would
            // crowd them toward the centre.
            float r = (float)Math.Sqrt(Float01(position, seed));
            // Offsetting the seed gives the angle its own hash stream, so it does not repeat the
            // radius value.
            float theta = Float01(position, seed + 0x9E3779B9u) * 2f * (float)Math.PI;
            return new Vec2(r * (float)Math.Cos(theta), r * (float)Math.Sin(theta));
        }

        /// <summary>Two‑dimensional smooth value noise in [-1, 1].</summary>
        public static float Smooth2D(float x, float y, uint seed)
        {
            int x0 = FloorToInt(x);
            int y0 = FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;

            float sx = Fade(fx);
            float sy = Fade(fy);

            float v00 = Float01(x0, y0, seed);
            float v10 = Float01(x0 + 1, y0, seed);
            float v01 = Float01(x0, y0 + 1, seed);
            float v11 = Float01(x0 + 1, y0 + 1, seed);

            float a = v00 + (v10 - v00) * sx;
            float b = v01 + (v11 - v01) * sx;
            // Bilinear blend of the four corner values using eased weights, then rescaled from [0,
            // 1] to [-1, 1].
            return (a + (b - a) * sy) * 2f - 1f;
        }

        /// <summary>Smooth noise expanded into a 2D offset field.</summary>
        public static Vec2 SmoothVector2D(float x, float y, uint seed)
        {
            return new Vec2(
                Smooth2D(x, y, seed),
                Smooth2D(x, y, seed + 0x7F4A7C15u)
            );
        }

        private static float Fade(float t)
        {
            // Quintic ease 6t⁵ − 15t⁴ + 10t³. Its first and second derivatives are zero at 0 and
            // 1, so the noise shows no creases at lattice lines.
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static int FloorToInt(float v)
        {
            // A cast truncates toward zero, so negative values are stepped down by one. Example:
            // −1.5 casts to −1, then becomes −2.
            int i = (int)v;
            return v < i ? i - 1 : i;
        }
    }
}
