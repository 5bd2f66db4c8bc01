// Part of the stand-in for the absent Velletra.Base library.
using System;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// An affine transform in row-vector form: rows a, b, c are the images of the x, y, z axes and d is
    /// the translation, so p * M = p.x*a + p.y*b + p.z*c + d, and A * B applies A first, then B.
    /// </summary>
    public struct Matrix34 : IBinaryStreamSerializable
    {
        public Float3 a;
        public Float3 b;
        public Float3 c;
        public Float3 d;

        public Matrix34(Float3 a, Float3 b, Float3 c, Float3 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public Float3 A => a;
        public Float3 B => b;
        public Float3 C => c;
        /// <summary>The translation.</summary>
        public Float3 D => d;

        public static Matrix34 Identity => new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, Float3.Origin);

        /// <summary>True when all twelve entries agree within 1e-5.</summary>
        public static bool Matches(Matrix34 m1, Matrix34 m2)
        {
            const float tolerance = 1e-5f;
            return Near(m1.a, m2.a, tolerance) && Near(m1.b, m2.b, tolerance)
                && Near(m1.c, m2.c, tolerance) && Near(m1.d, m2.d, tolerance);
        }

        private static bool Near(Float3 p, Float3 q, float tolerance)
        {
            return MathF.Abs(p.X - q.X) <= tolerance && MathF.Abs(p.Y - q.Y) <= tolerance && MathF.Abs(p.Z - q.Z) <= tolerance;
        }

        /// <summary>A right-handed rotation about X: +Y turns towards +Z for a positive angle.</summary>
        public static Matrix34 RotationX(float radians)
        {
            float cos = MathF.Cos(radians);
            float sin = MathF.Sin(radians);
            return new Matrix34(Float3.XAxis, new Float3(0, cos, sin), new Float3(0, -sin, cos), Float3.Origin);
        }

        public static Matrix34 Scale(Float3 scale)
        {
            return new Matrix34(new Float3(scale.X, 0, 0), new Float3(0, scale.Y, 0), new Float3(0, 0, scale.Z), Float3.Origin);
        }

        public static Matrix34 Scale(float scale) => Scale(new Float3(scale, scale, scale));

        public static Matrix34 Translation(Float3 offset)
        {
            return new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, offset);
        }

        public static Matrix34 Translation(float x, float y, float z) => Translation(new Float3(x, y, z));

        /// <summary>Transposes the 3x3 part (rows become columns); the translation becomes zero.</summary>
        public static Matrix34 Transpose(Matrix34 m)
        {
            return new Matrix34(
                new Float3(m.a.X, m.b.X, m.c.X),
                new Float3(m.a.Y, m.b.Y, m.c.Y),
                new Float3(m.a.Z, m.b.Z, m.c.Z),
                Float3.Origin);
        }

        /// <summary>The determinant of the 3x3 part; negative when the transform mirrors.</summary>
        public float CalculateDeterminant() => Float3.Dot(a, Float3.Cross(b, c));

        /// <summary>The affine inverse: (p * M) * M.Invert() = p. The 3x3 part must not be singular.</summary>
        public Matrix34 Invert()
        {
            float inv = 1f / CalculateDeterminant();
            // The inverse's columns are the cross products of the rows, scaled by 1/det.
            Float3 col0 = Float3.Cross(b, c) * inv;
            Float3 col1 = Float3.Cross(c, a) * inv;
            Float3 col2 = Float3.Cross(a, b) * inv;
            var linear = new Matrix34(
                new Float3(col0.X, col1.X, col2.X),
                new Float3(col0.Y, col1.Y, col2.Y),
                new Float3(col0.Z, col1.Z, col2.Z),
                Float3.Origin);
            linear.d = -(d * linear);
            return linear;
        }

        /// <summary>Transforms a point: p.x*a + p.y*b + p.z*c + d.</summary>
        public static Float3 operator *(Float3 p, Matrix34 m)
        {
            return m.a * p.X + m.b * p.Y + m.c * p.Z + m.d;
        }

        /// <summary>The transform that applies l first, then r.</summary>
        public static Matrix34 operator *(Matrix34 l, Matrix34 r)
        {
            return new Matrix34(
                r.a * l.a.X + r.b * l.a.Y + r.c * l.a.Z,
                r.a * l.b.X + r.b * l.b.Y + r.c * l.b.Z,
                r.a * l.c.X + r.b * l.c.Y + r.c * l.c.Z,
                l.d * r);
        }

        public void Write(IBinaryWriter writer)
        {
            a.Write(writer);
            b.Write(writer);
            c.Write(writer);
            d.Write(writer);
        }

        public void Read(IBinaryReader reader)
        {
            a.Read(reader);
            b.Read(reader);
            c.Read(reader);
            d.Read(reader);
        }
    }
}
