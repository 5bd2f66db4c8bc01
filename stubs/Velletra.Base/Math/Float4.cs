// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A 4D vector of floats (material vector parameters).
    /// </summary>
    public struct Float4 : IBinaryStreamSerializable
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        /// <summary>Takes doubles so that int, float and double arguments all fit; stored as floats.</summary>
        public Float4(double x, double y, double z, double w)
        {
            X = (float)x;
            Y = (float)y;
            Z = (float)z;
            W = (float)w;
        }

        public static Float4 Origin => new Float4(0, 0, 0, 0);

        public void Write(IBinaryWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Z);
            writer.Write(W);
        }

        public void Read(IBinaryReader reader)
        {
            X = reader.ReadSingle();
            Y = reader.ReadSingle();
            Z = reader.ReadSingle();
            W = reader.ReadSingle();
        }
    }
}
