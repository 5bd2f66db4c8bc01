using Velletra.Base.Core;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using System;
using System.Linq;

namespace Velletra.Holo
{
	/// <summary>
	/// Generates UVs for meshes that need them on the C# side
	/// </summary>
	public static class UVGenerator
	{
		/// <summary>
		/// Treats a UV extent smaller than 0.0001 in area as having no usable coordinates. Any
		/// generated UVs replace all existing ones.
		/// </summary>
		public static void GenerateDefaultUVsIfNonePresent(Mesh mesh, Matrix34 meshTransform)
		{
			if (mesh == null)
				return;

			if (mesh.HasTextureCoordinates)
			{
				RegionBox bounds = RegionBox.Empty;
				foreach (Float2 fl in mesh.TextureCoordinates)
				{
					bounds = bounds.ExpandedToInclude(fl);
				}

				if (bounds.GetArea() < 0.0001f)
				{
					//area too small, meaning there's no real usable tex coords, so let's do box mapping on our own
					DoGenerateBoxUVs(mesh, meshTransform);
				}
			}
			else
			{
				//No tex coords, let's do box mapping on our own
				DoGenerateBoxUVs(mesh, meshTransform);
			}
		}

		private static void DoGenerateBoxUVs(Mesh mesh, Matrix34 meshTransform)
		{
			if (!mesh.HasTextureCoordinates)
			{
				mesh.CreateTextureCoordinateList(mesh.Vertices.Count);
			}

			if (!mesh.HasTangents)
			{
				mesh.CreateTangentList(mesh.Vertices.Count);
			}

			// Rows A, B and C are the images of the mesh's axes, so their lengths are the per-axis scale.
			Float3 localScale = new Float3(
				meshTransform.A.Magnitude(),
				meshTransform.B.Magnitude(),
				meshTransform.C.Magnitude());

			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				//do all box mapping UV logic in mesh space scaled like the transform to match arch ui
				Float2 resultTexCoord = Float2.Origin;
				Float3 resultTangent = Float3.Origin;

				// Multiplies the vertex by the scale, so the mapping uses transformed lengths.
				Float3 scaledPosition = mesh.Vertices[i] * localScale;
				// Assumes there is one normal per vertex.
				Float3 nrm = mesh.Normals[i];

				GenerateMappingAt(scaledPosition, nrm, ref resultTexCoord, ref resultTangent);

				// Existing lists may be shorter than the vertex count, so missing entries are
				// appended instead of indexed.
				if (mesh.TextureCoordinates.Count <= i)
				{
					//resize list
					mesh.AddTextureCoordinate(resultTexCoord);
				}
				else
				{
					mesh.TextureCoordinates[i] = resultTexCoord;
				}

				if (mesh.Tangents.Count <= i)
				{
					//resize list
					mesh.AddTangent(resultTangent);
				}
				else
				{
					mesh.Tangents[i] = resultTangent;
				}
			}
		}

		/// <summary>
		/// Picks the dominant normal axis and projects onto that face. Ties fall through to later
		/// branches, with Z as the final fallback.
		/// </summary>
		static void GenerateMappingAt(Float3 position, Float3 nrm, ref Float2 tc, ref Float3 tangent)
		{
			// Trying to match unity version here as close as needed
			Float3 pos = position;
			Float3 an = new Float3(Math.Abs(nrm.X), Math.Abs(nrm.Y), Math.Abs(nrm.Z));

			tc = Float2.Origin;

			if (an.X > an.Y && an.X > an.Z)
			{
				if (nrm.X > 0)
				{
					tc.X = pos.Z;
					tc.Y = -pos.Y;
					tangent = new Float3(0, 0, 1);
				}
				else
				{
					tc.X = -pos.Z;
					tc.Y = -pos.Y;
					tangent = new Float3(0, 0, -1);
				}
			}
			else if (an.Y > an.Z)
			{
				// top or bottom
				if (nrm.Y > 0)
				{
					tc.X = -pos.X;
					tc.Y = -pos.Z;
					tangent = new Float3(-1, 0, 0);
				}
				else
				{
					tc.X = pos.X;
					tc.Y = -pos.Z;
					tangent = new Float3(1, 0, 0);
				}
			}
			else
			{
				if (nrm.Z > 0)
				{
					tc.X = -pos.X;
					tc.Y = -pos.Y;
					tangent = new Float3(-1, 0, 0);
				}
				else
				{
					// The -Z face flips the sign of U from the +Z face, like every other pair of
					// opposite faces, so U grows along its tangent.
					tc.X = pos.X;
					tc.Y = -pos.Y;
					tangent = new Float3(1, 0, 0);
				}
			}
		}
	}
}
