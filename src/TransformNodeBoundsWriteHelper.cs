/*
 * Computes bounding boxes for objects in a HoloRoot in local, parent-relative and world space,
 * plus the overall box stored in the root metadata. Each box starts from the object's geometry
 * bounds, which are wrapped in an OrientedBox with a transform and reduced back to an axis-aligned
 * box. Transforms combine child first and then parents, as child * parent.
 */
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo
{
	public static class TransformNodeBoundsWriteHelper
	{
		public static void UpdateAllMeshBounds(HoloRoot root)
		{
			// Mesh bounds are refreshed before the overall box is computed, because
			// CalculateGeometryBounds reads each mesh's stored BoundingBox.
			foreach (var geo in root.NodesOfType<GeometryAssetHoloStreamComponent>())
			{
				geo.AsType<GeometryAssetHoloStreamComponent>().Mesh?.RecomputeBounds();
			}

			root.RootMetadata.OverallBounds = CalculateAbsoluteBoundingBox(root);
		}

		/// <summary>
		/// Walks up the ancestors and post-multiplies each transform node (child * parent), so the
		/// offset is applied first, then the nearest parent. Ancestors that are not transform nodes
		/// contribute nothing.
		/// </summary>
		public static Matrix34 CalculateWorldTransform(this ObjectHoloStreamComponent obj, HoloRoot root)
		{
			var final = obj.OffsetTransform;
			
			HoloNode parentNode;

			// An object whose parent id is not in NodesById gets its offset transform alone.
			if(!root.NodesById.TryGetValue(obj.ParentComponentId, out parentNode))
				return final;

			do
			{
				var tNode = parentNode.Component as TransformNodeHoloStreamComponent;

				if(tNode != null)
					final = final * tNode.Transform;

			} while(root.NodesById.TryGetValue(parentNode.Component.ParentComponentId, out parentNode));

			return final;
		}

		public static AxisAlignedBoundingBox CalculateWorldBoundingBox(ObjectHoloStreamComponent obj, HoloRoot root)
		{
			var trans = CalculateWorldTransform(obj, root);

			var geometryBounds = CalculateObjectNodeGeometryBounds(obj, root);
			var model = new OrientedBox(geometryBounds, trans);

			return model.GetBoundingBox();
		}

		public static AxisAlignedBoundingBox CalculateModelBoundingBox(ObjectHoloStreamComponent obj, HoloRoot root, Matrix34 parentTransform)
		{
			// The same child * parent order that CalculateWorldTransform uses.
			var trans = obj.OffsetTransform * parentTransform;
			var geometryBounds = CalculateObjectNodeGeometryBounds(obj, root);
			var model = new OrientedBox(geometryBounds, trans);
			
			return model.GetBoundingBox();
		}

		public static AxisAlignedBoundingBox CalculateLocalBoundingBox(ObjectHoloStreamComponent obj, HoloRoot root)
		{
			var geometryBounds = CalculateObjectNodeGeometryBounds(obj, root);
			// Uses only the offset transform and ignores any parent transform nodes.
			var model = new OrientedBox(geometryBounds, obj.OffsetTransform);

			return model.GetBoundingBox();
		}

		public static AxisAlignedBoundingBox CalculateObjectNodeGeometryBounds(ObjectHoloStreamComponent obj, HoloRoot root)
		{
			return CalculateGeometryBounds(root.FindNode(obj.Geometry));
		}

		private static AxisAlignedBoundingBox CalculateGeometryBounds(IHoloNode node)
		{
			// Ordinary geometry assets use the mesh's stored box; procedural ones derive a box
			// from their parameters, centred on the origin unless noted.
			var geo = node.AsType<GeometryAssetHoloStreamComponent>();

			if(geo != null)
				return geo.Mesh?.BoundingBox;

			var proceduralGeo = node.AsType<ProceduralGeometryAssetHoloStreamComponent>();

			if (proceduralGeo != null)
			{
				switch (proceduralGeo.MeshType)
				{
					case ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.Capsule:
					{
						// Capsules give no box.
						return null;
					}
					case ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.Sphere:
					{
						var mesh = proceduralGeo.Mesh as ProceduralMeshSphere;
						if (mesh == null) return null;

						// For radius 2 this is a cube from (-2,-2,-2) to (2,2,2).
						return AxisAlignedBoundingBox.FromCenterAndRadius(Float3.Origin, new Float3(mesh.Radius, mesh.Radius, mesh.Radius));
					}
					case ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.Dome:
					{
						var mesh = proceduralGeo.Mesh as ProceduralMeshDome;
						if (mesh == null) return null;

						// The dome sits on y = 0: for radius 2 the box spans x and z from -2 to 2
						// and y from 0 to 2.
						return AxisAlignedBoundingBox.FromCenterAndRadius(new Float3(0, mesh.Radius * 0.5, 0), new Float3(mesh.Radius, mesh.Radius * 0.5, mesh.Radius));
					}
					case ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.Plane:
					{
						var mesh = proceduralGeo.Mesh as ProceduralMeshPlane;
						if (mesh == null) return null;

						// Half-extents are half the width and height, like the other shapes; planes
						// get a nominal thickness of 0.01 so the box is not flat.
						return AxisAlignedBoundingBox.FromCenterAndRadius(Float3.Origin, new Float3(mesh.Width * 0.5f, 0.01f, mesh.Height * 0.5f));
					}
					case ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.CircularPlane:
					{
						var mesh = proceduralGeo.Mesh as ProceduralMeshCircularPlane;
						if (mesh == null) return null;

						// Uses the same 0.01 half-thickness as the rectangular plane.
						return AxisAlignedBoundingBox.FromCenterAndRadius(Float3.Origin, new Float3(mesh.Radius, 0.01f, mesh.Radius));
					}
				}
			}
			// Any other node type or shape gives null.
			return null;
		}

		public static AxisAlignedBoundingBox CalculateAbsoluteBoundingBox(HoloRoot r)
		{
			// The box type is a reference type, since the methods here return null for it. So both
			// loops and the recursive helper grow this one box in place through ExpandToInclude.
			var accum = AxisAlignedBoundingBox.Empty;

			foreach(var rObj in r.ComponentsOfType<ObjectHoloStreamComponent>())
			{
				// Here each object is boxed with its offset transform only.
				accum.ExpandToInclude(CalculateLocalBoundingBox(rObj, r));
			}

			foreach(var hn in r.NodesOfType<TransformNodeHoloStreamComponent>())
			{
				AccumulateBoundingBoxTransform(r, hn, Matrix34.Identity, accum);
			}

			// If nothing expanded the box, it stays inverted, and a placeholder 0.5 wide and 0.5
			// tall resting on y = 0 is returned instead.
			if(accum.IsInverted())
				return new AxisAlignedBoundingBox(new Float3(-0.25f, 0, -0.25f), new Float3(0.25f, 0.5f, 0.25f));

			return accum;
		}

		private static void AccumulateBoundingBoxTransform(HoloRoot r, HoloNode hn, Matrix34 parentTrans, AxisAlignedBoundingBox accum)
		{
			// The node's transform is post-multiplied by the accumulated parent transform and
			// passed down, so deeper nodes get child * parent * grandparent.
			var t = hn.AsType<TransformNodeHoloStreamComponent>().Transform * parentTrans;

			foreach(var hObjNode in hn.ComponentsOfType<ObjectHoloStreamComponent>())
			{
				accum.ExpandToInclude(CalculateModelBoundingBox(hObjNode, r, t));
			}


			foreach(var childTransformNode in hn.NodesOfType<TransformNodeHoloStreamComponent>())
			{
				AccumulateBoundingBoxTransform(r, childTransformNode, t, accum);
			}
		}

	}
}
