/*
 * Payload choosing a surface material, either through a specific material identifier or through a
 * flag for keeping the existing surface material.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo
{
    public class UserStreamSurfaceData : ComponentData
    {
        /// <summary>
        /// Nothing means no specific material is chosen.
        /// </summary>
        public HoloComponentIdentifier UseSpecificMaterial { get; set; } = HoloComponentIdentifier.Nothing;

        public bool UseExistingSurfaceMaterial { get; set; } = false;

        public override object Clone()
        {
            return new UserStreamSurfaceData
            {
                UseSpecificMaterial = this.UseSpecificMaterial,
                UseExistingSurfaceMaterial = UseExistingSurfaceMaterial,
            };
        }

        public override void Write(IBinaryWriter writer)
        {
            // Both fields are always written, in the same order Read expects.
            BinaryStreamHelpers.Write(writer, UseSpecificMaterial);
            writer.Write(UseExistingSurfaceMaterial);
        }

        public override void Read(IBinaryReader reader)
        {
            // Each field depends on its own format version; when a field is absent from an older
            // stream, it is reset to its default rather than kept.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_UserStreamSurfaceParameters)) UseSpecificMaterial = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            else UseSpecificMaterial = HoloComponentIdentifier.Nothing;

            // A stream can contain the material identifier but not the boolean, if its version
            // lies between the two thresholds.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_UserStreamSurfaceParametersWithBool)) UseExistingSurfaceMaterial = reader.ReadBoolean();
            else UseExistingSurfaceMaterial = false;
        }
    }
}
