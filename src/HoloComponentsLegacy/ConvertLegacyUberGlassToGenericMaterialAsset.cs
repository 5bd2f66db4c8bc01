/*
 * Converts a legacy uber glass material record into the glass shader, reading cutoff, smoothness,
 * refraction index, fresnel power and transparency directly rather than deriving them. The stream
 * layout changed across several versions, so several reads are gated on the stream version and
 * must stay in exactly this order.
 */
using System.Collections.Generic;
using Velletra.Base.Net;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using static Velletra.Holo.HoloIO;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class ConvertLegacyUberGlassToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();

            reader.ReadString();

            Shader = "Velletra/Glass";

            TextureParameters["MainTex"] = reader.Read<HoloComponentIdentifier>();

            ColorParameters["Color"] = reader.Read<Color4F>();
            ScalarParameters["Cutoff"] = reader.ReadSingle();
            ScalarParameters["SmoothnessStrength"] = reader.ReadSingle();
            ScalarParameters["IndexOfRefraction"] = reader.ReadSingle();

            // This color, and the floats after fresnel power and transparency, exist only in
            // streams older than HOLO_UrpGlassShaderKeywords.
            if (!reader.VersionAtOrAbove(HOLO_UrpGlassShaderKeywords))
            {
                reader.Read<Color4F>();
            }

            ScalarParameters["FresnelPower"] = reader.ReadSingle();

            if (!reader.VersionAtOrAbove(HOLO_UrpGlassShaderKeywords))
            {
                reader.ReadSingle();
            }

            ScalarParameters["Transparency"] = reader.ReadSingle();

            if (!reader.VersionAtOrAbove(HOLO_UrpGlassShaderKeywords))
            {
                reader.ReadSingle();
            }

            var mainTexScroll = reader.Read<Float2>();
            var mainTexTiling = reader.Read<Float2>();

            VectorParameters["MainTexUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
            VectorParameters["NormalMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);

            // Read only in the range from HOLO_UrpMatPropUpdate up to, but not including,
            // HOLO_UrpGlassShaderKeywords.
            if (reader.VersionAtOrAbove(HOLO_UrpMatPropUpdate) && !reader.VersionAtOrAbove(HOLO_UrpGlassShaderKeywords))
            {
                reader.ReadSingle();
            }

            if (reader.VersionAtOrAbove(HOLO_UrpGlassShaderKeywords))
            {
                // Consumes the keyword name list that newer streams store here, so the normal map
                // fields after it are read from the right offset.
                reader.ReadList<string>(out var skw, (r) => r.ReadString());
                if (skw == null)
                {
                    skw = new List<string>();
                }
            }

            // Older streams have no normal map data, so NormalMapUvs is set while the NormalMap
            // texture and strength stay unset.
            if (reader.VersionAtOrAbove(HOLO_UrpGlassNormalMap))
            {
                ScalarParameters["NormalStrength"] = reader.ReadSingle();
                TextureParameters["NormalMap"] = reader.Read<HoloComponentIdentifier>();
            }

            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
