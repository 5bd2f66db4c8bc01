/*
 * Holds eleven single-precision settings, two Color4 values and a type value, and serialises them
 * as a fixed sequence with no count or version marker, so Read and Write must list the fields in
 * the same order.
 */
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
    public class ImpostorParameters : IBinaryStreamSerializable
    {
        public enum ImpostorTypeEnum
        {
            Spherical = 0,
            Octahedral = 1,
            HemiOctahedral = 2
        }

        public float ShadowBias { get; set; }
        public float ShadowView { get; set; }
        public float ClipMask { get; set; }
        public float DepthSize { get; set; }
        public float FramesX { get; set; }
        public float FramesY { get; set; }
        public float Parallax { get; set; }
        public float Hue { get; set; }
        public float ImpostorSize { get; set; }
        public float TextureBias { get; set; }

        public Color4 HueVariation { get; set; }
        public Color4 Offset { get; set; }

        public float Hemi { get; set; }

        /// <summary>
        /// Default for new instances; Read overwrites it with the stored value.
        /// </summary>
        public ImpostorTypeEnum ImpostorType { get; set; } = ImpostorTypeEnum.Spherical;

        public void Read(IBinaryReader reader)
        {
            ShadowBias = reader.ReadSingle();
            ShadowView = reader.ReadSingle();
            ClipMask = reader.ReadSingle();
            DepthSize = reader.ReadSingle();
            FramesX = reader.ReadSingle();
            FramesY = reader.ReadSingle();
            Parallax = reader.ReadSingle();
            Hue = reader.ReadSingle();
            ImpostorSize = reader.ReadSingle();
            TextureBias = reader.ReadSingle();

            HueVariation = BinaryStreamHelpers.Read<Color4>(reader);
            Offset = BinaryStreamHelpers.Read<Color4>(reader);
            // Hemi comes after the two colors rather than with the other floats, and Write uses
            // the same position.
            Hemi = reader.ReadSingle();
            // The Int32 is cast without a range check, so a stored value other than 0, 1 or 2
            // becomes an unnamed ImpostorTypeEnum value instead of raising an error.
            ImpostorType = (ImpostorTypeEnum) reader.ReadInt32();
        }

        /// <summary>
        /// Mirrors Read field for field. The enum goes out as its underlying Int32, so Read's cast
        /// restores it.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(ShadowBias);
            writer.Write(ShadowView);
            writer.Write(ClipMask);
            writer.Write(DepthSize);
            writer.Write(FramesX);
            writer.Write(FramesY);
            writer.Write(Parallax);
            writer.Write(Hue);
            writer.Write(ImpostorSize);
            writer.Write(TextureBias);

            BinaryStreamHelpers.Write(writer, HueVariation);
            BinaryStreamHelpers.Write(writer, Offset);
            writer.Write(Hemi);
            writer.Write((int) ImpostorType);
        }
    }
}
