// Part of the stand-in for the absent Velletra.Base library.

namespace Velletra.Base.Graphics.Image2D
{
    /// <summary>
    /// What a texture image holds.
    /// </summary>
    public enum ImageTextureTypeEnum
    {
        Unspecified = 0,
        Unknown,
        Color,
        Normal,
        Smoothness,
        Metallic,
        Ao,
        Lightmap,
    }
}
