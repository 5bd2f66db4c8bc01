/*
 * Serializes a reflection probe's importance, intensity, box size and offset, resolution, HDR and
 * box-projection flags, and blend distance. DoRead fills fields added in later stream versions
 * with fixed fallbacks, and DoWrite always writes all eight fields.
 */
using System.Collections.Generic;

using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
    public class ReflectionProbeHoloStreamComponent : AHoloStreamComponent
    {
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(15);
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;


        public override IEnumerable<HoloComponentIdentifier> Dependencies => null;
        public int ProbeImportance { get; set; } = 1;
        public float ProbeIntensity { get; set; } = 1;
        public Float3 ProbeSize { get; set; } = new Float3(10, 10, 10);
        public Float3 ProbeOffset { get; set; } = Float3.Origin;
        public int ProbeResolution { get; set; } = 128;
        public bool ProbeHdrMode { get; set; } = true;
        public bool ProbeBoxReflection { get; set; } = false;
        public float ProbeBlendDistance { get; set; } = 1;

        internal override void DoRead(IBinaryReader reader)
        {
            ProbeImportance = reader.ReadInt32();
            ProbeIntensity = reader.ReadSingle();
            ProbeSize = reader.Read<Float3>();
            ProbeOffset = reader.Read<Float3>();
            // Streams before HOLO_ReflectionsResolution carry no resolution, so 128 is used.
            ProbeResolution = reader.VersionAtOrAbove(HoloIO.HOLO_ReflectionsResolution) ? reader.ReadInt32() : 128;
            // The && short-circuits: below HOLO_ReflectionHhdrMode no boolean is read and HDR mode
            // becomes false, even though a new instance defaults to true.
            ProbeHdrMode = reader.VersionAtOrAbove(HoloIO.HOLO_ReflectionHhdrMode) && reader.ReadBoolean();
            // Here the logic is inverted: below HOLO_ReflectionProbeUgrade the negated check is
            // true, so no boolean is read and box reflection becomes true, although the property
            // default is false.
            ProbeBoxReflection = !reader.VersionAtOrAbove(HoloIO.HOLO_ReflectionProbeUgrade) || reader.ReadBoolean();
            ProbeBlendDistance = reader.VersionAtOrAbove(HoloIO.HOLO_ReflectionProbeUgrade) ? reader.ReadSingle() : 1;
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            writer.Write(ProbeImportance);
            writer.Write(ProbeIntensity);
            writer.Write(ProbeSize);
            writer.Write(ProbeOffset);
            writer.Write(ProbeResolution);
            writer.Write(ProbeHdrMode);
            writer.Write(ProbeBoxReflection);
            writer.Write(ProbeBlendDistance);
        }
    }
}
