using System;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;

namespace Velletra.Holo
{
	/// <summary>
	/// Procedural sphere that is stored as its radius alone and rebuilt into a full mesh when
	/// needed.
	/// </summary>
	public class ProceduralMeshSphere : IProceduralMesh
	{
		public float Radius;

		/// <summary>
		/// Only Radius is serialized, so Read must consume exactly the one float that Write emits.
		/// </summary>
		public void Write(IBinaryWriter writer)
		{
			writer.Write(Radius);
		}

		public void Read(IBinaryReader reader)
		{
			Radius = reader.ReadSingle();
		}

		/// <summary>
		/// The grid has 24 rings from pole to pole, each with 49 vertices, so 1176 vertices and
		/// 23*48*2 = 2208 triangles.
		/// </summary>
		public Mesh BuildProceduralMesh()
		{
			int slices = 48;
			int stacks = 24;

			Mesh newmesh = new Mesh();

			newmesh.CreateVertexList();
			newmesh.CreateFacesList();
			newmesh.CreateNormalList();
			newmesh.CreateTangentList();
			newmesh.CreateTextureCoordinateList();

			// For each stack of the unit sphere we need "slice" number of vertices.
			for (int itstack = 0; itstack < stacks; itstack++)
			{
				// Each ring gets one extra vertex that duplicates the first position with u = 1,
				// so the texture seam has its own vertices.
				for (int itslice = 0; itslice < slices + 1; itslice++)
				{
					float u           = (float)itslice / (float)slices;
					// Starting at pi puts the seam (u = 0 and u = 1) on the side opposite angle
					// zero.
					float theta       = 2f * (float)Math.PI * u + (float)Math.PI;
					float v           = (float)itstack / (float)(stacks - 1);
					// Dividing by stacks - 1 makes the first ring lie on one pole and the last
					// ring on the other (phi from -pi/2 to +pi/2).
					float phi         = (float)Math.PI * v - (float)Math.PI / 2f;
					Float3 position   = Float3.FromPolar(theta, phi, Radius);
					Float3 positionNormalized   = Float3.FromPolar(theta, phi, 1);
					// The tangent is the horizontal direction a quarter turn ahead of theta, so it
					// does not depend on phi.
					Float3 tangent    = Float3.FromPolar(theta + (float)Math.PI / 2f, 0, 1);

					float psi = Float3.CalculatePsi(position);

					//support non spherical-like sphere shapes if their ends are "pinched".
					float assumedVertical = Interp.InvLerp(psi, -(float)Math.PI / 2f, (float)Math.PI / 2f);
					// The V coordinate comes from the actual vertex position, not from the ring
					// index.
					Float2 uv = new Float2(u, assumedVertical);

					newmesh.AddVertex(position);
					newmesh.AddNormal(positionNormalized);
					newmesh.AddTextureCoordinate(uv);
					newmesh.AddTangent(tangent);
				}
			}

			//                raise the segment stacks, count    within the mesh (handled above by 2 fors)
			for (int itstack = 0; itstack < (stacks - 1); itstack++)
			{
				for (int itslice = 0; itslice < slices; itslice++)
				{
					//let n = 10; 0-9; so 9 is the last face, which is the left over slice
					int nextSlice = itslice + 1;

					//itstack isn't offset by one because this loop iterates once lower than this calculation,
					//                            which assumes stuff one iteration above it.
					Int3 a = new Int3(itstack * (slices + 1) + itslice, (itstack + 1) * (slices + 1) + nextSlice, itstack * (slices + 1) + nextSlice);
					// Row stride is slices + 1 because of the duplicated seam vertex. Both
					// triangles share the same winding order.
					Int3 b = new Int3(itstack * (slices + 1) + itslice, (itstack + 1) * (slices + 1) + itslice, (itstack + 1) * (slices + 1) + nextSlice);
					
					newmesh.AddTriangle(a);
					newmesh.AddTriangle(b);

				}
			}

			return newmesh;
		}
	}
}
