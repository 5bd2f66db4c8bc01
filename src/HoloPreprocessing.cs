using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo
{
	public static class HoloPreprocessing
	{
		// Things to delete, only once at the end
		static List<HoloComponentIdentifier> destroyHciList = new List<HoloComponentIdentifier>();
		static List<HoloComponentIdentifier> protectTransformList = new List<HoloComponentIdentifier>();

		// The fixup transform is stored as two transforms, so they can be removed before serializing
		// the model back out again. The first (A) is multiplied onto the right of each keyframe: the recentring
		// translations and the handedness correction passed down to a node. The second (B) is multiplied onto
		// the left: the handedness flip and the normalisation scale.
		// They are present in the arrays if modifications have been made to the model data.
		// If the CompressedData is deleted, and a reserialized model file loaded, the fixup transforms will be missing.
		static Dictionary<HoloComponentIdentifier, Pair<Matrix34, Matrix34>> fixupTransforms = new Dictionary<HoloComponentIdentifier, Pair<Matrix34, Matrix34>>();
		// The normalisation scale each geometry's mesh was given, so a shared mesh is scaled once.
		static Dictionary<HoloComponentIdentifier, float> renormalizedGeometries = new Dictionary<HoloComponentIdentifier, float>();

		/// <summary>
		/// Multiplies trans onto the right of the part applied on each keyframe's right (A) and leaves
		/// the part applied on its left (B) unchanged. A first record starts A at trans and B at
		/// identity. For example, two recentrings by -c1 and -c2 give A = T(-c1) * T(-c2).
		/// </summary>
		public static void RecordFixupTransformMultiply (HoloComponentIdentifier hci, Matrix34 trans)
		{
			if (fixupTransforms.TryGetValue(hci, out Pair<Matrix34, Matrix34> fixup))
				fixupTransforms[hci] = Pair.Make(fixup.A * trans, fixup.B);
			else
				fixupTransforms.Add(hci, Pair.Make(trans, Matrix34.Identity));
		}

		/// <summary>
		/// The step order matters. Animation layers and protected transforms are computed from the
		/// unmodified hierarchy. Handedness runs before any geometry change. Behaviours are added
		/// before optimisation can remove transforms. Recentring runs after normalisation. Keyframe
		/// fixup runs last, so it sees every recorded transform.
		/// </summary>
		public static void Preprocess (HoloRoot root, HoloPreprocessOptions settings)
		{
			// Each run starts from empty static state, so nothing from an earlier holo is
			// destroyed, protected or composed into this one's fixups.
			destroyHciList.Clear();
			protectTransformList.Clear();
			fixupTransforms.Clear();
			renormalizedGeometries = new Dictionary<HoloComponentIdentifier, float>();

			// store known preprocessing settings in the root
			if (settings.PreventAppResize)
			{
				root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry(HoloMeta.ScaleDisabled, "true"));
			}

			if (settings.PreventAppPlaceOnFloor)
			{
				root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry(HoloMeta.ImportOffsetDisabled, "true"));
			}

			// Set up the animation layer--it depends on things like the hierarchy, and the transforms,
			// so we need to do it before they're modified in any other way.
			CalculateAnimationLayers(root);

			// These fill the static protect list, which this run started empty.
			DetermineAnimatedTransformsToProtect(root);
			DetermineSkinnedTransformsToProtect(root);

			// Handedness has to happen at the very top, before any other geometry changes,
			// so that negative scales and shears are fixed on unmodified data.
			if (settings.ToLeftHanded)
			{
				var fixer = new HandednessConversion();
				// Handedness conversion writes into the same fixupTransforms map, so its
				// corrections also reach the keyframes in FixupAllAnimations.
				fixer.ConvertFromRightToLeftHandedAndFixNegativeScales(root, fixupTransforms);
			}

			// Adding default behaviors next, so that the transforms arent lost in optimization (if run)
			if (settings.HoloBehaviour != HoloPreprocessOptions.HoloBehaviours.Nothing)
			{
				ApplyDefaultBehaviors(root, settings);
			}
			if (settings.UnifyIdenticalMaterials)
			{
				CombineBinaryEquivalentMaterials(root);
			}

			if (settings.OptimizeModel)
			{
				DoModelOptimization(root);
			}
			else if (settings.CollapsePivotNodes)
			{
				DoCollapseImportedPivotNodes(root);
			}

			// Normalisation puts its scale on the left of each keyframe here. Recentring runs
			// afterwards and multiplies its translations onto the right.
			DoGeometriesPreprocessing(root, settings);

			// Pretty much last one to run--re-centers the meshes so that scaling works better
			if (settings.RecenterMeshes)
			{
				root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("Recentered", "true"));

				AxisAlignedBoundingBox absBounds = TransformNodeBoundsWriteHelper.CalculateAbsoluteBoundingBox(root);
				RecenterAllGivenBounds(root, absBounds);
			}

			// Rewrites every matrix keyframe whose target has a recorded fixup. It must come after
			// every step that records a fixup.
			FixupAllAnimations(root, fixupTransforms);

			if (settings.GenerateMissingTextureCoordinates)
			{
				// Does this for meshes that don't already have UVs
				foreach (var mc in root.RecursiveComponentsOfType<ObjectHoloStreamComponent>())
				{
					if (mc.Geometry.IsValid() && root.NodesById.TryGetValue(mc.Geometry, out var geoNode) && geoNode.Component is GeometryAssetHoloStreamComponent geoNodeData)
					{
						UVGenerator.GenerateDefaultUVsIfNonePresent(geoNodeData.Mesh, TransformNodeBoundsWriteHelper.CalculateWorldTransform(mc, root));
					}
				}
			}

			ComputeAndStoreGlobalMetadata(root);
			protectTransformList.Clear();
		}

		public static void ComputeAndStoreGlobalMetadata (HoloRoot root)
		{
			// Calculate totals and store in the graph
			AxisAlignedBoundingBox totalBounds = TransformNodeBoundsWriteHelper.CalculateAbsoluteBoundingBox(root);
			root.RootMetadata.OverallBounds = totalBounds;
		}

		/// <summary>
		/// Moves every transform and object by -center and records the same translation as a fixup,
		/// so animated targets get matching keyframes. For example, bounds from (0,0,0) to (2,4,6)
		/// give a center of (1,2,3), and every d row loses (1,2,3).
		/// </summary>
		public static void RecenterAllGivenBounds (HoloRoot root, AxisAlignedBoundingBox totalBounds)
		{
			// Recenter around the total bounding box
			Float3 center = totalBounds.GetCenter();

			// Translate all tran and object nodes
			foreach (var tn in root.ComponentsOfType<TransformNodeHoloStreamComponent>())
			{
				Matrix34 tMat = tn.Transform;
				tMat.d -= center;
				tn.Transform = tMat;

				RecordFixupTransformMultiply(tn.ComponentId, Matrix34.Translation(-center));
			}
			foreach (var on in root.ComponentsOfType<ObjectHoloStreamComponent>())
			{
				Matrix34 oMat = on.OffsetTransform;
				oMat.d -= center;
				on.OffsetTransform = oMat;

				RecordFixupTransformMultiply(on.ComponentId, Matrix34.Translation(-center));
			}
		}


		/// <summary>
		/// Gives each clip a layer. A clip that targets any component already claimed by an earlier
		/// clip reuses the layer of the first such match. Otherwise it gets the next new number.
		/// For example, clip1 targets X and gets 0, clip2 targets Y and gets 1, and clip3 targets Y
		/// and also gets 1. Null sequence lists count as empty.
		/// </summary>
		static void CalculateAnimationLayers (HoloRoot root)
		{
			int animLayer = 0;
			var bannedComponents = new Dictionary<HoloComponentIdentifier, int>();
			foreach (var animationComponent in root.ComponentsOfType<AnimationClipHoloComponent>())
			{
				int animationClipLayer = -1;
				animationComponent.Layer = -1;
				bool foundLayer = false;

				foreach (var seq in animationComponent.MatrixSequences?.ToList() ?? new List<AnimationKeyframeMatrixSequenceData>())
				{
					// TryGetValue overwrites animationClipLayer even on a miss. The value is only
					// used when foundLayer is set, or after the last !foundLayer block reassigns it.
					if (bannedComponents.TryGetValue(seq.TargetComponent, out animationClipLayer))
					{
						foundLayer = true;
						break;
					}
				}
				if (!foundLayer)
				{
					foreach (var seq in animationComponent.SingleSequences?.ToList() ?? new List<AnimationKeyframeSingleSequenceData>())
					{
						if (bannedComponents.TryGetValue(seq.TargetParameter.TargetComponent, out animationClipLayer))
						{
							foundLayer = true;
							break;
						}
					}
				}

				// If this is a new component, make a new animation layer
				if (!foundLayer)
				{
					animationClipLayer = animLayer;
					animLayer++;
				}

				animationComponent.Layer = animationClipLayer;
				DebugOutput.Out("info", $"Animation {animationComponent.Name} set to layer {animationComponent.Layer}.");

				// Claims every target of this clip for its layer. A later clip that shares a
				// target then joins the same layer.
				foreach (var seq in animationComponent.MatrixSequences?.ToList() ?? new List<AnimationKeyframeMatrixSequenceData>())
				{
					bannedComponents[seq.TargetComponent] = animationClipLayer;
				}
				foreach (var seq in animationComponent.SingleSequences?.ToList() ?? new List<AnimationKeyframeSingleSequenceData>())
				{
					bannedComponents[seq.TargetParameter.TargetComponent] = animationClipLayer;
				}
			}
		}

		static void ApplyDefaultBehaviors (HoloRoot root, HoloPreprocessOptions settings)
		{
			foreach (HoloNode n in root.EnumerateAllChildrenDepthFirst())
			{
				if (settings.HoloBehaviour != HoloPreprocessOptions.HoloBehaviours.Nothing)
				{
					// Continues past every node except objects and transforms whose count of
					// object children is not exactly one. A transform with exactly one object
					// child is skipped, and that object gets the behaviour instead.
					if (!(n.Component is TransformNodeHoloStreamComponent) || n.Children.Count(c => c.Component is ObjectHoloStreamComponent) == 1) { if (!(n.Component is ObjectHoloStreamComponent)) continue; }

					var name = (n.Component is TransformNodeHoloStreamComponent)
						? (n.Component as TransformNodeHoloStreamComponent).Name
						: (n.Component as ObjectHoloStreamComponent).Name;

					// A node that already has any behaviour is left alone, so imported behaviours
					// are never replaced.
					if (!n.ComponentsOfType<ABehaviourHoloComponent>().Any())
					{
						// A name containing "teleport" takes priority over "flatmove" and over the
						// global movability setting.
						if (name.ToLowerInvariant().Contains("teleport") || settings.HoloBehaviour == HoloPreprocessOptions.HoloBehaviours.MakeTeleportable)
						{
							var solidSurfaceBehavior = root.CreateNewComponent<SolidSurfaceHoloComponent>(n);
							solidSurfaceBehavior.Data.SurfaceScale = 1.0f;
						}
						else if (name.ToLowerInvariant().Contains("flatmove"))
						{
							var graBeh = root.CreateNewComponent<GrabbableBehaviourHoloComponent>(n);
							graBeh.Data.MoveType = GrabbableData.MovementTypeEnum.DragOnGround;

						}
						else if (settings.HoloBehaviour == HoloPreprocessOptions.HoloBehaviours.DefaultMovability)
						{
							var graBeh = root.CreateNewComponent<GrabbableBehaviourHoloComponent>(n);
							graBeh.Data.MoveType = GrabbableData.MovementTypeEnum.Free;
						}

					}
				}
			}
		}

		public static void DetermineAnimatedTransformsToProtect (HoloRoot root)
		{
			// What nodes are animated, and can't be destroyed?
			foreach (var anim in root.RecursiveComponentsOfType<AnimationClipHoloComponent>())
			{
				foreach (var seq in anim.MatrixSequences?.ToList() ?? new List<AnimationKeyframeMatrixSequenceData>())
				{
					protectTransformList.Add(seq.TargetComponent);
				}
				foreach (var seq in anim.SingleSequences?.ToList() ?? new List<AnimationKeyframeSingleSequenceData>())
				{
					protectTransformList.Add(seq.TargetParameter.TargetComponent);
				}
			}
		}

		static void DetermineSkinnedTransformsToProtect (HoloRoot root)
		{
			// What nodes are referenced by skins, and can't be destoyed?
			foreach (var skinnedObject in root.RecursiveComponentsOfType<SkinnedObjectHoloStreamComponent>())
			{
				foreach (var t in skinnedObject.BoneTargets)
				{
					protectTransformList.Add(t);
				}
			}
		}

		/// <summary>
		/// Walks parents upward and stops at the first non-transform, switch transform or protected
		/// transform. The result is ordered from the topmost transform down to the direct parent,
		/// and may be empty.
		/// </summary>
		static List<TransformNodeHoloStreamComponent> GetNonProtectedObjectHierarchy (HoloRoot root, HoloNode n)
		{
			var obHierList = new List<TransformNodeHoloStreamComponent>();
			var p = root.FindParent(n);
			while (p != null)
			{
				if (!(p.Component is TransformNodeHoloStreamComponent tp) || p.Component is SwitchTransformNodeStreamComponent) { break; }
				if (protectTransformList.Contains(p.Component.ComponentId)) { break; }
				obHierList.Insert(0, tp);
				p = root.FindParent(p);
			}
			return obHierList;
		}

		static List<TransformNodeHoloStreamComponent> GetObjectHierarchy (HoloRoot root, HoloNode n)
		{
			var obHierList = new List<TransformNodeHoloStreamComponent>();
			var p = root.FindParent(n);
			while (p != null)
			{
				if (!(p.Component is TransformNodeHoloStreamComponent tp) || p.Component is SwitchTransformNodeStreamComponent) { break; }
				obHierList.Insert(0, tp);
				p = root.FindParent(p);
			}
			return obHierList;
		}

		static List<TransformNodeHoloStreamComponent> RecurseObjectHierarchy (HoloRoot root, HoloNode n, List<TransformNodeHoloStreamComponent> obHierList)
		{
			var p = root.FindParent(n);
			if (p != null && p.Component is TransformNodeHoloStreamComponent tnhsc && !(p.Component is SwitchTransformNodeStreamComponent))
			{
				obHierList.Add(tnhsc);
				if (protectTransformList.Contains(tnhsc.ComponentId)) { return obHierList; }
				RecurseObjectHierarchy(root, p, obHierList);
			}
			return obHierList;
		}

		// Enter an isolated graph (ie. The root of your model!)
		public static void DoModelOptimization (HoloRoot root)
		{
			// Protection is computed here if the list is empty, so this method can also be called
			// on its own outside Preprocess. The list is emptied at its end, so the next holo
			// computes its own.
			if (protectTransformList.Count == 0) { DetermineAnimatedTransformsToProtect(root); }

			root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry(HoloMeta.Optimized, "true"));

			int meshCount = 0, mergeCount = 0;
			// Unique material groupings
			// Map of material identifiers to (object list) pairs.
			// Only one material combo per.
			// 1) Find objects with like materials
			var objectMats = new Dictionary<HoloComponentIdentifier, List<ObjectHoloStreamComponent>>();
			foreach (var o in root.RecursiveComponentsOfType<ObjectHoloStreamComponent>())
			{
				var mats = o.Materials;
				if (mats == null || mats.Count == 0) { continue; }

				// Objects are grouped only by their first material. Objects with no materials are
				// never merged.
				if (objectMats.TryGetValue(mats[0] /* Only comparing the first material, others, if any, will be compared in new merged object */, out var matObjList))
				{
					matObjList.Add(o);
				}
				else
				{
					objectMats.Add(mats[0], new List<ObjectHoloStreamComponent> { o });
				}
			}

			// Need to do a check here: (for each material grouping)
			// Dont group any objects that reference nodes in the skinner lists
			// If all objects in this transform are also in a material group, merge this transform.
			foreach (var matObjGroup in objectMats)
			{
				var behaviorGroupedObjects = new List<Tuple<List<ABehaviourHoloComponent>, List<ObjectHoloStreamComponent>>>();

				foreach (var o in matObjGroup.Value)
				{
					var objectNode = root.FindNode(o.ComponentId);

					// Dont merge if the object is scripted, has an audio source, is protected, or has a geometry that can't be merged
					if (objectNode.ComponentsOfType<ScriptHoloComponent>().Any() ||
						objectNode.ComponentsOfType<AudioAssetHoloStreamComponent>().Any() ||
						protectTransformList.Contains(o.ComponentId) ||
						!ObjectIsMergable(o, root))
					{ continue; }

					List<ABehaviourHoloComponent> obBehaviors = objectNode.ComponentsOfType<ABehaviourHoloComponent>().ToList();

					// 2) Split subgroups by identical behavior lists
					var behaviorGroup = behaviorGroupedObjects.FirstOrDefault(existingGroup => existingGroup.Item1.SequenceEqual(obBehaviors, new HoloComponentComparator()));
					if (behaviorGroup != null)
					{
						behaviorGroup.Item2.Add(o);
					}
					else
					{
						behaviorGroupedObjects.Add(Tuple.Create(obBehaviors, new List<ObjectHoloStreamComponent> { o }));
					}
				}

				var totalFinalCombineGroup = new List<Tuple<HoloComponentIdentifier, List<ObjectHoloStreamComponent>>>();

				// Identify objects to combine by identical materials and behaviors
				foreach (var behOb in behaviorGroupedObjects)
				{
					// Sort objects by their transform hierarchies (Objects will remain in their original heirarchies,
					// they will be merged underneath a new node identical to the original objects' lowest parent before
					// any split

					// 3) Split by identical transform hierarchies, stopping if root or any protected nodes are identified.
					// We only want to combine objects that will maintain the instances they had in the original project as close as possible
					// This is also for animation compatibility, as we still have to maintain protected transform nodes after optimization
					var sortedObsForMergingGroup = new Dictionary<HoloComponentIdentifier, List<ObjectHoloStreamComponent>>();
					var rootlessObsForMergingList = new List<ObjectHoloStreamComponent>();	// list for behavior group with no shared root transform
					foreach (var o in behOb.Item2)
					{
						// Transforms for a neat hierarchy (We need to strike all objects without at least one valid transform)
						var hierarchy = GetNonProtectedObjectHierarchy(root, (root.FindNode(o.ComponentId) as HoloNode));

						HoloNode rootObParent = null;
						// The group key is the parent of the topmost unprotected transform, so
						// objects under the same stop point merge together.
						if (hierarchy.Count > 0)
							rootObParent = root.FindParent(hierarchy.First().ComponentId);
						else
						{
							rootObParent = root.FindParent(o.ComponentId);
							// An empty hierarchy with a parent means the direct parent is a
							// switch, a protected transform or not a transform at all. Such
							// objects are not merged.
							if (rootObParent != null) { continue; } // Root not identified, and root is not actually null, throw us out
						}

						// Get the position of this in the grouped collections
						if (rootObParent == null)
							rootlessObsForMergingList.Add(o);
						else
						{
							if (sortedObsForMergingGroup.TryGetValue(rootObParent.Component.ComponentId, out List<ObjectHoloStreamComponent> comboObList))
								comboObList.Add(o);
							else
								sortedObsForMergingGroup.Add(rootObParent.Component.ComponentId, new List<ObjectHoloStreamComponent> { o });
						}

					}

					// A group of one is never merged, because merging needs at least two objects.
					if (rootlessObsForMergingList.Count > 1)
					{
						totalFinalCombineGroup.Add(Tuple.Create((HoloComponentIdentifier)null, rootlessObsForMergingList));
					}
					foreach (var comboKey in sortedObsForMergingGroup)
					{
						if (comboKey.Value.Count > 1)
						{
							totalFinalCombineGroup.Add(Tuple.Create(comboKey.Key, comboKey.Value));
						}
					}
				}

				foreach (var fc in totalFinalCombineGroup)
				{
					var rootPart = root.FindNode(fc.Item1).AsType<TransformNodeHoloStreamComponent>();
					meshCount++;
					mergeCount += fc.Item2.Count;
					CombineMergeableGeometries(fc.Item2, root, rootPart);
				}
			}

			// Take the temporary storage of destroyable HCIs and trim the associated components out of the tree, clearing up hierarchy issues
			foreach (var hci in destroyHciList.Distinct().ToList())
			{
				// A geometry that an object left in the tree still uses is kept.
				if (root.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Any(o => hci.Equals(o.Geometry) && !destroyHciList.Contains(o.ComponentId))) { continue; }
				var destroyable = (HoloNode)root.FindNode(hci);
				root.DestroyComponent(destroyable);
			}
			// The list is used up, so a later optimization does not destroy these ids again.
			destroyHciList.Clear();
			// Removing merged objects can leave transforms empty, so those are cleared afterwards.
			RecursiveTransformClean(root);

			root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("OptimizationResults",
			$"Combined {mergeCount} geometries into {meshCount}"));
			protectTransformList.Clear();
		}

		public static bool ObjectIsMergable (ObjectHoloStreamComponent o, HoloRoot root)
		{
			// An object with no geometry, or whose geometry node has no geometry component, does
			// not block merging. A null mesh or a mesh with submeshes does block it.
			if (!o.Geometry.IsValid()) { return true; }

			var geo = root.FindNode(o.Geometry)?.AsType<GeometryAssetHoloStreamComponent>();
			if (geo == null) return true;

			if (geo.Mesh == null) { return false; }
			if (geo.Mesh.HasSubMeshes) { return false; }

			return true;
		}

		// Call after optimization
		static void RecursiveTransformClean (HoloRoot root)
		{
			var destroyedTransforms = new List<HoloNode>();

			destroyedTransforms = ClearAllEmptyTransforms(root, destroyedTransforms);

			// Repeats until a pass finds nothing, because destroying a transform can empty its
			// parent. For example, A->B->(only an object that was removed) takes two passes.
			if (destroyedTransforms.Count == 0) { return; }
			foreach (var t in destroyedTransforms) { root.DestroyComponent(t); }
			RecursiveTransformClean(root);
		}

		static void CombineMergeableGeometries (List<ObjectHoloStreamComponent> obList, HoloRoot root, TransformNodeHoloStreamComponent upToRoot)
		{
			if (obList.Count <= 1) { return; }

			var meshList = new List<Mesh>();
			DebugOutput.Info($"Optimizing {obList.Count} objects together under transform '{upToRoot?.Name ?? "<root>"}'");

			// Gather the objects together
			foreach (var ob in obList)
			{
				var obHierList = GetObjectHierarchy(root, (root.FindNode(ob.ComponentId) as HoloNode));

				var obTransform = ob.OffsetTransform;
				// Bakes the object's offset and the ancestor transforms below upToRoot into the
				// vertices. The merged object can then sit directly under upToRoot with an
				// identity offset.
				foreach (var tn in obHierList.ReverseEnumerate().TakeUntil(tn => tn == upToRoot))
				{
					obTransform *= tn.Transform;
				}
				if (ob.Geometry.IsValid())
				{
					// Bakes a copy, so a mesh that other objects share keeps its own vertices.
					Mesh m = (root.FindNode(ob.Geometry).AsType<GeometryAssetHoloStreamComponent>()).Mesh.CloneComponetUsingBinary();
					MeshTranslator.TranslateMesh(m, obTransform);
					meshList.Add(m);

					// We need to delete the Mesh Asset this materials references, unless an object that is not merged still uses it.
					destroyHciList.Add(ob.Geometry);

					// Materials are allowed to still exist as isolated units.
				}

				// And mark the original object for deletion
				// We only reuse the children mateiral list from the original object, in the cast that no unknown ObjectHoloStreamComponents get pulled in (currently this is not checked, only geometries are checked in a previous function
				destroyHciList.Add(ob.ComponentId);
			}

			var mergedMesh = MeshCombiner.Combine(meshList);

			// clone object onto this parent
			GeometryAssetHoloStreamComponent bestGeo;
			ObjectHoloStreamComponent bestObj;
			bestGeo = root.CreateNewRootComponent<GeometryAssetHoloStreamComponent>();
			bestGeo.Mesh = mergedMesh;

			if (upToRoot != null)
			{
				bestObj = root.CreateNewComponent<ObjectHoloStreamComponent>(upToRoot.ComponentId);

			}
			else
			{
				bestObj = root.CreateNewRootComponent<ObjectHoloStreamComponent>();
			}

			bestObj.Geometry = bestGeo.ComponentId;
			// Settings, materials and cloned children come only from the first object. The others
			// contribute just their vertices, and grouping guarantees they share the first
			// material and behaviours.
			bestObj.MRSettings = obList[0].MRSettings;
			bestObj.Materials = obList[0].Materials;
			bestObj.OffsetTransform = Matrix34.Identity;
			bestObj.Name = "OptimizedMesh-" + obList[0].Name + "-(" + obList.Count.ToString() + " meshes)";
			root.CloneSubtree(bestObj.ComponentId, obList[0].ComponentId);
		}

		// Return list of empty transforms
		static List<HoloNode> ClearAllEmptyTransforms (HoloRoot root, List<HoloNode> destroyedTransforms)
		{
			if (protectTransformList.Count == 0) { DetermineAnimatedTransformsToProtect(root); }

			foreach (var t in root.RecursiveComponentsOfType<TransformNodeHoloStreamComponent>().ToList())
			{
				var tn = (root.FindNode(t.ComponentId) as HoloNode);
				// Protected transforms are never removed, even when empty.
				if (tn.Component is TransformNodeHoloStreamComponent && !protectTransformList.Contains(tn.Component.ComponentId))
				{
					bool empty = true;
					foreach (var c in tn.Children)
					{
						// Only transform or object children keep a transform alive. A transform
						// with nothing but other components counts as empty.
						if (c.Component is TransformNodeHoloStreamComponent || c.Component is ObjectHoloStreamComponent) { empty = false; break; }
					}
					if (empty && !destroyedTransforms.Contains(tn))
					{
						destroyedTransforms.Add(tn);
					}
				}
			}
			return destroyedTransforms;
		}

		static void DoGeometriesPreprocessing (HoloRoot root, HoloPreprocessOptions settings)
		{
			if (settings.NormalizeMeshes)
			{
				root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("Normalized", "true"));
			}
			if (settings.VertexWelding)
			{
				root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("VertexWelded", "true"));
			}
			if (settings.RebuildNormals)
			{
				root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("NormalsRebuilt", "true"));
			}

			foreach (var no in root.EnumerateAllChildrenDepthFirst())
			{
				// If this is an object and the mesh is renormalized, set the offset transform appropriately.
				if (settings.NormalizeMeshes)
				{
					if (no.Component is ObjectHoloStreamComponent ob && !(ob is SkinnedObjectHoloStreamComponent))
					{
						float objectSize = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(ob, root).GetCenterToCornerDistance();
						// Objects with near-zero size are skipped. This also keeps the size out of
						// a divisor below.
						if (objectSize < 1e-7f) { continue; }

						float normalizationScaleComponent1 = 1;

						float normalizationmaximumDimension = 100;
						float normalizationminimumDimension = 0.01f;
						float totalScaleFactor = 1;
						// Sizes between 0.01 and 100 give a factor of 1. Below that range the factor
						// is under 1, so the mesh grows; above it the factor is over 1, so the mesh
						// shrinks. For example, a size of 0.001 gives 0.1 and a size of 500 gives 5.
						if (objectSize < normalizationminimumDimension)
						{
							// Bring up to the minimum dimension
							totalScaleFactor = objectSize / normalizationminimumDimension;
						}
						else if (objectSize > normalizationmaximumDimension)
						{
							// Bring down to the maximum dimension
							totalScaleFactor = objectSize / normalizationmaximumDimension;
						}

						normalizationScaleComponent1 = totalScaleFactor;

						// Rounds the factor to a power of ten by rounding log10(factor * 3) to the
						// nearest whole number. For example, 10 gives log10(30) = 1.48, so mag is
						// 10. A factor of 5 gives log10(15) = 1.18, so mag is also 10. A factor of
						// 1 gives log10(3) = 0.48, so mag is 1.
						float mag = (float)Math.Pow(10, (int)Math.Round(Math.Log10(normalizationScaleComponent1 * 3d)));

						float normalizationScaleComponent2Multiplier = 1;

						if (ob.Geometry.IsValid())
						{
							var triStats = MeshOperator.CalculateTriangleAreaStatistics(
								root.FindNode(ob.Geometry).AsType<GeometryAssetHoloStreamComponent>().Mesh);
							// Do not normalize components smaller than 1 micron;
							if (triStats != null)
							{
								// Uses mean minus one standard deviation of the triangle areas.
								// Nothing is done when that value is not positive.
								double triSMA = triStats.Mean - triStats.StdDev;
								if (triSMA > 0)
								{
									var normalizationMinimumTriangleAreaMagic = 0.000001;
									double requiredScale = normalizationMinimumTriangleAreaMagic / triSMA;

									if (requiredScale > normalizationScaleComponent2Multiplier)
									{
										// Uses the same power-of-ten rounding. For example, a
										// value of 1e-8 gives a requiredScale of 100, log10(300) =
										// 2.48, and a multiplier of 100.
										normalizationScaleComponent2Multiplier = (float)Math.Pow(10, (int)Math.Round(Math.Log10(requiredScale * 3)));
									}
								}
							}
						}

						float normalizationScaleComponent2 = 1;
						// When mag is 1 or less (a small object) the two scales multiply, so tiny
						// triangles hold back the growth. Otherwise the larger of the two is used,
						// so they are never stacked.
						if (mag <= 1) {
							normalizationScaleComponent2 = mag * normalizationScaleComponent2Multiplier;
						}
						else
						{
							normalizationScaleComponent2 = Math.Max(mag, normalizationScaleComponent2Multiplier);
						}

						// A mesh shared with an object normalised earlier was scaled then: this object
						// takes the same scale, and the mesh is not scaled a second time.
						bool meshScaledBefore = ob.Geometry.IsValid() && !renormalizedGeometries.TryAdd(ob.Geometry, normalizationScaleComponent2);
						if (meshScaledBefore)
							normalizationScaleComponent2 = renormalizedGeometries[ob.Geometry];

						if (Math.Abs(normalizationScaleComponent2 - 1) > 0.001)
						{
							if (ob.Geometry.IsValid() && !meshScaledBefore)
							{
								// The mesh shrinks by 1/s and the offset first scales by s, so the
								// world-space result is unchanged. For example, s = 10 scales the
								// vertices by 0.1 and then by 10 before the offset.
								MeshTranslator.TranslateMesh(
									root.FindNode(ob.Geometry).AsType<GeometryAssetHoloStreamComponent>().Mesh, Matrix34.Scale(1 / normalizationScaleComponent2));
							}
							ob.OffsetTransform = Matrix34.Scale(normalizationScaleComponent2) * ob.OffsetTransform;
							fixupTransforms[ob.ComponentId] = fixupTransforms.TryGetValue(ob.ComponentId, out Pair<Matrix34, Matrix34> fixup)
								? Pair.Make(fixup.A, Matrix34.Scale(normalizationScaleComponent2) * fixup.B)
								: Pair.Make(Matrix34.Identity, Matrix34.Scale(normalizationScaleComponent2));
						}
					}
				}

				if (no.Component is GeometryAssetHoloStreamComponent)
				{
					GeometryAssetHoloStreamComponent ga = (no.Component as GeometryAssetHoloStreamComponent);
					// Meshes with submeshes are not welded or re-normalled.
					if (ga.Mesh != null && !ga.Mesh.HasSubMeshes)
					{
						if (settings.VertexWelding)
						{
							ga.Mesh = MeshOptimizer.Optimize(ga.Mesh, 1e-8f);
						}

						if (settings.RebuildNormals)
						{
							MeshOperator.BuildFacetedNormals(ga.Mesh, Angle.DegreesToRadians(30), root.RootMetadata.LeftHanded);
						}
						else
						{
							MeshOperator.FixFaceWindingNormals(ga.Mesh, root.RootMetadata.LeftHanded);
						}
					}
				}
			}
		}

		public static void FixupAllAnimations (HoloRoot root, Dictionary<HoloComponentIdentifier, Pair<Matrix34, Matrix34>> fixupTransforms)
		{
			// Find all animation key frames and adjust them
			foreach (var anim in root.ComponentsOfType<AnimationClipHoloComponent>())
			{
				FixupAnimationClip(anim, fixupTransforms);
			}
		}

		static void FixupAnimationClip (AnimationClipHoloComponent animationClipHoloComponent, Dictionary<HoloComponentIdentifier, Pair<Matrix34, Matrix34>> fixupTransforms)
		{
			if (animationClipHoloComponent.MatrixSequences == null) return;
			foreach (var seq in animationClipHoloComponent.MatrixSequences)
			{
				if (fixupTransforms.TryGetValue(seq.TargetComponent, out Pair<Matrix34, Matrix34> fixupTransform))
				{
					foreach (var kf in seq.Keyframes)
					{
						// Applies the skin part and the normalisation scale on the left and the
						// accumulated translation on the right of each keyframe, matching how the
						// same matrices were applied to the static transforms.
						kf.Value = fixupTransform.B * kf.Value * fixupTransform.A;
					}
				}
			}
		}

		public static void CollapseTransform (HoloRoot root, TransformNodeHoloStreamComponent t)
		{
			// Transform and object children keep their world placement by multiplying in
			// t.Transform and moving to t's parent. Switch transforms and every other component on
			// the node are destroyed.
			foreach (var cc in root.FindNode(t.ComponentId).ComponentsOfType<IHoloStreamComponent>().ToList())
			{
				if (cc is TransformNodeHoloStreamComponent childTransform && !(cc is SwitchTransformNodeStreamComponent))
				{
					childTransform.Transform = childTransform.Transform * t.Transform;
					root.MoveComponentToNewParent(cc, t.ParentComponentId);
				}
				else if (cc is ObjectHoloStreamComponent childObject)
				{
					childObject.OffsetTransform = childObject.OffsetTransform * t.Transform;
					root.MoveComponentToNewParent(cc, t.ParentComponentId);
				}
				else
				{
					root.DestroyComponent(cc);
				}
			}
			root.DestroyComponent(t);
		}

		public static void CollapseOffsetTransform (HoloRoot root, ObjectHoloStreamComponent o)
		{
			// Bakes the offset into the mesh and then resets it to identity, so the world-space
			// result is unchanged.
			if (o.Geometry.IsValid() && root.NodesById.TryGetValue(o.Geometry, out var childNode))
			{
				MeshTranslator.TranslateMesh(childNode.AsType<GeometryAssetHoloStreamComponent>().Mesh, o.OffsetTransform);
			}
			o.OffsetTransform = Matrix34.Identity;
		}

		// Use if no optimization is done in isolation.
		public static void DoCollapseImportedPivotNodes (HoloRoot root)
		{
			root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("PivotsCollapsed", "true"));

			// Find the transforms to be replaced out of ignorance
			var obsoleteTransforms = root.EnumerateAllChildrenDepthFirst().Where(n =>
				{
					if (n.Component is TransformNodeHoloStreamComponent tcn && tcn.Name.StartsWith("Assembly~"))
					{
						// Must have at least 1 object child, only object children.
						if (!n.Children.Any(c => c.Component is TransformNodeHoloStreamComponent) &&
							n.Children.Any(c => c.Component is ObjectHoloStreamComponent))
						{ return true; }
					}
					return false;
				}).ToList();

			// Find their children that are objects
			var obsoleteObjects = obsoleteTransforms.SelectMany(n => n.Children).Where(n => n.Component is ObjectHoloStreamComponent).Distinct().ToList();

			// Merge transforms with their parents
			obsoleteTransforms.ForEach(tn => CollapseTransform(root, tn.Component as TransformNodeHoloStreamComponent));

			// Merge object offsets into their geo, if gettable
			obsoleteObjects.ForEach(on => CollapseOffsetTransform(root, on.Component as ObjectHoloStreamComponent));
		}

		/// <summary>
		/// Post-multiplies trans onto every top-level transform and object, so the whole model moves
		/// as one.
		/// </summary>
		public static void ApplyRootTransform (HoloRoot root, Matrix34 trans) // this is used in preview applications
		{
			foreach (HoloNode rn in root.Roots)
			{
				if (rn.Component is TransformNodeHoloStreamComponent tnhsc)
				{
					tnhsc.Transform = tnhsc.Transform * trans;
				}
				if (rn.Component is ObjectHoloStreamComponent ohsc)
				{
					ohsc.OffsetTransform = ohsc.OffsetTransform * trans;
				}
			}
		}

		public static void CombineBinaryEquivalentMaterials (HoloRoot root)
		{
			var materialRemap = new Dictionary<HoloComponentIdentifier, HoloComponentIdentifier>();

			// Find uniques
			var allMats = root.RecursiveComponentsOfType<GenericMaterialAssetHoloStreamComponent>().ToList();
			var uniqueMats = allMats.Select(m => Tuple.Create(m, m.ToMaterialDataBytes())).Select(mt => Tuple.Create(mt.Item1, mt.Item2, mt.Item2.ComputeBytesHash())).ToList();

			// Find duplicates
			for (int m = 0; m < uniqueMats.Count; m++)
			{
				// n only advances when nothing is removed, because RemoveAt shifts the next item
				// into slot n. Survivors always sit at index m, so every remap points to a
				// material that is kept.
				for (int n = m + 1; n < uniqueMats.Count;)
				{
					// The hash check is a quick prefilter. Equal hashes still need byte equality
					// before two materials are merged.
					if (uniqueMats[m].Item3 == uniqueMats[n].Item3 && uniqueMats[m].Item2.SequenceEqual(uniqueMats[n].Item2))
					{
						materialRemap.Add(uniqueMats[n].Item1.ComponentId, uniqueMats[m].Item1.ComponentId);
						uniqueMats.RemoveAt(n);
					}
					else
					{
						n++;
					}
				}
			}

			// Destroy duplicates and relink
			var allMrc = root.RecursiveComponentsOfType<IMaterialReferencingHoloStreamComponent>().ToList();
			foreach (var mr in materialRemap)
			{
				var killMat = mr.Key;
				var retainMat = mr.Value;

				foreach (var mrc in allMrc)
				{
					for (var mcmn = 0; mcmn < mrc.Materials.Count; mcmn++)
					{
						// Every slot that references the removed material is relinked before it is
						// destroyed, including repeated slots in the same list.
						if (mrc.Materials[mcmn].Equals(killMat)) { mrc.Materials[mcmn] = retainMat; }
					}
				}
				root.DestroyComponent(killMat);
			}
			DebugOutput.Info($"Combined {allMats.Count} materials into {allMats.Count - materialRemap.Count}.");
		}
	}
}
