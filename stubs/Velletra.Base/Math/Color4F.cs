// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// An RGBA colour of floats, as materials and vertex colours use it.
    /// </summary>
    public struct Color4F : IBinaryStreamSerializable
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color4F(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color4F White => new Color4F(1f, 1f, 1f, 1f);

        /// <summary>The mean of the red, green and blue channels; alpha is ignored.</summary>
        public double Intensity() => ((double)r + g + b) / 3.0;

        public void Write(IBinaryWriter writer)
        {
            writer.Write(r);
            writer.Write(g);
            writer.Write(b);
            writer.Write(a);
        }

        public void Read(IBinaryReader reader)
        {
            r = reader.ReadSingle();
            g = reader.ReadSingle();
            b = reader.ReadSingle();
            a = reader.ReadSingle();
        }
    }
}
