// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// An axis-aligned box carried by a transform. The box may be null (nothing to bound).
    /// </summary>
    public class OrientedBox : IGeometricObject, IBinaryStreamSerializable
    {
        private AxisAlignedBoundingBox box;
        private Matrix34 transform = Matrix34.Identity;

        public OrientedBox()
        {
        }

        public OrientedBox(AxisAlignedBoundingBox box, Matrix34 transform)
        {
            this.box = box;
            this.transform = transform;
        }

        /// <summary>
        /// The axis-aligned box around the eight transformed corners; a new inverted (empty) box when
        /// the box is null or inverted, so callers can always expand by it or measure it.
        /// </summary>
        public AxisAlignedBoundingBox GetBoundingBox()
        {
            var result = AxisAlignedBoundingBox.Empty;
            if (box == null || box.IsInverted())
                return result;
            for (int corner = 0; corner < 8; corner++)
            {
                var p = new Float3(
                    (corner & 1) == 0 ? box.min.X : box.max.X,
                    (corner & 2) == 0 ? box.min.Y : box.max.Y,
                    (corner & 4) == 0 ? box.min.Z : box.max.Z);
                result.ExpandToInclude(p * transform);
            }
            return result;
        }

        /// <summary>A bool "box present", the box if present, then the transform.</summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(box != null);
            box?.Write(writer);
            transform.Write(writer);
        }

        public void Read(IBinaryReader reader)
        {
            box = null;
            if (reader.ReadBoolean())
            {
                box = new AxisAlignedBoundingBox();
                box.Read(reader);
            }
            transform.Read(reader);
        }
    }
}
