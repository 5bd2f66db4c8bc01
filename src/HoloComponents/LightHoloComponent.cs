/*
 * Serializes a light component's type, color, intensity, shadow settings, range and spot angles.
 * DoRead checks the stream version before each group of later fields and falls back to defaults
 * for older data. DoWrite always emits every field, in the layout DoRead expects when all its
 * version checks pass.
 */
using System.Collections.Generic;

using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
    public class LightHoloComponent : AHoloStreamComponent
    {
        public enum LightTypeEnum
        {
            Directional,
            Point,
            Spot
        }

        public enum ShadowMode
        {
            None,
            Soft,
            Hard,
        }

        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(14);
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

        public LightTypeEnum LightType { get; set; }
        public bool LightEnable { get; set; } = true;
        public Color4F LightColor { get; set; } = new Color4F(1, 1, 1, 1);
        public float LightIntensity { get; set; } = 1;
        public float LightIndirectMultiplier { get; set; } = 1;

        public ShadowMode ShadowType { get; set; } = ShadowMode.None;
        public float ShadowStrength { get; set; } = 1;
        public float LightRange { get; set; } = 10;
        public float SpotAngleInner { get; set; } = 10;
        public float SpotAngleOuter { get; set; } = 30;

        /// <summary>
        /// Fields are read in stream order, which starts with the shadow type rather than the light
        /// type, and DoWrite must match that order exactly.
        /// </summary>
        internal override void DoRead(IBinaryReader reader)
        {
            ShadowType = (ShadowMode)reader.ReadInt32();
            LightIntensity = reader.ReadSingle();
            LightIndirectMultiplier = reader.ReadSingle();
            ShadowStrength = reader.ReadSingle();
            LightColor = reader.Read<Color4F>();
            // Below HOLO_LightUpdate nothing more is read, so LightType, LightRange, the spot
            // angles and LightEnable keep their current values; on a new instance these are
            // Directional, 10, 10, 30 and true.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_LightUpdate))
            {
                LightType = (LightTypeEnum)reader.ReadInt32();
                LightRange = reader.ReadSingle();
                if (reader.VersionAtOrAbove(HoloIO.HOLO_LightSpotAngle))
                {
                    SpotAngleInner = reader.ReadSingle();
                    SpotAngleOuter = reader.ReadSingle();
                }
                else
                {
                    // Streams between HOLO_LightUpdate and HOLO_LightSpotAngle hold one angle,
                    // which becomes the outer angle and is copied to the inner, so a stored 30
                    // gives 30 for both.
                    SpotAngleOuter = reader.ReadSingle();
                    SpotAngleInner = SpotAngleOuter;
                }

                if (reader.VersionAtOrAbove(HoloIO.HOLO_LightEnable))
                {
                    LightEnable = reader.ReadBoolean();
                }
                else
                {
                    // Streams before HOLO_LightEnable carry no flag, so the light is treated as
                    // enabled.
                    LightEnable = true;
                }
            }
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            writer.Write((int)ShadowType);
            writer.Write(LightIntensity);
            writer.Write(LightIndirectMultiplier);
            writer.Write(ShadowStrength);
            writer.Write(LightColor);
            writer.Write((int)LightType);
            writer.Write(LightRange);
            writer.Write(SpotAngleInner);
            writer.Write(SpotAngleOuter);
            writer.Write(LightEnable);
        }
    }
}
