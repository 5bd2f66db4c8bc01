/*
 * Serializes a named node's transform matrix and its default active flag. DoRead adapts to the
 * stream version: it skips a bounding box that only older streams contain, and it reads the active
 * flag only where the stream has one. DoWrite always writes the current layout of name, matrix and
 * flag.
 */
using System;
using System.Collections.Generic;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
    public class TransformNodeHoloStreamComponent : AHoloStreamComponent, INamedHoloStreamComponent
    {
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(2);
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;
        public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

        public String Name { get; set; }

        public Matrix34 Transform { get; set; } = Matrix34.Identity;

        public bool DefaultActive { get; set; } = true;

        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            Transform = BinaryStreamHelpers.Read<Matrix34>(reader);
            // The box is read only to move past it; its value is dropped.
            if (!reader.VersionAtOrAbove(HoloIO.HOLO_NoMoreBoundingBoxes))
                BinaryStreamHelpers.Read<AxisAlignedBoundingBox>(reader);
            // Below this version the flag keeps whatever value it had, which is true on a fresh
            // instance.
            if(reader.VersionAtOrAbove(HoloIO.HOLO_ActiveStatesOnTransforms)){
                DefaultActive = reader.ReadBoolean();
            }
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            // A null Name is written as an empty string.
            writer.Write(Name ?? "");
            BinaryStreamHelpers.Write(writer, Transform);
            writer.Write(DefaultActive);
        }
    }
}
