// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// An axis-aligned box from min to max. It is inverted (min above max) while it holds nothing;
    /// ExpandToInclude grows it in place.
    /// </summary>
    public class AxisAlignedBoundingBox : IGeometricObject, IBinaryStreamSerializable
    {
        public Float3 min;
        public Float3 max;

        /// <summary>An inverted box that holds nothing.</summary>
        public AxisAlignedBoundingBox()
        {
            min = new Float3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Float3(-float.MaxValue, -float.MaxValue, -float.MaxValue);
        }

        public AxisAlignedBoundingBox(Float3 min, Float3 max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>A new inverted box on every access, for the caller to expand.</summary>
        public static AxisAlignedBoundingBox Empty => new AxisAlignedBoundingBox();

        /// <summary>The box from center - halfExtents to center + halfExtents.</summary>
        public static AxisAlignedBoundingBox FromCenterAndRadius(Float3 center, Float3 halfExtents)
        {
            return new AxisAlignedBoundingBox(center - halfExtents, center + halfExtents);
        }

        /// <summary>Grows this box to cover the other; a null or inverted box changes nothing.</summary>
        public void ExpandToInclude(AxisAlignedBoundingBox other)
        {
            if (other == null || other.IsInverted())
                return;
            min = Float3.Min(min, other.min);
            max = Float3.Max(max, other.max);
        }

        /// <summary>Grows this box to cover the point.</summary>
        public void ExpandToInclude(Float3 point)
        {
            min = Float3.Min(min, point);
            max = Float3.Max(max, point);
        }

        public bool IsInverted() => min.X > max.X || min.Y > max.Y || min.Z > max.Z;

        public Float3 GetCenter() => (min + max) * 0.5f;

        /// <summary>Half the diagonal; 0 for an inverted box.</summary>
        public float GetCenterToCornerDistance()
        {
            return IsInverted() ? 0f : ((max - min) * 0.5f).Magnitude();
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
