/*
 * Holds preprocessing option fields, seven of the eleven booleans defaulting to true, plus a
 * behaviour choice.
 */
namespace Velletra.Holo
{
    public class HoloPreprocessOptions
    {
        /// <summary>
        /// A HoloBehaviours value left at its default is Nothing (zero), not the DefaultMovability
        /// that the HoloBehaviour field below is initialised to.
        /// </summary>
        public enum HoloBehaviours
        {
            Nothing = 0,
            DefaultMovability = 1,
            MakeTeleportable = 2,
        }
        public bool OptimizeModel;

        public bool VertexWelding = true;
        public bool RebuildNormals = true;
        public bool RecenterMeshes = true;
        public bool NormalizeMeshes = true;
        public bool ToLeftHanded = true;
        public bool GenerateMissingTextureCoordinates = true;
        public bool CollapsePivotNodes = true;
        public bool PreventAppResize;
        public bool PreventAppPlaceOnFloor;
        public bool UnifyIdenticalMaterials;
        public HoloBehaviours HoloBehaviour = HoloBehaviours.DefaultMovability;
    }
}
