// Part of the stand-in for the absent Velletra.Base library.
using System.Collections.Generic;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Moves a mesh's data by a transform.
    /// </summary>
    public static class MeshTranslator
    {
        /// <summary>
        /// In place: positions become p * m, normals go through the inverse-transpose of m's 3x3 and
        /// tangents (surface directions) through the 3x3 itself, both normalised. The winding is not
        /// changed, even by a mirroring m. The bounds are recomputed. A null mesh is left alone.
        /// </summary>
        public static void TranslateMesh(Mesh mesh, Matrix34 m)
        {
            if (mesh == null)
                return;
            if (mesh.Vertices != null)
            {
                for (int i = 0; i < mesh.Vertices.Count; i++)
                    mesh.Vertices[i] = mesh.Vertices[i] * m;
            }
            var normalMatrix = Matrix34.Transpose(m.Invert());
            TransformDirections(mesh.Normals, normalMatrix);
            TransformDirections(mesh.Tangents, m);
            mesh.RecomputeBounds();
        }

        private static void TransformDirections(List<Float3> directions, Matrix34 m)
        {
            if (directions == null)
                return;
            for (int i = 0; i < directions.Count; i++)
            {
                var v = directions[i];
                directions[i] = (m.a * v.X + m.b * v.Y + m.c * v.Z).Normalized();
            }
        }
    }
}
