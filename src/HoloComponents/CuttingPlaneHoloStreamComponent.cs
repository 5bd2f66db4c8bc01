/*
 * Holds a cutting plane's size, the tags it skips, and its border color and width, and reads and
 * writes them in the holo stream in that order. Streams older than
 * HOLO_CuttingPlaneBorderAndLengthUnderreadAllowed end after the tag list, so on read the border
 * keeps its property defaults.
 */
using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.Collections.Generic;

namespace Velletra.Holo.HoloComponents
{
    public class CuttingPlaneHoloStreamComponent : ABehaviourHoloComponent
    {
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier((ushort)HoloComponentType.CuttingPlane);

        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        public Float3 Size { get; set; }

        public List<string> TagsToSkip { get; set; }

        public Color4 BorderColor { get; set; } = new Color4(0.8f, 0.2f, 0, 1);

        public float BorderSize { get; set; } = 0.0025f;


        public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

        internal override void DoRead(IBinaryReader reader)
        {
            Size = reader.Read<Float3>();
            BinaryStreamHelpers.ReadList(out var tagsToSkip, reader, r => r.ReadString());
            TagsToSkip = tagsToSkip;
            if(reader.VersionAtOrAbove(HoloIO.HOLO_CuttingPlaneBorderAndLengthUnderreadAllowed))
            {
                BorderColor = reader.Read<Color4>();
                BorderSize = reader.ReadSingle();
            }
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            writer.Write(Size);
            // Null tags are written as empty strings, so a null entry reads back as "".
            BinaryStreamHelpers.WriteList(TagsToSkip, writer, (s, w) => writer.Write(s ?? ""));
            writer.Write(BorderColor);
            writer.Write(BorderSize);
        }


    }
}
