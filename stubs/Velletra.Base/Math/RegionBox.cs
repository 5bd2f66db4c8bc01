// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A 2D axis-aligned region (for example the extent of texture coordinates). Inverted while empty.
    /// </summary>
    public struct RegionBox : IBinaryStreamSerializable
    {
        private Float2 min;
        private Float2 max;

        /// <summary>An inverted region that holds nothing.</summary>
        public static RegionBox Empty => new RegionBox
        {
            min = new Float2(float.MaxValue, float.MaxValue),
            max = new Float2(-float.MaxValue, -float.MaxValue)
        };

        /// <summary>A copy grown to cover the point; this value is unchanged.</summary>
        public RegionBox ExpandedToInclude(Float2 point)
        {
            return new RegionBox
            {
                min = new Float2(System.MathF.Min(min.x, point.x), System.MathF.Min(min.y, point.y)),
                max = new Float2(System.MathF.Max(max.x, point.x), System.MathF.Max(max.y, point.y))
            };
        }

        /// <summary>Width times height; 0 for an inverted region.</summary>
        public float GetArea()
        {
            if (min.x > max.x || min.y > max.y)
                return 0f;
            return (max.x - min.x) * (max.y - min.y);
        }

        public void Write(IBinaryWriter writer)
        {
            min.Write(writer);
            max.Write(writer);
        }

        public void Read(IBinaryReader reader)
        {
            min.Read(reader);
            max.Read(reader);
        }
    }
}
