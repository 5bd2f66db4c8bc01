// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections.Generic;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Welds duplicate vertices.
    /// </summary>
    public static class MeshOptimizer
    {
        /// <summary>
        /// A new mesh in which vertices whose every attribute (position, normal, tangent, texture
        /// coordinate, colour) agrees within epsilon, component by component, become the first of them;
        /// faces are remapped. Submeshes and binding matrices are copied. The input is not changed.
        /// </summary>
        public static Mesh Optimize(Mesh mesh, float epsilon)
        {
            var result = new Mesh
            {
                SubMeshes = mesh.SubMeshes == null ? null : new List<SubMesh>(mesh.SubMeshes),
                InverseBindingMatrices = mesh.InverseBindingMatrices == null ? null : new List<Matrix34>(mesh.InverseBindingMatrices)
            };
            var vertices = mesh.Vertices ?? new List<Float3>();
            int count = vertices.Count;
            var normals = PerVertex(mesh.Normals, count);
            var tangents = PerVertex(mesh.Tangents, count);
            var uvs = PerVertex(mesh.TextureCoordinates, count);
            var colors = PerVertex(mesh.Colors, count);

            result.CreateVertexList();
            if (normals != null) result.CreateNormalList();
            if (tangents != null) result.CreateTangentList();
            if (uvs != null) result.CreateTextureCoordinateList();
            if (colors != null) result.Colors = new List<Color4F>();

            // Cells are at least the tolerance wide, and wide enough for the coordinates to fit a long.
            var grid = new VertexGrid(MathF.Max(epsilon, VertexGrid.PositionTolerance(vertices)));
            var newIndex = new int[count];
            var firstOf = new List<int>();
            for (int i = 0; i < count; i++)
            {
                int v = i;
                int found = grid.Find(vertices[i], j => Same(mesh, firstOf[j], v, epsilon, normals, tangents, uvs, colors));
                if (found >= 0)
                {
                    newIndex[i] = found;
                    continue;
                }
                newIndex[i] = firstOf.Count;
                grid.Add(vertices[i], firstOf.Count);
                firstOf.Add(i);
                result.Vertices.Add(vertices[i]);
                result.Normals?.Add(normals[i]);
                result.Tangents?.Add(tangents[i]);
                result.TextureCoordinates?.Add(uvs[i]);
                result.Colors?.Add(colors[i]);
            }

            if (mesh.Faces != null)
            {
                result.CreateFacesList();
                foreach (var f in mesh.Faces)
                    result.Faces.Add(new Int3(newIndex[f.X], newIndex[f.Y], newIndex[f.Z]));
            }
            result.RecomputeBounds();
            return result;
        }

        private static List<T> PerVertex<T>(List<T> list, int count) => list != null && list.Count == count ? list : null;

        private static bool Same(Mesh mesh, int a, int b, float eps, List<Float3> normals, List<Float3> tangents, List<Float2> uvs, List<Color4F> colors)
        {
            if (!VertexGrid.Near(mesh.Vertices[a], mesh.Vertices[b], eps))
                return false;
            if (normals != null && !VertexGrid.Near(normals[a], normals[b], eps))
                return false;
            if (tangents != null && !VertexGrid.Near(tangents[a], tangents[b], eps))
                return false;
            if (uvs != null && (MathF.Abs(uvs[a].x - uvs[b].x) > eps || MathF.Abs(uvs[a].y - uvs[b].y) > eps))
                return false;
            if (colors != null)
            {
                var p = colors[a];
                var q = colors[b];
                if (MathF.Abs(p.r - q.r) > eps || MathF.Abs(p.g - q.g) > eps || MathF.Abs(p.b - q.b) > eps || MathF.Abs(p.a - q.a) > eps)
                    return false;
            }
            return true;
        }
    }
}
