/*
 * Converts a legacy standard material record into the lit shader with color, main and normal
 * textures, smoothness and metallic strength, and packed UV transforms. Reads follow the stored
 * field order exactly, with unmapped values consumed and dropped. The UV block is read only when
 * the stream version includes tiling.
 */
using Velletra.Base.Net;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using static Velletra.Holo.HoloIO;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class ConvertLegacyStdToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            reader.ReadString();

            Shader = "Velletra/Lit";

            ColorParameters["Color"] = reader.Read<Color4F>();

            TextureParameters["MainTex"] = reader.Read<HoloComponentIdentifier>();
            TextureParameters["NormalMap"] = reader.Read<HoloComponentIdentifier>();

            ScalarParameters["SmoothnessStrength"] = reader.ReadSingle();
            ScalarParameters["MetallicStrength"] = reader.ReadSingle();

            // A float and an int are present in every version and are skipped unconditionally,
            // unlike the version-gated fields below.
            reader.ReadSingle();

            reader.ReadInt32();

            if (reader.VersionAtOrAbove(HOLO_MaterialTiling))
            {
                // Of the four Float2s, the first is scroll and the third is tiling. For example,
                // scroll (0, 0.5) and tiling (4, 1) produce (4, 1, 0, 0.5) in each UV slot.
                var mainTexScroll = reader.Read<Float2>();
                reader.Read<Float2>();
                var mainTexTiling = reader.Read<Float2>();
                reader.Read<Float2>();

                VectorParameters["MainTexUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["NormalMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["MetallicMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["SmoothnessMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["AmbientOcclusionMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["EmissionMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["LightMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["LightMapAoUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
            }

            // Runs after all reads, so substituting the default name for a null or empty one never
            // affects the stream position.
            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
