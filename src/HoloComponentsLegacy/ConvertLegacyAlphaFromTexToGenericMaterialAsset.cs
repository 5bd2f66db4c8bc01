/*
 * Maps a legacy alpha material record onto the unlit shader. Fields are read strictly in stream
 * order, and unused ones are still consumed so each later read stays aligned.
 */
using Velletra.Base.Net;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class ConvertLegacyAlphaFromTexToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            reader.ReadString();

            Shader = "Velletra/Unlit";

            ColorParameters["Color"] = reader.Read<Color4F>();

            TextureParameters["MainTex"] = reader.Read<HoloComponentIdentifier>();

            var mainTexScroll = reader.Read<Float2>();
            var mainTexTiling = reader.Read<Float2>();

            // Tiling goes first and scroll last, though scroll is stored first in the stream:
            // scroll (0.1, 0) and tiling (2, 2) give (2, 2, 0.1, 0).
            VectorParameters["MainTexUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);

            reader.ReadSingle();
            reader.ReadSingle();

            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
