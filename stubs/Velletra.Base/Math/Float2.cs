// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A 2D vector of floats (texture coordinates, ranges). The fields x, y and the properties X, Y
    /// are the same storage.
    /// </summary>
    public struct Float2 : IBinaryStreamSerializable
    {
        public float x;
        public float y;

        public Float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }

        public static Float2 Origin => new Float2(0f, 0f);
        public static Float2 Ones => new Float2(1f, 1f);

        public void Write(IBinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
        }

        public void Read(IBinaryReader reader)
        {
            x = reader.ReadSingle();
            y = reader.ReadSingle();
        }
    }
}
