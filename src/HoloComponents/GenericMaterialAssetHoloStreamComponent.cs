/*
 * Holds a material as a name, a shader name, a render-order integer and six dictionaries of
 * parameters keyed by property name, and moves it to and from a binary stream. DoRead consumes
 * fields in the same order DoWrite emits them, then normalises the result: null dictionaries
 * become empty, a null or empty Name gets a default, and two adjustments rewrite parameters of
 * older or customised materials. The texture dictionary holds component identifiers, and its
 * values form the Dependencies the component reports. CommonMaterialKeywords supplies shared
 * property-name strings and groupings, which MaterialComponentExtensions uses to guess a texture
 * type from a property name; that class also turns a material's body into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Graphics.Image2D;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.IO;
using System.Text;

namespace Velletra.Holo.HoloComponents
{
    /// <summary>
    /// Instances are filled either by code setting the public members or by DoRead. DoRead assigns
    /// every dictionary field through out, so a reference to one of them taken before a read no
    /// longer reflects the component afterwards.
    /// </summary>
    public class GenericMaterialAssetHoloStreamComponent : AHoloStreamComponent, INamedHoloStreamComponent, IHoloStreamComponent, IBinaryStreamSerializable
    {
        /// <summary>
        /// Copies the static typeIdentifier when each instance is constructed, so reassigning that
        /// mutable static field changes the id only for instances created afterwards.
        /// </summary>
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(301); //301 >> "Generic Material Asset"


        /// <summary>
        /// Yields the identifiers stored in TextureParameters. Dictionary.Values is a live view, so
        /// adding or removing a texture parameter changes the reported dependencies with no further
        /// bookkeeping; an identifier stored under two keys appears twice.
        /// </summary>
        public override IEnumerable<HoloComponentIdentifier> Dependencies => TextureParameters.Values;

        public int RenderOrderUnity { get; set; } = -1;

        /// <summary>
        /// New instances start on this shader name. The specular adjustment in DoRead applies only
        /// when Shader equals this exact string.
        /// </summary>
        public string Shader { get; set; } = "Velletra/Lit";

        /// <summary>
        /// May be null until set or read. DoRead replaces a null or empty name with a default, and
        /// DoWrite writes an empty string for null.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Each dictionary is written as its own block, so a new kind of parameter needs matching
        /// additions in DoRead and DoWrite at the same position.
        /// </summary>
        public Dictionary<string, double> ScalarParameters = new Dictionary<string, double>();
        public Dictionary<string, Float4> VectorParameters = new Dictionary<string, Float4>();

        public Dictionary<string, Color4F> ColorParameters = new Dictionary<string, Color4F>();
        /// <summary>
        /// Values are identifiers of other components rather than inline data; this dictionary is
        /// what Dependencies exposes.
        /// </summary>
        public Dictionary<string, HoloComponentIdentifier> TextureParameters = new Dictionary<string, HoloComponentIdentifier>();

        public Dictionary<string, bool> KeywordParameters = new Dictionary<string, bool>();

        /// <summary>
        /// DoRead reads this block only from streams at or above HOLO_MaterialCustomKeywordParams,
        /// while DoWrite always writes it.
        /// </summary>
        public Dictionary<string, string> CustomParameters = new Dictionary<string, string>();

        /// <summary>
        /// Reads the fixed fields, then the dictionaries, then repairs and upgrades the result; the
        /// read order must stay identical to DoWrite's or every later field is misread. A stream
        /// below HOLO_SpecularMapColorFix whose Shader is "Velletra/Lit", whose SpecularMap texture
        /// is valid and whose workflowMode is "Specular" gets SpecularColor set to white through
        /// the indexer, overwriting any stored value instead of throwing.
        /// </summary>
        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            Shader = reader.ReadString();
            RenderOrderUnity = reader.ReadInt32();
            // Each block is read with a key reader and a value reader. Any dictionary that comes
            // back null is replaced by the checks further down.
            BinaryStreamHelpers.ReadDictionary(out ScalarParameters, reader, (IBinaryReader r) => r.ReadString(), (IBinaryReader r) => r.ReadDouble());
            BinaryStreamHelpers.ReadDictionary(out VectorParameters, reader, (IBinaryReader r) => r.ReadString(), (IBinaryReader r) => BinaryStreamHelpers.Read<Float4>(r));
            BinaryStreamHelpers.ReadDictionary(out ColorParameters, reader, (IBinaryReader r) => r.ReadString(), (IBinaryReader r) => BinaryStreamHelpers.Read<Color4F>(r));
            BinaryStreamHelpers.ReadDictionary(out TextureParameters, reader, (IBinaryReader r) => r.ReadString(), (IBinaryReader r) => BinaryStreamHelpers.Read<HoloComponentIdentifier>(r));
            BinaryStreamHelpers.ReadDictionary(out KeywordParameters, reader, (IBinaryReader r) => r.ReadString(), (IBinaryReader r) => r.ReadBoolean());

            // Older streams have no custom block, and reading one anyway would consume bytes that
            // belong to whatever follows. When the block is skipped, CustomParameters keeps its
            // current value, which is an empty dictionary on a fresh instance.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_MaterialCustomKeywordParams))
                BinaryStreamHelpers.ReadDictionary(out CustomParameters, reader, (IBinaryReader r) => r.ReadString(), (IBinaryReader r) => r.ReadString());

            // Makes every dictionary non-null before the adjustments below run their TryGetValue
            // and ContainsKey lookups, and before Dependencies or DoWrite use them.
            if (ScalarParameters == null)
            {
                ScalarParameters = new Dictionary<string, double>();
            }
            if (VectorParameters == null)
            {
                VectorParameters = new Dictionary<string, Float4>();
            }
            if (ColorParameters == null)
            {
                ColorParameters = new Dictionary<string, Color4F>();
            }
            if (TextureParameters == null)
            {
                TextureParameters = new Dictionary<string, HoloComponentIdentifier>();
            }
            if (KeywordParameters == null)
            {
                KeywordParameters = new Dictionary<string, bool>();
            }
            if (CustomParameters == null)
            {
                CustomParameters = new Dictionary<string, string>();
            }
            // An empty name is treated the same as a missing one.
            if (string.IsNullOrEmpty(Name))
            {
                Name = "Velletra Material";
            }

            //If this (old) material's from before this version, and it was a specular map material with a SpecularMap property assigned, set its specular color to white
            if (reader.VersionBelow(HoloIO.HOLO_SpecularMapColorFix) && Shader == "Velletra/Lit" && TextureParameters.TryGetValue("SpecularMap", out var specularMap) &&
                specularMap.IsValid() && CustomParameters.TryGetValue("workflowMode", out var workflowModeString) && workflowModeString == "Specular")
                ColorParameters["SpecularColor"] = Color4F.White; 

            // Adding a shim to allow us to load materials customized with InvertSmoothness with a SmoothnessMapDecoding vector
            if (KeywordParameters != null && KeywordParameters.ContainsKey("InvertSmoothness"))
            {
                // First, check if the material already has SmoothnessMapDecoding
                if (VectorParameters == null || !VectorParameters.ContainsKey("SmoothnessMapDecoding"))
                {
                    // Reached only when InvertSmoothness is a keyword and no SmoothnessMapDecoding
                    // vector exists, so a stored decoding vector always wins over the keyword.
                    // Because of that guard, the Add below cannot hit a duplicate key.
                    if (KeywordParameters.TryGetValue("InvertSmoothness", out var invert))
                    {
                        if (VectorParameters == null)
                            VectorParameters = new Dictionary<string, Float4>();

                        // The keyword's boolean picks the vector: true gives (1.0, -0.34, 0, 0)
                        // and false gives (0, 0.34, 0, 0).
                        VectorParameters.Add("SmoothnessMapDecoding",
                            invert ? new Float4(1.0, -0.34, 0.0, 0.0) : new Float4(0.0, 0.34, 0.0, 0.0));
                    }
                }
            }

        }

        /// <summary>
        /// Writes the sequence DoRead reads. ToMaterialDataBytes depends on this method emitting
        /// only the material body and nothing else.
        /// </summary>
        internal override void DoWrite(IBinaryWriter writer)
        {
            writer.Write(this.Name ?? ""); //Never write a null name
            writer.Write(this.Shader ?? ""); //Never write a null shader
            writer.Write(this.RenderOrderUnity);
            // The blocks go out in the order scalar, vector, color, texture, keyword, custom,
            // which DoRead expects.
            BinaryStreamHelpers.WriteDictionary(this.ScalarParameters, writer, (s, w) => w.Write(s), (f, w) => writer.Write(f));
            BinaryStreamHelpers.WriteDictionary(this.VectorParameters, writer, (s, w) => w.Write(s), (vector, w) => vector.Write(writer));
            BinaryStreamHelpers.WriteDictionary(this.ColorParameters, writer, (s, w) => w.Write(s), (c, w) => c.Write(writer));
            BinaryStreamHelpers.WriteDictionary(this.TextureParameters, writer, (s, w) => w.Write(s), (c, w) => BinaryStreamHelpers.Write(w, c));
            BinaryStreamHelpers.WriteDictionary(this.KeywordParameters, writer, (s, w) => w.Write(s), (c, w) => w.Write(c));
            // Written unconditionally, so the output carries the custom block that readers at or
            // above HOLO_MaterialCustomKeywordParams look for after the keyword block.
            BinaryStreamHelpers.WriteDictionary(this.CustomParameters, writer, (s, w) => w.Write(s), (c, w) => w.Write(c));
        }
    }

    /// <summary>
    /// Shared name strings plus groupings of them. The string values are what get compared, and
    /// some identifiers differ from their values; for example, _AOMap holds "_AmbientOcclusionMap".
    /// </summary>
    public static class CommonMaterialKeywords
    {
        public const string _MainTex = "_MainTex";
        public const string _NormalMap = "_NormalMap";
        public const string _MetallicMap = "_MetallicMap";
        public const string _SmoothnessMap = "_SmoothnessMap";
        public const string _AOMap = "_AmbientOcclusionMap";

        public const string _EmissionMap = "_EmissionMap";

        public const string _LightmapTex = "_LightmapTex";
        public const string _LightmapAoTex = "_LightmapAoTex";

        public const string _BumpMap = "_BumpMap";
        public const string _DetailNormalMap = "_DetailNormalMap";
        public const string _DetailAoMap = "_DetailAmbientOcclusionMap";
        public const string _DetailAlbedoMap = "_DetailAlbedoMap";

        public const string _WorkflowMode = "_WorkflowMode";

        //ColorParameters
        public const string _Color = "_Color";
        public const string _EmissionColor = "_EmissionColor";
        public const string _SpecularColor = "_SpecularColor";
        public const string _SpecularMap = "_SpecularMap";
        
        //StrengthParameters
        public const string _SpecularStrength = "_SpecularStrength";
        public const string _NormalStrength = "_NormalStrength";
        public const string _MetallicStrength = "_MetallicStrength";
        public const string _SmoothnessStrength = "_SmoothnessStrength";
        public const string _AoStrength = "_AoStrength";
        public const string _EmissionStrength = "_EmissionStrength";
        public const string _LightmapStrength = "_LightmapStrength";
        public const string _LightmapAoStrength = "_LightmapAoStrength";

        //Standard Shader parameters
        public const string _Cutoff = "_Cutoff";
        public const string _Transparency = "_Transparency";

        public const string _FresnelStrength = "_FresnelStrength";
        public const string _IndexofRefraction = "_IndexofRefraction";
        public const string _SoftParticlesNearFadeDistance = "_SoftParticlesNearFadeDistance";
        public const string _SoftParticlesFarFadeDistance = "_SoftParticlesFarFadeDistance";
        public const string _CameraNearFadeDistance = "_CameraNearFadeDistance";
        public const string _CameraFarFadeDistance = "_CameraFarFadeDistance";
        public const string _DistortionBlend = "_DistortionBlend";
        public const string _DistortionStrength = "_DistortionStrength";

        //Standard Shader State
        public const string _Surface = "_Surface";
        public const string _AlphaClip = "_AlphaClip";
        public const string _Blend = "_Blend";
        public const string _BlendOp = "_BlendOp";
        public const string _SrcBlend = "_SrcBlend";
        public const string _DstBlend = "_DstBlend";
        public const string _ColorMode = "_ColorMode";
        public const string _CullMode = "_Cull";
        public const string _ZWrite = "_ZWrite";

        // other common
        public const string _DetailAlbedoStrength = "_DetailAlbedoStrength";
        public const string _DetailNormalStrength = "_DetailNormalStrength";
        public const string _DetailAoStrength = "_DetailAoStrength";
        public const string _DetailTiling = "_DetailTiling";

        //Toggles
        public const string _CUTOUT = "_CUTOUT";
        public const string _FADE = "_FADE";
        public const string _SMOOTHFADE = "_SMOOTHFADE";
        public const string _LIGHTMAP = "_LIGHTMAP";
        public const string _INVERTSMOOTHNESS = "_INVERTSMOOTHNESS";
        public const string _REFRACTION = "_REFRACTION";
        public const string _DISTORTION_ON = "_DISTORTION_ON";
        public const string _EMISSION = "_EMISSION";
        public const string _FLIPBOOKBLENDING_ON = "_FLIPBOOKBLENDING_ON";
        public const string _SOFTPARTICLES_ON = "_SOFTPARTICLES_ON";
        public const string _CAMERAFADING_ON = "_FADING_ON";
        public const string _ALPHABLEND_ON = "_ALPHABLEND_ON";
        public const string _ALPHAPREMULTIPLY_ON = "_ALPHAPREMULTIPLY_ON";
        public const string _ALPHAMODULATE_ON = "_ALPHAMODULATE_ON";
        public const string _SURFACE_TYPE_TRANSPARENT = "_SURFACE_TYPE_TRANSPARENT";
        public const string _ALPHATEST_ON = "_ALPHATEST_ON";
        public const string _DETAIL = "_DETAIL";
        public const string _COLOROVERLAY_ON = "_COLOROVERLAY_ON";
        public const string _COLORCOLOR_ON = "_COLORCOLOR_ON";
        public const string _COLORADDSUBDIFF_ON = "_COLORADDSUBDIFF_ON";
        public const string _BaseColorAddSubDiff = "_BaseColorAddSubDiff";
        public const string _SPECULAR_SETUP = "_SPECULAR_SETUP";

        //Shop shaders
        public const string _ChromaKeyColor = "_ChromaKeyColor";
        public const string _ChromaKeyHueAllowance = "_ChromaKeyHueAllowance";
        public const string _ChromaKeySaturationAllowance = "_ChromaKeySaturationAllowance";
        public const string _ChromaKeyValueAllowance = "_ChromaKeyValueAllowance";

        public const string _BackfaceAlphaMult = "_BackfaceAlphaMult";

        //Velletra voyager shaders
        public const string _Splatmap = "_Splatmap";

        public const string _Layer_0_Color = "_Layer_0_Color";
        public const string _Layer_0_AlbedoMap = "_Layer_0_AlbedoMap";
        public const string _Layer_0_NormalMap = "_Layer_0_NormalMap";
        public const string _Layer_0_NormalStrength = "_Layer_0_NormalStrength";
        public const string _Layer_0_FresnelStrength = "_Layer_0_FresnelStrength";
        public const string _Layer_0_Mask = "_Layer_0_Mask";
        public const string _Layer_0_Scale = "_Layer_0_Scale";
        public const string _Layer_0_Min = "_Layer_0_Min";
        public const string _Layer_0_Max = "_Layer_0_Max";

        public const string _Layer_1_Color = "_Layer_1_Color";
        public const string _Layer_1_AlbedoMap = "_Layer_1_AlbedoMap";
        public const string _Layer_1_NormalMap = "_Layer_1_NormalMap";
        public const string _Layer_1_NormalStrength = "_Layer_1_NormalStrength";
        public const string _Layer_1_FresnelStrength = "_Layer_1_FresnelStrength";
        public const string _Layer_1_Mask = "_Layer_1_Mask";
        public const string _Layer_1_Scale = "_Layer_1_Scale";
        public const string _Layer_1_Min = "_Layer_1_Min";
        public const string _Layer_1_Max = "_Layer_1_Max";

        public const string _Layer_2_Color = "_Layer_2_Color";
        public const string _Layer_2_AlbedoMap = "_Layer_2_AlbedoMap";
        public const string _Layer_2_NormalMap = "_Layer_2_NormalMap";
        public const string _Layer_2_NormalStrength = "_Layer_2_NormalStrength";
        public const string _Layer_2_FresnelStrength = "_Layer_2_FresnelStrength";
        public const string _Layer_2_Mask = "_Layer_2_Mask";
        public const string _Layer_2_Scale = "_Layer_2_Scale";
        public const string _Layer_2_Min = "_Layer_2_Min";
        public const string _Layer_2_Max = "_Layer_2_Max";

        public const string _Layer_3_Color = "_Layer_3_Color";
        public const string _Layer_3_AlbedoMap = "_Layer_3_AlbedoMap";
        public const string _Layer_3_NormalMap = "_Layer_3_NormalMap";
        public const string _Layer_3_NormalStrength = "_Layer_3_NormalStrength";
        public const string _Layer_3_FresnelStrength = "_Layer_3_FresnelStrength";
        public const string _Layer_3_Mask = "_Layer_3_Mask";
        public const string _Layer_3_Scale = "_Layer_3_Scale";
        public const string _Layer_3_Min = "_Layer_3_Min";
        public const string _Layer_3_Max = "_Layer_3_Max";

        /// <summary>
        /// Pairs each strength parameter name (key) with a texture property name (value). It has
        /// ten entries, is looked up by strength name, and is a mutable static shared by every
        /// caller.
        /// </summary>
        public static Dictionary<string, string> StrengthMaterialCorrelations = new Dictionary<string, string>
        {
            { _NormalStrength, _NormalMap},
            { _MetallicStrength, _MetallicMap },
            { _SmoothnessStrength, _SmoothnessMap },
            { _AoStrength, _AOMap },
            { _EmissionStrength, _EmissionMap },
            { _LightmapStrength, _LightmapTex },
            { _LightmapAoStrength, _LightmapAoTex },
            { _DetailAlbedoStrength, _DetailAlbedoMap },
            { _DetailNormalStrength, _DetailNormalMap },
            { _DetailAoStrength, _DetailAoMap }
        };

        /// <summary>
        /// Checked last by GuessTextureTypeByPropertyName, so a name that also matches an earlier
        /// group resolves to that group. It lists names such as _Color and _SpecularColor alongside
        /// map names, plus two literal names that have no constant.
        /// </summary>
        public static List<string> ColorMapPropertyNameVariants = new List<string>
        {
            _MainTex,
            _SpecularColor,

            _Color,
            _DetailAlbedoMap,

            "_AlbedoMap",
            "_ColorMap",

            _EmissionMap,

            _Layer_0_AlbedoMap,
            _Layer_1_AlbedoMap,
            _Layer_2_AlbedoMap,
            _Layer_3_AlbedoMap
        };

        /// <summary>
        /// Checked first when guessing, so a match here takes precedence over every other group.
        /// </summary>
        public static List<string> NormalMapPropertyNameVariants = new List<string>
        {
            _NormalMap,
            _BumpMap,

            _Layer_0_NormalMap,
            _Layer_1_NormalMap,
            _Layer_2_NormalMap,
            _Layer_3_NormalMap,

            _DetailNormalMap
        };

        public static List<string> SmoothnessMapPropertyNameVariants = new List<string>
        {
            _SmoothnessMap,
        };

        public static List<string> MetallicMapPropertyNameVariants = new List<string>
        {
            _MetallicMap,
        };

        public static List<string> AmbientOcclusionMapPropertyNameVariants = new List<string>
        {
            _AOMap,
            _DetailAoMap
        };

        public static List<string> LightMapPropertyNameVariants = new List<string>
        {
            _LightmapTex,
            _LightmapAoTex
        };
    }

    public static class MaterialComponentExtensions
    {
        /// <summary>
        /// Serialises the body through the component's DoWrite, without the unique ComponentId,
        /// into a UTF-8 raw writer and returns the buffered bytes, so equal materials give equal
        /// bytes.
        /// </summary>
        public static byte[] ToMaterialDataBytes(this GenericMaterialAssetHoloStreamComponent m)
        {
            // A fresh stream per call; its contents become the returned array.
            var ms = new MemoryStream();
            var w = new RawBinaryWriter(ms, Encoding.UTF8);

            m.DoWrite(w);
            // Pushes any bytes the writer still holds into ms before ToArray copies the stream;
            // without it the returned body could be cut short.
            w.Flush();

            return ms.ToArray();
        }

        /// <summary>
        /// Returns the type of the first group, in the order normal, smoothness, metallic, ambient
        /// occlusion, lightmap, color, that has a listed name containing materialPropName as a
        /// substring. For example, "AmbientOcclusionMap" is contained in "_AmbientOcclusionMap" and
        /// yields Ao, and "_EmissionMap" passes the first five groups and yields Color.
        /// </summary>
        public static ImageTextureTypeEnum GuessTextureTypeByPropertyName(string materialPropName)
        {
            if (CommonMaterialKeywords.NormalMapPropertyNameVariants.Any(n => n.Contains(materialPropName)))
                return ImageTextureTypeEnum.Normal;
            if (CommonMaterialKeywords.SmoothnessMapPropertyNameVariants.Any(n => n.Contains(materialPropName)))
                return ImageTextureTypeEnum.Smoothness;
            if (CommonMaterialKeywords.MetallicMapPropertyNameVariants.Any(n => n.Contains(materialPropName)))
                return ImageTextureTypeEnum.Metallic;
            if (CommonMaterialKeywords.AmbientOcclusionMapPropertyNameVariants.Any(n => n.Contains(materialPropName)))
                return ImageTextureTypeEnum.Ao;
            if (CommonMaterialKeywords.LightMapPropertyNameVariants.Any(n => n.Contains(materialPropName)))
                return ImageTextureTypeEnum.Lightmap;
            if (CommonMaterialKeywords.ColorMapPropertyNameVariants.Any(n => n.Contains(materialPropName)))
                return ImageTextureTypeEnum.Color;

            // Reached when no listed name contains the argument, as with "_Splatmap" or a longer
            // name such as "_NormalMap2".
            return ImageTextureTypeEnum.Unknown;
        }
    }
}
