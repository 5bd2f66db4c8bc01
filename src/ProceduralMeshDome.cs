/*
 * Builds a dome from the serialized Radius on a grid of 257 rows by 65 columns. Lower rows lie on
 * a flat disc and upper rows on a sphere, and the finished mesh then goes through MeshOperator to
 * collapse vertices and rebuild normals.
 */
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;
using System;

namespace Velletra.Holo
{
    public class ProceduralMeshDome : IProceduralMesh
    {
        public float Radius;

        public void Write(IBinaryWriter writer)
        {
            writer.Write(Radius);
        }

        public void Read(IBinaryReader reader)
        {
            Radius = reader.ReadSingle();
        }

        public Mesh BuildProceduralMesh()
        {
            // With beta and gamma both 0.5, the middle branch below never runs, so scale_smooth is
            // 0 for v ≤ 0.5 and 1 above it.
            float beta = 0.5f;
            float gamma = 0.5f;

            float domeheight = 10.0f;
            var numHorizontalSegments = 64;
            var numVerticalSegments = 256;

            var m = new Mesh();
            m.CreateVertexList();
            m.CreateNormalList();
            m.CreateTextureCoordinateList();
            m.CreateFacesList();

            var center = new Float3(0, domeheight, 0);




            for (int b = 0; b < numVerticalSegments + 1; b++)
            {

                float v = ((float)b) / ((float)numVerticalSegments);
                // v1 spans −π/2 to π/2, but the sphere point is only used where v is above 0.5,
                // which is where v1 is above 0.
                float v1 = (float)Math.PI * v - (float)Math.PI / 2;
                float scale_smooth = 0;
                if (v <= beta) scale_smooth = 0;
                else if (beta < v && v < gamma) scale_smooth = (v - beta) / (gamma - beta);
                else scale_smooth = 1;

                for (int a = 0; a < numHorizontalSegments + 1; a++)
                {
                    float u = ((float)a) / ((float)numHorizontalSegments);
                    float u1 = (float)(Math.PI * 2 * u);

                    var vertexPolar = Velletra.Base.Math.Float3.FromPolar(u1, v1, Radius);

                    // gamma is not above 0.5, so the disc distance is v²·Radius·4; at v = 0.5 that
                    // equals Radius, and the sphere point at v1 = 0 is the same FromPolar call, so
                    // both halves meet.
                    var vertexCylinder = Velletra.Base.Math.Float3.FromPolar(u1, 0, v * v * Radius*(gamma>0.5f ? 2 : 4) );

                    var vertex = Velletra.Base.Math.Float3.Lerp(vertexCylinder, vertexPolar, scale_smooth);


                    m.AddVertex(vertex);
                    m.AddNormal(Float3.YAxis);

                    var wm_normal = Float3.Subtract(vertex, center);
                    var psi = Velletra.Base.Math.Float3.CalculatePsi(wm_normal);
                    //because I don't feel like flipping the uv's in every shader, or for every asset that comes through, flip them here.
                    m.AddTextureCoordinate(new Float2(1f - u, psi * 1f / (float)Math.PI - 0.5f));
                }
            }

            for (int b = 0; b < numVerticalSegments; b++)
            {
                for (int a = 0; a < numHorizontalSegments; a++)
                {
                    var a1 = (a+1);

                    {
                        // The row stride is 65; for b = 0 and a = 0 the triangles are (0, 66, 1)
                        // and (0, 65, 66).
                        var f1 = new Int3(
                            (b+00) * (numHorizontalSegments + 1) + (a + 00),
                            (b + 01) * (numHorizontalSegments + 1) + a1,
                            (b + 00) * (numHorizontalSegments + 1) + a1
                            );
                        var f2 = new Int3(
                            (b + 00) * (numHorizontalSegments + 1) + (a + 00),
                            (b + 01) * (numHorizontalSegments + 1) + (a + 00),
                            (b + 01) * (numHorizontalSegments + 1) + a1
                            );

                        m.AddTriangle(f1);
                        m.AddTriangle(f2);
                    }
                }
            }

            // Runs once all triangles exist; row 0 has all 65 vertices at distance 0, and column
            // 64 repeats the positions of column 0.
            Velletra.Base.Graphics.MeshOperator.CollapseFacetedVertices(m);
            MeshOperator.BuildNormals(m, true);

            return m;
        }
    }
}
