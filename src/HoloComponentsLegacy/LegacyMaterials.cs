/*
 * Maps older material component layouts onto the generic material asset component. Each
 * converter's DoRead consumes the older field sequence in exact order. Fields with a generic
 * counterpart go into the Color, Texture, Scalar, Vector and Keyword parameter maps under fixed
 * names; the rest are read into locals only to advance the stream. Each converter sets a fixed
 * shader name, packs each UV scale and offset pair into one Float4 per texture, and falls back to
 * a default name when the stored name is empty. The identifier table lists the numeric type IDs of
 * the older material components.
 */
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public static class LegacyComponentIds
    {
        /// <summary>
        /// Each property builds a new HoloTypeIdentifier on every access instead of returning a
        /// stored instance.
        /// </summary>
        public static HoloTypeIdentifier LegacyLit => new HoloTypeIdentifier(37);
        public static HoloTypeIdentifier LegacyStdSpec => new HoloTypeIdentifier(32);
        public static HoloTypeIdentifier LegacyStd => new HoloTypeIdentifier(31);
        public static HoloTypeIdentifier LegacyUnlit => new HoloTypeIdentifier(33);
        public static HoloTypeIdentifier LegacyAlphaFromTexture => new HoloTypeIdentifier(34);
        public static HoloTypeIdentifier LegacyGlass => new HoloTypeIdentifier(35);
        public static HoloTypeIdentifier LegacyParticleUnlit => new HoloTypeIdentifier(331);
        public static HoloTypeIdentifier LegacyCustomMat => new HoloTypeIdentifier(30);
        public static HoloTypeIdentifier LegacyUberUnlit => new HoloTypeIdentifier(36);
        public static HoloTypeIdentifier LegacyUberGlass => new HoloTypeIdentifier(38);
    }
    public class ConvertLegacyLitToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        /// <summary>
        /// Every read below must keep this order, and none may be removed even when its result is
        /// unused, or later fields would come from the wrong bytes.
        /// </summary>
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            // Read and discarded, since nothing in the generic component receives it.
            var asset = reader.ReadString();
            Shader = "Velletra/Lit";
            var diffuseColor = BinaryStreamHelpers.Read<Color4F>(reader);
            ColorParameters["Color"] = diffuseColor;
            // The emission color is read only to advance the stream; only the emission texture and
            // strength carry over.
            var emissionColor = BinaryStreamHelpers.Read<Color4F>(reader);
            var diffuseTex = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["MainTex"] = diffuseTex;
            var normalMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["NormalMap"] = normalMap;
            // Not stored, like the six identifiers after the emission map; it is read only to keep
            // the position.
            var specGlossMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            var metallicMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["MetallicMap"] = metallicMap;
            var smoothnessMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["SmoothnessMap"] = smoothnessMap;
            var ambientOcclusion = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["AmbientOcclusionMap"] = ambientOcclusion;
            var emissionMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["EmissionMap"] = emissionMap;
            var detailMask = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            var secondaryAlbedoMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            var secondaryNormalMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            var secondaryAlbedoDefault = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            var texAoColor = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            var texAoMask = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            var lightMap = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["LightMap"] = lightMap;
            var lightMapAo = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["LightMapAo"] = lightMapAo;

            var metallicStrength = reader.ReadSingle();
            ScalarParameters["MetallicStrength"] = metallicStrength;
            var normalStrength = reader.ReadSingle();
            ScalarParameters["NormalStrength"] = normalStrength;
            var smoothnessStrength = reader.ReadSingle();
            ScalarParameters["SmoothnessStrength"] = smoothnessStrength;
            // Scalars without a mapped name (texture channel, UV attachments, secondary albedo and
            // normal values) are read and dropped in place to keep the float sequence aligned.
            var smoothnessTextureChannel = reader.ReadSingle();
            var ambientOcclusionStrength = reader.ReadSingle();
            ScalarParameters["AmbientOcclusionStrength"] = ambientOcclusionStrength;
            var aoUvAttachment = reader.ReadSingle();
            var secondaryAlbedoStrength = reader.ReadSingle();
            var secondaryAlbedoUvAttachment = reader.ReadSingle();
            var secondaryNormalStrength = reader.ReadSingle();
            var secondaryNormalUvAttachment = reader.ReadSingle();
            var lightMapStrength = reader.ReadSingle();
            ScalarParameters["LightMapStrength"] = lightMapStrength;
            var lightMapAoStrength = reader.ReadSingle();
            ScalarParameters["LightMapAoStrength"] = lightMapAoStrength;
            var emissionStrength = reader.ReadSingle();
            ScalarParameters["EmissionStrength"] = emissionStrength;
            var fresnelPower = reader.ReadSingle();
            ScalarParameters["FresnelPower"] = fresnelPower;
            var detailUvAttachment = reader.ReadSingle();
            var transparency = reader.ReadSingle();
            ScalarParameters["Transparency"] = transparency;
            var cutoff = reader.ReadSingle();
            ScalarParameters["Cutoff"] = cutoff;
            // Scale is read before offset, but the Float4 holds offset in x,y and scale in z,w:
            // scale (2, 2) and offset (0.5, 0) become (0.5, 0, 2, 2). The same main pair fills all
            // six main-map UV slots.
            var mainUvScale = BinaryStreamHelpers.Read<Float2>(reader);
            var mainUvOffset = BinaryStreamHelpers.Read<Float2>(reader);
            VectorParameters["MainTexUvs"] = new Float4(
                mainUvOffset.x, mainUvOffset.y,
                mainUvScale.x, mainUvScale.y);
            VectorParameters["NormalMapUvs"] = new Float4(
                mainUvOffset.x, mainUvOffset.y,
                mainUvScale.x, mainUvScale.y);
            VectorParameters["MetallicMapUvs"] = new Float4(
                mainUvOffset.x, mainUvOffset.y,
                mainUvScale.x, mainUvScale.y);
            VectorParameters["SmoothnessMapUvs"] = new Float4(
                mainUvOffset.x, mainUvOffset.y,
                mainUvScale.x, mainUvScale.y);
            VectorParameters["AmbientOcclusionMapUvs"] = new Float4(
                mainUvOffset.x, mainUvOffset.y,
                mainUvScale.x, mainUvScale.y);
            VectorParameters["EmissionMapUvs"] = new Float4(
                mainUvOffset.x, mainUvOffset.y,
                mainUvScale.x, mainUvScale.y);

            // Two Float2 values are read and dropped before the light-map UVs.
            var pad1 = BinaryStreamHelpers.Read<Float2>(reader);
            var pad2 = BinaryStreamHelpers.Read<Float2>(reader);
            var lightMapUvScale = BinaryStreamHelpers.Read<Float2>(reader);
            var lightMapUvOffset =  BinaryStreamHelpers.Read<Float2>(reader);
            // Both light-map slots share the one light-map scale and offset, packed the same way
            // as the main UVs.
            VectorParameters["LightMapUvs"] = new Float4(
                lightMapUvOffset.x, lightMapUvOffset.y,
                lightMapUvScale.x, lightMapUvScale.y);
            VectorParameters["LightMapAoUvs"] = new Float4(
                lightMapUvOffset.x, lightMapUvOffset.y,
                lightMapUvScale.x, lightMapUvScale.y);
            // The ?.Contains(...) == true tests treat a null list as having no keywords; a missing
            // keyword leaves its entry unset instead of writing false.
            BinaryStreamHelpers.ReadList(out List<string> keywords, reader, (r) => r.ReadString());

            if (keywords?.Contains("_CUTOUT") == true)
            {
                KeywordParameters["Cutout"] = true;
            }
            if (keywords?.Contains("_FADE") == true)
            {
                KeywordParameters["Fade"] = true;
            }
            if (keywords?.Contains("_LIGHTMAP") == true)
            {
                KeywordParameters["LightmapEnabled"] = true;
            }

            // Applied after all fields are read, so a null or empty stored name becomes the
            // default.
            if(String.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
    public class ConvertLegacyUberUnlitToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        /// <summary>
        /// Uses the same approach for a shorter layout. Color, main texture, UVs, cutoff and
        /// emission strength are always read; keywords and transparency are read only for streams
        /// at or above their versions.
        /// </summary>
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            var asset = reader.ReadString();
            Shader = "Velletra/Unlit";
            var diffuseColor = BinaryStreamHelpers.Read<Color4F>(reader);
            ColorParameters["Color"] = diffuseColor;
            var diffuseTex = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            TextureParameters["MainTex"] = diffuseTex;
            var mainUvScale = BinaryStreamHelpers.Read<Float2>(reader);
            var mainUvOffset = BinaryStreamHelpers.Read<Float2>(reader);
            VectorParameters["MainTexUvs"] = new Float4(
                mainUvOffset.x, mainUvOffset.y,
                mainUvScale.x, mainUvScale.y);
            var cutoff = reader.ReadSingle();
            ScalarParameters["Cutoff"] = cutoff;
            var emissionStrength = reader.ReadSingle();
            ScalarParameters["EmissionStrength"] = emissionStrength;
            // Streams below this version have no keyword list, so nothing is read here and no
            // keyword entries are set.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_UrpUnlitShaderKeywords))
            {
                BinaryStreamHelpers.ReadList(out List<string> keywords, reader, (r) => r.ReadString());
                // A null list is replaced with an empty one, so the Contains calls below need no
                // null checks.
                keywords = keywords ?? new List<String>();
                if (keywords.Contains("_CUTOUT"))
                {
                    KeywordParameters["Cutout"] = true;
                }
                if (keywords.Contains("_FADE"))
                {
                    KeywordParameters["Fade"] = true;
                }
                if (keywords.Contains("_SMOOTHFADE"))
                {
                    KeywordParameters["SmoothFade"] = true;
                }
            }
            // Older streams carry no transparency, which leaves the Transparency entry unset.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_UrpUnlitTransparencyVal))
            {
                var transparency = reader.ReadSingle();
                ScalarParameters["Transparency"] = transparency;                
            }
            if (String.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
