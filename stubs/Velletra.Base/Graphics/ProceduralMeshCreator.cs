// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// The parameters of a procedural box: its size, centred on the origin, then placed by Transform.
    /// </summary>
    public class ProceduralBoxData
    {
        public Matrix34 Transform { get; set; } = Matrix34.Identity;
        public Float3 Size { get; set; } = new Float3(1, 1, 1);
    }

    /// <summary>
    /// Builds simple meshes from parameters.
    /// </summary>
    public static class ProceduralMeshCreator
    {
        /// <summary>
        /// A box of data.Size centred on the origin, then moved by data.Transform: 24 vertices (4 per
        /// face, each with the face's outward normal and UVs from (0,0) to (1,1)) and 12 triangles
        /// wound to face outward for leftHanded = false (see MeshOperator), also under a mirroring
        /// Transform. Bounds are computed.
        /// </summary>
        public static Mesh GenerateBox(ProceduralBoxData data)
        {
            var mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateTextureCoordinateList();
            mesh.CreateFacesList();
            var half = data.Size * 0.5f;

            Float3[] faceNormals = { Float3.XAxis, -Float3.XAxis, Float3.YAxis, Float3.NegYAxis, Float3.ZAxis, Float3.NegZAxis };
            foreach (var n in faceNormals)
            {
                // u and v span the face with cross(u, v) = n, so corners 0-1-2-3 turn counter-clockwise seen from outside.
                var u = n.Y != 0f ? Float3.XAxis : Float3.Cross(Float3.YAxis, n);
                var v = Float3.Cross(n, u);
                int first = mesh.Vertices.Count;
                for (int corner = 0; corner < 4; corner++)
                {
                    float s = corner == 1 || corner == 2 ? 1f : -1f;
                    float t = corner >= 2 ? 1f : -1f;
                    mesh.AddVertex((n + u * s + v * t) * half);
                    mesh.AddNormal(n);
                    mesh.AddTextureCoordinate(new Float2((s + 1f) * 0.5f, (t + 1f) * 0.5f));
                }
                // Clockwise seen from outside: the front-face winding (see MeshOperator).
                mesh.AddTriangle(new Int3(first, first + 2, first + 1));
                mesh.AddTriangle(new Int3(first, first + 3, first + 2));
            }

            MeshTranslator.TranslateMesh(mesh, data.Transform);
            if (data.Transform.CalculateDeterminant() < 0f)
                MeshOperator.FlipAllFaces(mesh);
            return mesh;
        }
    }
}
