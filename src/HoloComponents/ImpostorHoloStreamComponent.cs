/*
 * Serializes an impostor component: a name, an active flag, one geometry reference, a list of
 * image references, an offset transform and a parameter block. DoRead and DoWrite handle these
 * fields in the same fixed order with no version checks, so any change to one must be made to the
 * other. Dependencies yields the geometry identifier combined with the image identifiers.
 */
using System.Collections.Generic;

using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
    public class ImpostorHoloStreamComponent : AHoloStreamComponent, INamedHoloStreamComponent
    {
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(90);
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        public override IEnumerable<HoloComponentIdentifier> Dependencies => ImpostorGeometry.And(ImpostorImages);
        public string Name { get; set; }
        public bool DefaultActive { get; set; } = true;

        public List<HoloComponentIdentifier> ImpostorImages { get; set; } = new List<HoloComponentIdentifier>();
        public HoloComponentIdentifier ImpostorGeometry { get; set; } = HoloComponentIdentifier.Nothing;
        public Matrix34 OffsetTransform { get; set; } = Matrix34.Identity;
        public ImpostorParameters Parameters { get; set; } = new ImpostorParameters();

        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            DefaultActive = reader.ReadBoolean();
            ImpostorGeometry = reader.Read<HoloComponentIdentifier>();
            BinaryStreamHelpers.ReadList(out List<HoloComponentIdentifier> images, reader);
            // A null list from ReadList becomes an empty list, so ImpostorImages is never left
            // null after a read.
            ImpostorImages = images ?? new List<HoloComponentIdentifier>();
            OffsetTransform = reader.Read<Matrix34>();
            Parameters = reader.Read<ImpostorParameters>();
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            // A null Name is written as an empty string, so it reads back as empty rather than
            // null.
            writer.Write(Name ?? "");
            writer.Write(DefaultActive);
            writer.Write(ImpostorGeometry);
            BinaryStreamHelpers.WriteList(ImpostorImages, writer);
            writer.Write(OffsetTransform);
            writer.Write(Parameters);
        }
    }
}
