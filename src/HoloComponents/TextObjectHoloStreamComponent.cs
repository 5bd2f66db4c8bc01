/*
 * Holds a text object's display settings (alignment, overflow modes, text, font size, color and
 * area size) and moves them through the binary stream in a fixed order. DoRead takes the area
 * width and height only from streams at or above the HOLO_TextComponentSizes version. On older
 * data they stay at their defaults, while DoWrite always emits them.
 */
using Velletra.Base.Serialization;
using Velletra.Base.Net;
using Velletra.Base.Math;
using System.Collections.Generic;

namespace Velletra.Holo.HoloComponents
{
    public class TextObjectHoloStreamComponent : AHoloStreamComponent
    {
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(70);
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;
        public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

        /// <summary>
        /// Each enum here is written as its int value, so member order is part of the stream
        /// format; MiddleCenter, for example, is 4.
        /// </summary>
        public enum TextAlignmentData
        {
            UpperLeft,
            UpperCenter,
            UpperRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            LowerLeft,
            LowerCenter,
            LowerRight
        }
        public TextAlignmentData Alignment { get; set; } = TextAlignmentData.MiddleCenter;
        public enum HorizontalOverflowData
        {
            Wrap,
            Overflow
        }
        public HorizontalOverflowData HorizontalOverflow { get; set; } = HorizontalOverflowData.Overflow;
        public enum VerticalOverflowData
        {
            Wrap,
            Overflow
        }
        public VerticalOverflowData VerticalOverflow { get; set; } = VerticalOverflowData.Overflow;
        public string Text { get; set; } = "";
        public int FontSize { get; set; } = 12;
        public Color4F FontColor { get; set; } = new Color4F(255, 255, 255, 255);
        public float TextAreaWidth { get; set; } = 0.0f;
        public float TextAreaHeight { get; set; } = 0.0f;

        internal override void DoRead(IBinaryReader reader)
        {
            Alignment = (TextAlignmentData)reader.ReadInt32();
            HorizontalOverflow = (HorizontalOverflowData)reader.ReadInt32();
            VerticalOverflow = (VerticalOverflowData)reader.ReadInt32();
            Text = reader.ReadString();
            FontSize = reader.ReadInt32();
            FontColor = BinaryStreamHelpers.Read<Color4F>(reader);
            // Older streams end after the color, so on those the width and height keep their
            // defaults of 0.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_TextComponentSizes))
            {
                TextAreaWidth = reader.ReadSingle();
                TextAreaHeight = reader.ReadSingle();
            }
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            writer.Write((int)Alignment);
            writer.Write((int)HorizontalOverflow);
            writer.Write((int)VerticalOverflow);
            // A null Text is written as an empty string, so a round trip turns null into an empty
            // string.
            writer.Write(Text ?? "");
            writer.Write(FontSize);
            BinaryStreamHelpers.Write(writer, FontColor);
            // Written unconditionally, unlike the version-gated read of these two values.
            writer.Write(TextAreaWidth);
            writer.Write(TextAreaHeight);
        }
    }
}
