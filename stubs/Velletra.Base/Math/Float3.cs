// Part of the stand-in for the absent Velletra.Base library.
using System;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A 3D vector or point of floats.
    /// </summary>
    public struct Float3 : IBinaryStreamSerializable
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>Takes doubles so that int, float and double arguments all fit; stored as floats.</summary>
        public Float3(double x, double y, double z)
        {
            X = (float)x;
            Y = (float)y;
            Z = (float)z;
        }

        public static Float3 Origin => new Float3(0, 0, 0);
        public static Float3 XAxis => new Float3(1, 0, 0);
        public static Float3 YAxis => new Float3(0, 1, 0);
        public static Float3 ZAxis => new Float3(0, 0, 1);
        public static Float3 NegYAxis => new Float3(0, -1, 0);
        public static Float3 NegZAxis => new Float3(0, 0, -1);

        /// <summary>
        /// The point at the given distance from the origin. Y is up: polar is the elevation above the
        /// XZ plane (-pi/2 to pi/2) and azimuth turns about Y from +X towards -Z, so that the rings the
        /// procedural disc and dome build face +Y.
        /// </summary>
        public static Float3 FromPolar(float azimuth, float polar, float radius)
        {
            float horizontal = radius * MathF.Cos(polar);
            return new Float3(horizontal * MathF.Cos(azimuth), radius * MathF.Sin(polar), -horizontal * MathF.Sin(azimuth));
        }

        /// <summary>The elevation of the vector above the XZ plane, from -pi/2 to pi/2 (the inverse of FromPolar's polar).</summary>
        public static float CalculatePsi(Float3 v)
        {
            return MathF.Atan2(v.Y, MathF.Sqrt(v.X * v.X + v.Z * v.Z));
        }

        /// <summary>a at t = 0, b at t = 1.</summary>
        public static Float3 Lerp(Float3 a, Float3 b, float t) => a + (b - a) * t;

        public static Float3 Subtract(Float3 a, Float3 b) => a - b;

        public static float Dot(Float3 a, Float3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Float3 Cross(Float3 a, Float3 b)
        {
            return new Float3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public float Magnitude() => MathF.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>This vector scaled to length 1; the zero vector stays zero.</summary>
        public Float3 Normalized()
        {
            float length = Magnitude();
            return length > 0f ? this * (1f / length) : this;
        }

        public static Float3 operator -(Float3 v) => new Float3(-v.X, -v.Y, -v.Z);
        public static Float3 operator +(Float3 a, Float3 b) => new Float3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Float3 operator -(Float3 a, Float3 b) => new Float3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>Component-wise product.</summary>
        public static Float3 operator *(Float3 a, Float3 b) => new Float3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Float3 operator *(Float3 v, float s) => new Float3(v.X * s, v.Y * s, v.Z * s);

        internal static Float3 Min(Float3 a, Float3 b) => new Float3(MathF.Min(a.X, b.X), MathF.Min(a.Y, b.Y), MathF.Min(a.Z, b.Z));
        internal static Float3 Max(Float3 a, Float3 b) => new Float3(MathF.Max(a.X, b.X), MathF.Max(a.Y, b.Y), MathF.Max(a.Z, b.Z));

        public void Write(IBinaryWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Z);
        }

        public void Read(IBinaryReader reader)
        {
            X = reader.ReadSingle();
            Y = reader.ReadSingle();
            Z = reader.ReadSingle();
        }
    }
}
