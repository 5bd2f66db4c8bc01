// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A sphere given by its centre and radius.
    /// </summary>
    public class Sphere : IGeometricObject, IBinaryStreamSerializable
    {
        public Float3 center;
        public float radius;

        public void Write(IBinaryWriter writer)
        {
            center.Write(writer);
            writer.Write(radius);
        }

        public void Read(IBinaryReader reader)
        {
            center.Read(reader);
            radius = reader.ReadSingle();
        }
    }
}
