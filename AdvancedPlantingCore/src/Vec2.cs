using System;

namespace AdvancedPlanting.Core
{
    /// <summary>A point or direction on the ground plane, X and Z of the world.</summary>
    public readonly struct Vec2
    {
        public readonly float X;
        public readonly float Z;

        public Vec2(float x, float z)
        {
            X = x;
            Z = z;
        }

        public static Vec2 Zero => new Vec2(0f, 0f);

        public float SqrLength => X * X + Z * Z;

        /// <summary>Unit vector in the same direction; a zero vector stays zero.</summary>
        public Vec2 Normalized
        {
            get
            {
                float length = (float)Math.Sqrt(SqrLength);
                return length > 1e-12f ? new Vec2(X / length, Z / length) : Zero;
            }
        }

        /// <summary>Left-hand normal; it points inward on a counter-clockwise loop.</summary>
        public Vec2 PerpLeft => new Vec2(-Z, X);

        public static float Distance(Vec2 a, Vec2 b) => (float)Math.Sqrt(SqrDistance(a, b));

        public static float SqrDistance(Vec2 a, Vec2 b) => (a - b).SqrLength;

        public static Vec2 Lerp(Vec2 a, Vec2 b, float t) => new Vec2(a.X + (b.X - a.X) * t, a.Z + (b.Z - a.Z) * t);

        public static float Dot(Vec2 a, Vec2 b) => a.X * b.X + a.Z * b.Z;

        /// <summary>Z component of the 3D cross product; positive when b turns counter-clockwise from a.</summary>
        public static float Cross(Vec2 a, Vec2 b) => a.X * b.Z - a.Z * b.X;

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.X + b.X, a.Z + b.Z);

        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.X - b.X, a.Z - b.Z);

        public static Vec2 operator *(Vec2 v, float s) => new Vec2(v.X * s, v.Z * s);
    }
}
