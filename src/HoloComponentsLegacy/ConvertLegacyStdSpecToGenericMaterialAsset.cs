/*
 * Converts a legacy specular standard material into the lit shader, reading the stream in its
 * stored order and branching on the stream version where fields were added or removed. Fields the
 * lit shader has no slot for are read and dropped so every later read stays aligned.
 */
using Velletra.Base.Net;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using static Velletra.Holo.HoloIO;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class ConvertLegacyStdSpecToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();

            reader.ReadString();

            Shader = "Velletra/Lit";

            ColorParameters["Color"] = reader.Read<Color4F>();

            reader.Read<Color4F>();

            TextureParameters["MainTex"] = reader.Read<HoloComponentIdentifier>();
            TextureParameters["SmoothnessMap"] = reader.Read<HoloComponentIdentifier>();

            TextureParameters["NormalMap"] = reader.Read<HoloComponentIdentifier>();

            ScalarParameters["SmoothnessStrength"] = reader.ReadSingle();

            // This float exists only in streams older than HOLO_GlassMaterials; reading it in
            // newer streams would shift every later field.
            if (!reader.VersionAtOrAbove(HOLO_GlassMaterials))
            {
                reader.ReadSingle();
            }

            if (reader.VersionAtOrAbove(HOLO_MaterialTiling))
            {
                // Six Float2 pairs follow: the first is used as scroll, the fourth as tiling, and
                // the rest are skipped.
                var mainTexScroll = reader.Read<Float2>();
                
                reader.Read<Float2>();
                reader.Read<Float2>();

                var mainTexTiling = reader.Read<Float2>();

                reader.Read<Float2>();
                reader.Read<Float2>();

                // One packed (tiling, scroll) vector is copied into all eight UV slots, so every
                // map shares the main texture's transform. Streams older than HOLO_MaterialTiling
                // set none of them.
                VectorParameters["MainTexUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["NormalMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["MetallicMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["SmoothnessMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["AmbientOcclusionMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["EmissionMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["LightMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
                VectorParameters["LightMapAoUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
            }

            if (reader.VersionAtOrAbove(HOLO_MaterialSpecularTransparency))
            {
                // Present only from HOLO_MaterialSpecularTransparency on, and read only to keep
                // the stream position in step.
                reader.ReadInt32();
            }

            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
