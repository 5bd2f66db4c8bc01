/*
 * Converts a legacy unlit material record into the unlit shader with color, main texture and, in
 * new enough streams, a packed UV transform. Later version-gated fields are consumed only when the
 * stream version says they exist.
 */
using Velletra.Base.Net;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using static Velletra.Holo.HoloIO;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class ConvertLegacyUnlitToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();

            reader.ReadString();

            Shader = "Velletra/Unlit";

            ColorParameters["Color"] = reader.Read<Color4F>();

            TextureParameters["MainTex"] = reader.Read<HoloComponentIdentifier>();

            if (reader.VersionAtOrAbove(HOLO_MaterialTiling))
            {
                var mainTexScroll = reader.Read<Float2>();
                var mainTexTiling = reader.Read<Float2>();
                
                VectorParameters["MainTexUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
            }

            if (reader.VersionAtOrAbove(HOLO_UnlitMaterialFlags))
            {
                // Present only in streams from HOLO_UnlitMaterialFlags on; this int is skipped and
                // not mapped to any parameter.
                reader.ReadInt32();
            }

            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
