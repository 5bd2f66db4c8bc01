/*
 * Builds a flat disc mesh of the serialized Radius from two rows of 17 vertices joined into 16
 * quads of two triangles each, all with +Y normals. Write and Read handle Radius and then Height
 * in the same order.
 */
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;
using System;

namespace Velletra.Holo
{
    public class ProceduralMeshCircularPlane : IProceduralMesh
    {
        public float Radius;
        public float Height;

        public void Write(IBinaryWriter writer)
        {
            writer.Write(Radius);
            writer.Write(Height);
        }

        public void Read(IBinaryReader reader)
        {
            Radius = reader.ReadSingle();
            Height = reader.ReadSingle();
        }

        public Mesh BuildProceduralMesh()
        {
            // With one segment there are two vertex rows: fheight² gives distance 0 for row 0 and
            // Radius for row 1.
            var numHorizontalSegments = 16;
            var numVerticalSegments = 1;
            var planeRadius = 100f;

            var m = new Mesh();
            m.CreateVertexList();
            m.CreateNormalList();
            m.CreateTextureCoordinateList();
            m.CreateFacesList();

            var center = new Float3(0, planeRadius, 0);

            for (int b = 0; b < numVerticalSegments + 1; b++)
            {
                var fheight = (((float)b) / ((float)numVerticalSegments));

                for (int a = 0; a < numHorizontalSegments + 1; a++)
                {
                    // theta runs from 0 to 1 in 17 steps, so the last vertex repeats the angle of
                    // the first at 2π and the seam gets separate U values 0 and 1.
                    var theta = (((float)a) / ((float)numHorizontalSegments));

                    var vertexPolar = Velletra.Base.Math.Float3.FromPolar(
                        2.0f * (float)Math.PI * theta, //azimuthal angle
                        0, //polar
                        fheight * fheight * Radius
                    );

                    
                    m.AddVertex(vertexPolar);
                    m.AddNormal(Float3.YAxis);

                    // V comes from the direction from a point 100 units up the Y axis to the
                    // vertex, passed through CalculatePsi, divided by π and shifted by −0.5.
                    var wm_normal = Float3.Subtract(vertexPolar, center);
                    var psi = Velletra.Base.Math.Float3.CalculatePsi(wm_normal);
                    //because I don't feel like flipping the uv's in every shader, or for every asset that comes through, flip them here.
                    m.AddTextureCoordinate(new Float2(1f - theta, psi * 1f / (float)Math.PI - 0.5f));
                }
            }

            for (int b = 0; b < numVerticalSegments; b++)
            {
                for (int a = 0; a < numHorizontalSegments; a++)
                {
                    var a1 = a + 1;

                    {
                        // Rows are 17 vertices apart; for b = 0 and a = 0 the quad splits into
                        // triangles (0, 18, 1) and (0, 17, 18).
                        var f1 = new Int3(
                            (b + 00) * (numHorizontalSegments + 1) + (a + 00),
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

            return m;
        }
    }
}
