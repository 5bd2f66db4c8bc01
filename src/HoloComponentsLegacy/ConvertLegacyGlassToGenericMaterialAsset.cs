/*
 * Turns a legacy glass material record into a glass-shader material, reading fields in stream
 * order and dropping unused ones so later reads stay aligned. Reflectivity is not stored as a
 * shader value; it is converted into an index of refraction.
 */
using System;

using Velletra.Base.Net;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class ConvertLegacyGlassToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();

            reader.ReadString();

            Shader = "Velletra/Glass";

            reader.Read<Color4F>();

            ColorParameters["Color"] = reader.Read<Color4F>();

            TextureParameters["MainTex"] = reader.Read<HoloComponentIdentifier>();
            TextureParameters["NormalMap"] = reader.Read<HoloComponentIdentifier>();

            // Two of the four Float2s are discarded, and the same scroll and tiling feed both the
            // main and normal map UVs.
            var mainTexScroll = reader.Read<Float2>();
            reader.Read<Float2>();
            var mainTexTiling = reader.Read<Float2>();
            reader.Read<Float2>();

            VectorParameters["MainTexUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);
            VectorParameters["NormalMapUvs"] = new Float4(mainTexTiling.x, mainTexTiling.y, mainTexScroll.x, mainTexScroll.y);

            ScalarParameters["SmoothnessStrength"] = reader.ReadSingle();
            
            // Inverts the normal-incidence Fresnel reflectance R = ((n-1)/(n+1))^2 to get n =
            // (1+√R)/(1-√R). For example, R = 0.04 gives √R = 0.2 and n = 1.2/0.8 = 1.5, while any
            // R at or below 0 gives n = 1.
            var reflectivity = reader.ReadSingle();
            if (reflectivity <= 0)
            {
                ScalarParameters["IndexOfRefraction"] = 1;
            }
            else if (reflectivity >= 0.99)
            {
                // The denominator goes to zero as R approaches 1, so n is clamped to 100, which
                // R reaches at about 0.96.
                ScalarParameters["IndexOfRefraction"] = 100;
            }
            else
            {
                ScalarParameters["IndexOfRefraction"] = Math.Min(100, (1 + Math.Sqrt(reflectivity)) / (1 - Math.Sqrt(reflectivity)));
            }

            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
