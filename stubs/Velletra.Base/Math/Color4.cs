// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// An RGBA colour of floats.
    /// </summary>
    public struct Color4 : IBinaryStreamSerializable
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color4(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color4 White => new Color4(1f, 1f, 1f, 1f);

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
