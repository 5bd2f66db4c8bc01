// Part of the stand-in for the absent Velletra.Base library.
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Joins meshes into one.
    /// </summary>
    public static class MeshCombiner
    {
        /// <summary>
        /// One new mesh with every input's vertices and faces, face indices offset. An attribute is
        /// kept only if every input with vertices has one per vertex. Null inputs are skipped; the
        /// result has no submeshes or binding matrices.
        /// </summary>
        public static Mesh Combine(IEnumerable<Mesh> meshes)
        {
            var inputs = meshes.Where(m => m?.Vertices != null && m.Vertices.Count > 0).ToList();
            var result = new Mesh();
            result.CreateVertexList();
            result.CreateFacesList();
            if (inputs.All(m => PerVertex(m, m.Normals))) result.CreateNormalList();
            if (inputs.All(m => PerVertex(m, m.Tangents))) result.CreateTangentList();
            if (inputs.All(m => PerVertex(m, m.TextureCoordinates))) result.CreateTextureCoordinateList();
            if (inputs.All(m => PerVertex(m, m.Colors))) result.Colors = new List<Color4F>();

            foreach (var m in inputs)
            {
                int offset = result.Vertices.Count;
                result.Vertices.AddRange(m.Vertices);
                result.Normals?.AddRange(m.Normals);
                result.Tangents?.AddRange(m.Tangents);
                result.TextureCoordinates?.AddRange(m.TextureCoordinates);
                result.Colors?.AddRange(m.Colors);
                if (m.Faces == null)
                    continue;
                foreach (var f in m.Faces)
                    result.Faces.Add(new Int3(f.X + offset, f.Y + offset, f.Z + offset));
            }
            result.RecomputeBounds();
            return result;
        }

        private static bool PerVertex<T>(Mesh m, List<T> list) => list != null && list.Count == m.Vertices.Count;
    }
}
