// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections.Generic;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// In-place mesh operations: winding, normals, vertex collapsing and triangle statistics.
    /// </summary>
    public static class MeshOperator
    {
        /// <summary>Reverses every triangle's winding (a, b, c becomes a, c, b); normals are left as they are.</summary>
        public static void FlipAllFaces(Mesh mesh)
        {
            var faces = mesh.Faces;
            if (faces == null)
                return;
            for (int i = 0; i < faces.Count; i++)
            {
                var f = faces[i];
                faces[i] = new Int3(f.X, f.Z, f.Y);
            }
        }

        /// <summary>
        /// Mean and population standard deviation of the triangle areas; null for a null mesh or one
        /// without triangles.
        /// </summary>
        public static TriangleAreaStatistics CalculateTriangleAreaStatistics(Mesh mesh)
        {
            if (mesh?.Faces == null || mesh.Faces.Count == 0)
                return null;
            var areas = new double[mesh.Faces.Count];
            double sum = 0;
            for (int i = 0; i < areas.Length; i++)
            {
                areas[i] = 0.5 * FaceNormal(mesh.Vertices, mesh.Faces[i], false).Magnitude();
                sum += areas[i];
            }
            double mean = sum / areas.Length;
            double squares = 0;
            foreach (double area in areas)
                squares += (area - mean) * (area - mean);
            return new TriangleAreaStatistics(mean, System.Math.Sqrt(squares / areas.Length));
        }

        /// <summary>
        /// Gives each triangle corner the normalised mean of the unit face normals around its position
        /// whose angle to the corner's own face is at most angleRadians. A vertex whose corners get
        /// different normals is split into one vertex per normal (other attributes copied); faces are
        /// re-pointed at the split vertices. Vertices no face uses keep their normal (or +Y).
        /// </summary>
        public static void BuildFacetedNormals(Mesh mesh, float angleRadians, bool leftHanded)
        {
            var vertices = mesh.Vertices;
            var faces = mesh.Faces;
            if (vertices == null || faces == null)
                return;

            int originalCount = vertices.Count;
            var faceNormals = new Float3[faces.Count];
            for (int f = 0; f < faces.Count; f++)
                faceNormals[f] = FaceNormal(vertices, faces[f], leftHanded).Normalized();

            int[] group = VertexGrid.GroupByPosition(vertices, VertexGrid.PositionTolerance(vertices));
            var facesAtGroup = new Dictionary<int, List<int>>();
            for (int f = 0; f < faces.Count; f++)
            {
                foreach (int v in Corners(faces[f]))
                {
                    if (!facesAtGroup.TryGetValue(group[v], out var list))
                    {
                        list = new List<int>();
                        facesAtGroup.Add(group[v], list);
                    }
                    if (list.Count == 0 || list[list.Count - 1] != f)
                        list.Add(f);
                }
            }

            var normals = new List<Float3>(originalCount);
            for (int v = 0; v < originalCount; v++)
                normals.Add(FallbackNormal(mesh, v));

            float cosLimit = MathF.Cos(angleRadians) - 1e-6f;
            var assigned = new bool[originalCount];
            var vertexForNormal = new Dictionary<(int, float, float, float), int>();
            for (int f = 0; f < faces.Count; f++)
            {
                int[] corners = Corners(faces[f]);
                for (int k = 0; k < 3; k++)
                {
                    int v = corners[k];
                    var sum = Float3.Origin;
                    foreach (int g in facesAtGroup[group[v]])
                    {
                        if (Float3.Dot(faceNormals[f], faceNormals[g]) >= cosLimit)
                            sum += faceNormals[g];
                    }
                    var n = sum.Magnitude() > 0f ? sum.Normalized() : normals[v];
                    var key = (v, n.X, n.Y, n.Z);
                    if (!assigned[v])
                    {
                        assigned[v] = true;
                        normals[v] = n;
                        vertexForNormal.Add(key, v);
                    }
                    else if (vertexForNormal.TryGetValue(key, out int existing))
                    {
                        corners[k] = existing;
                    }
                    else
                    {
                        corners[k] = CloneVertex(mesh, v);
                        normals.Add(n);
                        vertexForNormal.Add(key, corners[k]);
                    }
                }
                faces[f] = new Int3(corners[0], corners[1], corners[2]);
            }
            mesh.Normals = normals;
        }

        /// <summary>
        /// Flips each triangle whose winding normal points away from the sum of its vertex normals.
        /// Does nothing without one normal per vertex.
        /// </summary>
        public static void FixFaceWindingNormals(Mesh mesh, bool leftHanded)
        {
            var faces = mesh.Faces;
            var normals = mesh.Normals;
            if (faces == null || mesh.Vertices == null || normals == null || normals.Count != mesh.Vertices.Count)
                return;
            for (int i = 0; i < faces.Count; i++)
            {
                var f = faces[i];
                var vertexNormal = normals[f.X] + normals[f.Y] + normals[f.Z];
                if (Float3.Dot(FaceNormal(mesh.Vertices, f, leftHanded), vertexNormal) < 0f)
                    faces[i] = new Int3(f.X, f.Z, f.Y);
            }
        }

        /// <summary>
        /// Merges the vertices at one position (within a millionth of the largest coordinate) into the
        /// first of them, keeping its attributes; faces are re-pointed and those left with a repeated
        /// index are removed.
        /// </summary>
        public static void CollapseFacetedVertices(Mesh mesh)
        {
            var vertices = mesh.Vertices;
            if (vertices == null)
                return;
            int count = vertices.Count;
            int[] group = VertexGrid.GroupByPosition(vertices, VertexGrid.PositionTolerance(vertices));
            var kept = new List<int>();
            var newIndex = new int[count];
            for (int i = 0; i < count; i++)
            {
                if (group[i] == i)
                {
                    newIndex[i] = kept.Count;
                    kept.Add(i);
                }
                else
                {
                    newIndex[i] = newIndex[group[i]];
                }
            }

            mesh.Vertices = Pick(vertices, kept, count);
            mesh.Normals = Pick(mesh.Normals, kept, count);
            mesh.Tangents = Pick(mesh.Tangents, kept, count);
            mesh.TextureCoordinates = Pick(mesh.TextureCoordinates, kept, count);
            mesh.Colors = Pick(mesh.Colors, kept, count);

            if (mesh.Faces == null)
                return;
            var faces = new List<Int3>(mesh.Faces.Count);
            foreach (var f in mesh.Faces)
            {
                var g = new Int3(newIndex[f.X], newIndex[f.Y], newIndex[f.Z]);
                if (g.X != g.Y && g.Y != g.Z && g.Z != g.X)
                    faces.Add(g);
            }
            mesh.Faces = faces;
        }

        /// <summary>
        /// Smooth normals: each vertex gets the normalised sum of the area-weighted normals of the
        /// faces that use it. Vertices no face uses keep their normal (or +Y).
        /// </summary>
        public static void BuildNormals(Mesh mesh, bool leftHanded)
        {
            var vertices = mesh.Vertices;
            if (vertices == null || mesh.Faces == null)
                return;
            var sums = new Float3[vertices.Count];
            foreach (var f in mesh.Faces)
            {
                var n = FaceNormal(vertices, f, leftHanded);
                sums[f.X] += n;
                sums[f.Y] += n;
                sums[f.Z] += n;
            }
            var normals = new List<Float3>(vertices.Count);
            for (int v = 0; v < vertices.Count; v++)
                normals.Add(sums[v].Magnitude() > 0f ? sums[v].Normalized() : FallbackNormal(mesh, v));
            mesh.Normals = normals;
        }

        // Winding: front faces are clockwise seen from outside in the mesh's own handedness, so the face normal is cross(c-a, b-a) for leftHanded=false and cross(b-a, c-a) for leftHanded=true.
        /// <summary>The unnormalised face normal; its length is twice the triangle's area.</summary>
        internal static Float3 FaceNormal(List<Float3> vertices, Int3 f, bool leftHanded)
        {
            var ab = vertices[f.Y] - vertices[f.X];
            var ac = vertices[f.Z] - vertices[f.X];
            return leftHanded ? Float3.Cross(ab, ac) : Float3.Cross(ac, ab);
        }

        private static int[] Corners(Int3 f) => new[] { f.X, f.Y, f.Z };

        private static Float3 FallbackNormal(Mesh mesh, int v)
        {
            var normals = mesh.Normals;
            return normals != null && v < normals.Count ? normals[v] : Float3.YAxis;
        }

        /// <summary>Appends a copy of vertex v (position, tangent, texture coordinate, colour) and returns its index.</summary>
        private static int CloneVertex(Mesh mesh, int v)
        {
            int count = mesh.Vertices.Count;
            CopyEntry(mesh.Tangents, v, count);
            CopyEntry(mesh.TextureCoordinates, v, count);
            CopyEntry(mesh.Colors, v, count);
            mesh.Vertices.Add(mesh.Vertices[v]);
            return count;
        }

        private static void CopyEntry<T>(List<T> list, int v, int count)
        {
            if (list != null && list.Count == count)
                list.Add(list[v]);
        }

        /// <summary>The entries at the kept indices, for a list with one entry per vertex; other lists as they are.</summary>
        private static List<T> Pick<T>(List<T> list, List<int> kept, int count)
        {
            if (list == null || list.Count != count)
                return list;
            var picked = new List<T>(kept.Count);
            foreach (int i in kept)
                picked.Add(list[i]);
            return picked;
        }
    }

    /// <summary>
    /// Mean and standard deviation of a mesh's triangle areas.
    /// </summary>
    public class TriangleAreaStatistics
    {
        internal TriangleAreaStatistics(double mean, double stdDev)
        {
            Mean = mean;
            StdDev = stdDev;
        }

        public double Mean { get; }
        public double StdDev { get; }
    }
}
