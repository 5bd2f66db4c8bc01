using Velletra.Base.Core;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Holo
{
	/// <summary>
	/// Container for the handedness and other basic conditioning transformations for Holo material.
	/// </summary>
	public class HandednessConversion
	{
		/// <summary>
		/// This is a dictionary of pre/post multiplications that must be done for any hash InstancedModelObject which doesn't match the given post components.
		/// This allows us to record supplemental transformations, which can inform the app loader about how to transform instanced objects for consistency of appearance.
		/// </summary>
		private Dictionary<HoloComponentIdentifier, Pair<Matrix34, Matrix34>> fixupTransforms = null;
		/// <summary>
		/// Does nothing unless a dictionary was supplied through
		/// ConvertFromRightToLeftHandedAndFixNegativeScales. Repeat entries for one component
		/// compose, pre by pre and post by post.
		/// </summary>
		public void RecordFixupTransformMultiply(HoloComponentIdentifier hci, Pair<Matrix34,Matrix34> trans)
		{
			if (fixupTransforms == null)
				return;

			if (fixupTransforms.TryGetValue(hci, out Pair<Matrix34, Matrix34> mtx))
			{
				fixupTransforms[hci] = Pair.Make(mtx.A * trans.A, mtx.B * trans.B);
			}
			else
				fixupTransforms.Add(hci, trans);
		}

		//This list contains the components which have been modified by this pass.  If an instance model sees multiple instances, this is a problem.
		Set<HoloComponentIdentifier> modifiedComponents = new Set<HoloComponentIdentifier>();

		public void ConvertFromRightToLeftHandedAndFixNegativeScales(HoloRoot root, Dictionary<HoloComponentIdentifier, Pair<Matrix34,Matrix34>> fixupTransforms)
		{
			// The LeftHanded flag makes the pass run at most once per root; it is set before any
			// node is touched.
			if (root.RootMetadata.LeftHanded)
				return;

			root.RootMetadata.LeftHanded = true;


			this.fixupTransforms = fixupTransforms;

			DebugOutput.Info("Converting Holo to Left-Handed.");

			foreach (HoloNode child in root.Roots)
			{
				// Mirroring X turns right-handed into left-handed and makes every transform's
				// determinant negative, which FixNode then repairs.
				Matrix34 convertMtx = Matrix34.Scale(new Float3(-1.0f, 1.0f, 1.0f));
				FixNode(root, child, convertMtx);
			}
		}

		/// <summary>
		/// Repairs negative scales without mirroring, but still marks the root left-handed and
		/// leaves any earlier fixup dictionary in place.
		/// </summary>
		public void FixNegativeScales(HoloRoot root)
		{
			if (root.RootMetadata.LeftHanded)
				return;

			root.RootMetadata.LeftHanded = true;


			DebugOutput.Info("Converting Holo to Left-Handed.");

			foreach (HoloNode child in root.Roots)
			{
				FixNode(root, child, Matrix34.Identity);
			}
		}

		private void FixNode(HoloRoot r, HoloNode n, Matrix34 applyTo)
		{
			if (n.Component is TransformNodeHoloStreamComponent)
			{
				var tc = n.Component as TransformNodeHoloStreamComponent;

				var postOp = new Pair<Matrix34, Matrix34>(applyTo, Matrix34.Identity);

				Matrix34 childrenApply = Matrix34.Identity;

				tc.Transform *= applyTo;

				var ctxform = tc.Transform;
				// A negative determinant means an odd number of mirrored axes. Pre-flipping X
				// makes it positive, and children get the inverse so their world placement is
				// kept.
				if (ctxform.CalculateDeterminant() < 0f)
				{
					var fliptf = new Matrix34(-Float3.XAxis, Float3.YAxis, Float3.ZAxis, Float3.Origin);
					tc.Transform = fliptf * tc.Transform;
					childrenApply = fliptf.Invert();
					postOp.B = fliptf;
				}

				// Only non-identity corrections are recorded, so consumers can treat a missing
				// entry as "no change".
				if (!Matrix34.Matches(postOp.A, Matrix34.Identity) || !Matrix34.Matches(postOp.B, Matrix34.Identity))
				{
					RecordFixupTransformMultiply(tc.ComponentId, postOp);
				}

				//Fix children
				foreach (HoloNode child in n.Children)
				{
					FixNode(r, child, childrenApply);
				}
			}
			else if (n.Component is ObjectHoloStreamComponent)
			{
				var og = n.Component as ObjectHoloStreamComponent;

				var postOp = new Pair<Matrix34, Matrix34>(applyTo, Matrix34.Identity);

				var geomApply = Matrix34.Identity;

				{//Apply this transform to the offset transform
					og.OffsetTransform *= applyTo;

					var ctxform = og.OffsetTransform;
					if (ctxform.CalculateDeterminant() < 0.0f)
					{//If the transform has a negative scale, let's fix it
						
						//Flip the points, and combine with our current offset transform
						var fliptf = new Matrix34(-Float3.XAxis, Float3.YAxis, Float3.ZAxis, Float3.Origin);
						og.OffsetTransform = fliptf * og.OffsetTransform;
						geomApply = fliptf.Invert();
						postOp.B = fliptf;
					}

					if (!Matrix34.Matches(postOp.A, Matrix34.Identity) || !Matrix34.Matches(postOp.B, Matrix34.Identity))
					{
						RecordFixupTransformMultiply(og.ComponentId, postOp);
					}
				}


				// Geometry is mirrored in place, so a mesh shared by several objects would be
				// flipped once per user; the set below reports that.
				if (!Matrix34.Matches(Matrix34.Identity, geomApply) && og.Geometry.IsValid())
				{
					//Fix geometry
					var geom = (r.FindNode(og.Geometry) as HoloNode)?.Component as GeometryAssetHoloStreamComponent;
					if (geom != null)
					{
						if (modifiedComponents.Contains(og.Geometry))
						{
							DebugOutput.Out("error", "Doubly-linked geometry issue when fixing handedness");
						}
						modifiedComponents.Insert(og.Geometry);
						Velletra.Base.Graphics.MeshTranslator.TranslateMesh(geom.Mesh, geomApply);
					}
				}
			}
			else if (n.Component is GeometryAssetHoloStreamComponent) //Handle multiple-bound geometry-asset case
			{
				var geom = n.Component as GeometryAssetHoloStreamComponent;

				// Skinning bind matrices follow the same correction as the parent so they stay
				// consistent with the transformed bones.
				if (geom.Mesh.InverseBindingMatrices != null)
					geom.Mesh.InverseBindingMatrices = geom.Mesh.InverseBindingMatrices.Select((ibm) => ibm * applyTo).ToList();
			}
			else
			{
				//Fix children
				foreach (HoloNode child in n.Children)
				{
					FixNode(r, child, applyTo);
				}
			}
		}
	}
}
