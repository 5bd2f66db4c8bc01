/*
 * Plain container for four material colours plus alpha and smoothness values.
 */
using Velletra.Base.Math;

namespace Velletra.Holo
{
    public class MaterialAnimationInputs
    {
        public Color4F ambient;
        public Color4F diffuse;
        public Color4F specular;
        public Color4F emissive;
        public float alpha;
        public float smoothness;
    }
}
