// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// A material as a model file describes it. Compared by reference: meshes that share one
    /// MaterialInfo share the material.
    /// </summary>
    public class MaterialInfo
    {
        public string Name { get; set; }
        public Color4F Diffuse { get; set; } = Color4F.White;
        /// <summary>The diffuse texture path as the file gives it, or null.</summary>
        public string DiffuseTexture { get; set; }
        /// <summary>A shader to use instead of the default one, or null.</summary>
        public string ShaderOverride { get; set; }
    }
}
