/*
 * Converts a legacy particle material record into the internal unlit particle shader, copying
 * textures, colors, and fade and distortion scalars in stream order. A float surface value picks
 * opaque or transparent. A trailing list of shader keyword names turns on matching keyword flags,
 * and the name fallback runs last, after every field is consumed.
 */
using System.Collections.Generic;
using Velletra.Base.Net;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class ConvertLegacyParticleUnlitToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            reader.ReadString();

            Shader = "Velletra/Internal/Particles/Unlit";

            TextureParameters["MainTex"] = reader.Read<HoloComponentIdentifier>();
            ColorParameters["Color"] = reader.Read<Color4F>();
            ScalarParameters["Cutoff"] = reader.ReadSingle();

            TextureParameters["BumpMap"] = reader.Read<HoloComponentIdentifier>();

            ColorParameters["EmissionColor"] = reader.Read<Color4F>();
            TextureParameters["EmissionMap"] = reader.Read<HoloComponentIdentifier>();

            ScalarParameters["SoftParticlesNearFadeDistance"] = reader.ReadSingle();
            ScalarParameters["SoftParticlesFarFadeDistance"] = reader.ReadSingle();
            ScalarParameters["CameraNearFadeDistance"] = reader.ReadSingle();
            ScalarParameters["CameraFarFadeDistance"] = reader.ReadSingle();
            ScalarParameters["DistortionBlend"] = reader.ReadSingle();
            ScalarParameters["DistortionStrength"] = reader.ReadSingle();

            // The surface value is used as a float threshold: anything up to and including 0.5
            // selects opaque, and 1, for example, selects transparent.
            var surfType = reader.ReadSingle();
            if (surfType <= 0.5f)
            {
                CustomParameters["_Surface"] = "opaque";
            }
            else
            {
                CustomParameters["_Surface"] = "transparent";
            }

            // Set for both surface types, so the blend mode does not depend on the surface value.
            CustomParameters["transparencyBlendMode"] = "alphaTransparentBlend";

            ScalarParameters["AlphaClip"] = reader.ReadSingle();

            System.Collections.Generic.List<string> skw;
            // The keyword list follows the alpha clip value. If it comes back null, the
            // null-conditional checks below evaluate to false and no keyword is set.
            reader.ReadList<string>(out skw, (r) => r.ReadString());

            // Keywords are only ever added as true here; a name missing from the list adds no
            // entry at all rather than a false one.
            if (skw?.Contains("_DISTORTION_ON") == true)
            {
                KeywordParameters["Distortion"] = true;
            }

            if (skw?.Contains("_EMISSION") == true)
            {
                KeywordParameters["Emission"] = true;
            }

            if (skw?.Contains("_FADING_ON") == true)
            {
                KeywordParameters["Fading"] = true;
            }

            if (skw?.Contains("_FLIPBOOKBLENDING_ON") == true)
            {
                KeywordParameters["FlipbookBlending"] = true;
            }

            if (skw?.Contains("_SOFTPARTICLES_ON") == true)
            {
                KeywordParameters["SoftParticles"] = true;
            }

            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }
        }
    }
}
