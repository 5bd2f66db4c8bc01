/*
 * Builds a Width by Height rectangle in the XZ plane, centred on the origin, with four vertices
 * carrying +Y normals and corner UVs and two triangles. Write and Read handle Width and then
 * Height in matching order.
 */
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;

namespace Velletra.Holo
{
    public class ProceduralMeshPlane : IProceduralMesh
    {
        public float Width;
        public float Height;

        public void Write(IBinaryWriter writer)
        {
            writer.Write(Width);
            writer.Write(Height);
        }

        public void Read(IBinaryReader reader)
        {
            Width = reader.ReadSingle();
            Height = reader.ReadSingle();
        }

        public Mesh BuildProceduralMesh()
        {
            var mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateTextureCoordinateList();
            mesh.CreateFacesList();

            
            mesh.AddVertex(new Float3(Width / 2, 0, Height / 2));
            mesh.AddNormal(Float3.YAxis);
            // UV (1, 1) goes on the +X, +Z corner, so U follows X and V follows Z.
            mesh.AddTextureCoordinate(new Float2(1, 1)); 
            
            mesh.AddVertex(new Float3(Width / 2, 0, -Height / 2));
            mesh.AddNormal(Float3.YAxis);
            mesh.AddTextureCoordinate(new Float2(1, 0));
            
            mesh.AddVertex(new Float3(-Width / 2, 0, Height / 2));
            mesh.AddNormal(Float3.YAxis);
            mesh.AddTextureCoordinate(new Float2(0, 1));

            mesh.AddVertex(new Float3(-Width / 2, 0, -Height / 2));
            mesh.AddNormal(Float3.YAxis);
            mesh.AddTextureCoordinate(new Float2(0, 0));

            // Vertex order is (+X,+Z), (+X,−Z), (−X,+Z), (−X,−Z); both triangles share the
            // diagonal from vertex 1 to vertex 2.
            mesh.AddTriangle(new Int3(0, 2, 1));
            mesh.AddTriangle(new Int3(1, 2, 3));

            return mesh;
        }
    }
}
