/*
 * Checks HoloPreprocessing on converted and hand-built holos. The tests cover the default
 * pipeline, merging by model optimization, material unification, pivot collapsing, mesh
 * normalization and root transforms. Scenes are built with two helpers: one adds a transform node,
 * and the other adds an object with a new geometry asset and one material. Most checks compare
 * world bounding boxes before and after, which verifies placement rather than individual matrices.
 * Several tests repeat a run, or process two holos in a row, to show that one call leaves nothing
 * that changes the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using Xunit;

// HoloPreprocessing keeps its working state in static fields (also used by the upgrade on load),
// so the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velletra.Holo.Tests
{
    public class PreprocessingTests
    {
        /// <summary>
        /// Turns every optional step off so a test can enable only the one it checks. Options not
        /// listed here keep their defaults.
        /// </summary>
        static HoloPreprocessOptions AllOff() => new HoloPreprocessOptions
        {
            VertexWelding = false, RebuildNormals = false, RecenterMeshes = false, NormalizeMeshes = false,
            ToLeftHanded = false, GenerateMissingTextureCoordinates = false, CollapsePivotNodes = false,
            HoloBehaviour = HoloPreprocessOptions.HoloBehaviours.Nothing,
        };

        static Mesh Box(Float3 size) => ProceduralMeshCreator.GenerateBox(new ProceduralBoxData { Size = size });

        /// <summary>
        /// Each call creates its own top-level geometry asset even when mesh is null. Tests that
        /// share a mesh then point Geometry at another object's asset, which leaves the new asset
        /// unreferenced.
        /// </summary>
        static ObjectHoloStreamComponent AddObject(HoloRoot root, IHoloStreamComponent parent, string name, Mesh mesh, HoloComponentIdentifier material, Matrix34 offset)
        {
            var geo = root.CreateNewRootComponent<GeometryAssetHoloStreamComponent>();
            geo.Mesh = mesh;
            var o = root.CreateNewComponent<ObjectHoloStreamComponent>(parent);
            o.Name = name;
            o.Geometry = geo.ComponentId;
            o.Materials = new List<HoloComponentIdentifier> { material };
            o.OffsetTransform = offset;
            return o;
        }

        static TransformNodeHoloStreamComponent AddTransform(HoloRoot root, IHoloStreamComponent parent, string name, Matrix34 transform)
        {
            var t = root.CreateNewComponent<TransformNodeHoloStreamComponent>(parent);
            t.Name = name;
            t.Transform = transform;
            return t;
        }

        [Fact]
        public void Preprocess_DefaultOptions_CleansConvertedHolo_AndRunsAgain()
        {
            using var folder = new ObjFolder();
            // Converting and preprocessing twice shows that the default pipeline gives the same
            // cleaned result on a second run.
            for (int run = 0; run < 2; run++)
            {
                var holo = folder.Convert();
                HoloPreprocessing.Preprocess(holo, new HoloPreprocessOptions());

                // Each completed step records "true" under its own key in the root metadata.
                var meta = holo.RootMetadata.Metadata.ToDictionary(e => e.Key, e => e.Value);
                foreach (var key in new[] { "Recentered", "Normalized", "VertexWelded", "NormalsRebuilt", "PivotsCollapsed" })
                    Assert.Equal("true", meta[key]);
                Assert.True(holo.RootMetadata.LeftHanded);

                var alpha = holo.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Single(o => o.Name == "Alpha");
                var mesh = holo.FindNode(alpha.Geometry).AsType<GeometryAssetHoloStreamComponent>().Mesh;
                // Alpha's quad keeps exactly four vertices after welding. All normals are rebuilt
                // to unit length, and texture coordinates are generated, one per vertex.
                Assert.Equal(4, mesh.Vertices.Count);
                Assert.All(mesh.Normals, n => Assert.InRange(n.Magnitude(), 0.999f, 1.001f));
                Assert.Equal(4, mesh.TextureCoordinates.Count);

                // Recentering leaves the overall bounds centred on the origin. The default
                // behaviour adds at least one grabbable component.
                GeometryTests.AssertNear(Float3.Origin, holo.RootMetadata.OverallBounds.GetCenter());
                Assert.NotEmpty(holo.RecursiveComponentsOfType<GrabbableBehaviourHoloComponent>());
            }
        }

        [Fact]
        public void Preprocess_OnTwoCopiesOfOneHolo_GivesEachTheSameKeyframeFixup()
        {
            var source = new HoloRoot();
            var material = source.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
            var spin = AddTransform(source, null, "Spin", Matrix34.Translation(3, 0, 0));
            AddObject(source, spin, "Body", Box(new Float3(1, 1, 1)), material.ComponentId, Matrix34.Identity);
            var clip = source.CreateNewRootComponent<AnimationClipHoloComponent>();
            // The keyframe equals Spin's transform before processing. After processing, the
            // transform and its keyframe must still match in each copy.
            clip.MatrixSequences.Add(new AnimationKeyframeMatrixSequenceData
            {
                TargetComponent = spin.ComponentId,
                Keyframes = { new AnimationKeyframeMatrixData { Value = Matrix34.Translation(3, 0, 0) } },
            });

            // Both copies keep the source's ids, so fixups left over from the first run would
            // compose into the second.
            foreach (var holo in new[] { source.Clone(), source.Clone() })
            {
                HoloPreprocessing.Preprocess(holo, new HoloPreprocessOptions());
                var transform = holo.FindNode(spin.ComponentId).AsType<TransformNodeHoloStreamComponent>().Transform;
                var key = holo.RecursiveComponentsOfType<AnimationClipHoloComponent>().Single().MatrixSequences[0].Keyframes[0].Value;
                Assert.True(Matrix34.Matches(transform, key));
                // A positive determinant rules out a reflection being left in the transform by the
                // handedness change.
                Assert.True(transform.CalculateDeterminant() > 0);
            }
        }

        [Fact]
        public void DoModelOptimization_MergesSameMaterialObjects_KeepsUnmergeable()
        {
            // Each run uses a fresh root, so anything carried over from the first run would show
            // up in the second.
            for (int run = 0; run < 2; run++)
            {
                var root = new HoloRoot();
                var mat = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>().ComponentId;
                var mat2 = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>().ComponentId;
                var mat3 = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>().ComponentId;
                // A and B share mat and plain meshes, so they merge into one object named after
                // the first. C has sub-meshes and D has no mesh, so both must stay.
                var parent = AddTransform(root, null, "Parent", Matrix34.Translation(10, 0, 0));
                var a = AddObject(root, parent, "A", Box(new Float3(1, 1, 1)), mat, Matrix34.Identity);
                var b = AddObject(root, parent, "B", Box(new Float3(1, 1, 1)), mat, Matrix34.Translation(3, 0, 0));
                var withSubMeshes = Box(new Float3(1, 1, 1));
                withSubMeshes.SubMeshes = new List<SubMesh> { new SubMesh { FirstFace = 0, FaceCount = 12 } };
                var c = AddObject(root, parent, "C", withSubMeshes, mat, Matrix34.Identity);
                var d = AddObject(root, parent, "D", null, mat, Matrix34.Identity);
                // E and F share one mesh, and G, which is not merged, uses it too.
                var e = AddObject(root, parent, "E", Box(new Float3(1, 1, 1)), mat2, Matrix34.Translation(0, 5, 0));
                var f = AddObject(root, parent, "F", null, mat2, Matrix34.Translation(0, 8, 0));
                var g = AddObject(root, parent, "G", null, mat3, Matrix34.Identity);
                // E and F use mat2 and one shared mesh, and they merge. G uses that mesh alone
                // with mat3, so it stays and its mesh must not change.
                f.Geometry = g.Geometry = e.Geometry;

                HoloPreprocessing.DoModelOptimization(root);

                Assert.Null(root.FindNode(a.ComponentId));
                Assert.Null(root.FindNode(b.ComponentId));
                Assert.NotNull(root.FindNode(c.ComponentId));
                Assert.NotNull(root.FindNode(d.ComponentId));
                // The merged name is "OptimizedMesh-", the first object's name, and the number of
                // meshes.
                var merged = Assert.Single(root.RecursiveComponentsOfType<ObjectHoloStreamComponent>(), o => o.Name.StartsWith("OptimizedMesh-A"));
                Assert.Equal("OptimizedMesh-A-(2 meshes)", merged.Name);
                // Two boxes of 24 vertices each give 48.
                Assert.Equal(48, root.FindNode(merged.Geometry).AsType<GeometryAssetHoloStreamComponent>().Mesh.Vertices.Count);
                var box = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(merged, root);
                // The parent sits at x 10. A's unit box spans 9.5 to 10.5, and B's box, offset by
                // 3, spans 12.5 to 13.5. The merged box therefore runs from 9.5 to 13.5 in x.
                GeometryTests.AssertNear(new Float3(9.5f, -0.5f, -0.5f), box.min);
                GeometryTests.AssertNear(new Float3(13.5f, 0.5f, 0.5f), box.max);
                Assert.Equal("true", root.RootMetadata.Metadata.Single(e => e.Key == "Optimized").Value);

                var mergedEF = Assert.Single(root.RecursiveComponentsOfType<ObjectHoloStreamComponent>(), o => o.Name == "OptimizedMesh-E-(2 meshes)");
                box = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(mergedEF, root);
                // E at y 5 and F at y 8 under the parent at x 10 give y from 4.5 to 8.5 and x from
                // 9.5 to 10.5.
                GeometryTests.AssertNear(new Float3(9.5f, 4.5f, -0.5f), box.min);
                GeometryTests.AssertNear(new Float3(10.5f, 8.5f, 0.5f), box.max);
                var kept = root.FindNode(g.Geometry).AsType<GeometryAssetHoloStreamComponent>().Mesh;
                // The mesh G still uses keeps its unit extent, so the merge did not rewrite the
                // shared geometry in place.
                GeometryTests.AssertNear(new Float3(0.5f, 0.5f, 0.5f), kept.BoundingBox.max);
            }
        }

        [Fact]
        public void DoModelOptimization_AfterAnotherHolo_ProtectsThisHolosAnimatedTransform()
        {
            // Body1 and Body2 share a material and could merge, but they sit under Spin, which an
            // animation clip targets.
            HoloRoot AnimatedHolo()
            {
                var root = new HoloRoot();
                var material = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
                material.Name = "M";
                var spin = AddTransform(root, null, "Spin", Matrix34.Translation(3, 0, 0));
                AddObject(root, spin, "Body1", Box(new Float3(1, 1, 1)), material.ComponentId, Matrix34.Identity);
                AddObject(root, spin, "Body2", Box(new Float3(1, 1, 1)), material.ComponentId, Matrix34.Identity);
                root.CreateNewRootComponent<AnimationClipHoloComponent>().MatrixSequences.Add(
                    new AnimationKeyframeMatrixSequenceData { TargetComponent = spin.ComponentId });
                return root;
            }

            // A different holo is first processed either by optimization or by a preprocess with
            // every step off. The second holo must still keep both bodies, so the animated-target
            // protection has to come from the holo being processed.
            foreach (Action<HoloRoot> first in new Action<HoloRoot>[] { HoloPreprocessing.DoModelOptimization, h => HoloPreprocessing.Preprocess(h, AllOff()) })
            {
                first(AnimatedHolo());
                var second = AnimatedHolo();
                HoloPreprocessing.DoModelOptimization(second);
                Assert.Equal(new[] { "Body1", "Body2" }, second.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Select(o => o.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void UnifyIdenticalMaterials_KeepsOneOfTwoEqualMaterials_AndRelinks()
        {
            var root = new HoloRoot();
            // Kept and twin have the same name and colour. Other has the same name but a different
            // colour.
            GenericMaterialAssetHoloStreamComponent Material(Color4F color)
            {
                var m = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
                m.Name = "Steel";
                m.ColorParameters["Color"] = color;
                return m;
            }
            var kept = Material(Color4F.White);
            var twin = Material(Color4F.White);
            var other = Material(new Color4F(1, 0, 0, 1));
            var o = AddObject(root, null, "O", Box(new Float3(1, 1, 1)), twin.ComponentId, Matrix34.Identity);
            o.Materials.Add(other.ComponentId);

            var options = AllOff();
            // Only unification runs. Twin is removed and the object's reference to it is rewritten
            // to kept, keeping the material order.
            options.UnifyIdenticalMaterials = true;
            HoloPreprocessing.Preprocess(root, options);

            Assert.Equal(2, root.RecursiveComponentsOfType<GenericMaterialAssetHoloStreamComponent>().Count());
            Assert.Null(root.FindNode(twin.ComponentId));
            Assert.Equal(new[] { kept.ComponentId, other.ComponentId }, o.Materials);
        }

        [Fact]
        public void CollapsePivotNodes_FoldsAssemblyTransformIntoParent_KeepingWorldPlacement()
        {
            var root = new HoloRoot();
            var mat = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>().ComponentId;
            var parent = AddTransform(root, null, "Parent", Matrix34.Translation(1, 2, 3));
            // A box point is doubled and then moved 5 in x by this matrix, as the expected minimum
            // below traces.
            var pivot = AddTransform(root, parent, "Assembly~1", Matrix34.Scale(2) * Matrix34.Translation(5, 0, 0));
            var o = AddObject(root, pivot, "Part", Box(new Float3(1, 1, 1)), mat, Matrix34.Translation(0, 1, 0));
            // An assembly node holding a transform is not a pivot and stays.
            var group = AddTransform(root, parent, "Assembly~2", Matrix34.Identity);
            AddObject(root, AddTransform(root, group, "Inner", Matrix34.Identity), "Q", Box(new Float3(1, 1, 1)), mat, Matrix34.Identity);
            var before = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(o, root);

            var options = AllOff();
            options.CollapsePivotNodes = true;
            HoloPreprocessing.Preprocess(root, options);

            Assert.Null(root.FindNode(pivot.ComponentId));
            Assert.NotNull(root.FindNode(group.ComponentId));
            Assert.Equal(parent.ComponentId, o.ParentComponentId);
            // After the fold the object hangs directly under Parent with an identity offset, yet
            // its world box is unchanged.
            Assert.True(Matrix34.Matches(Matrix34.Identity, o.OffsetTransform));
            var after = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(o, root);
            GeometryTests.AssertNear(before.min, after.min);
            GeometryTests.AssertNear(before.max, after.max);
            // The unit box minimum (-0.5,-0.5,-0.5), moved up 1 by the offset, is doubled to
            // (-1,1,-1), shifted to (4,1,-1), then moved by Parent to (5,3,2).
            GeometryTests.AssertNear(new Float3(5, 3, 2), after.min);
            Assert.Equal("true", root.RootMetadata.Metadata.Single(e => e.Key == "PivotsCollapsed").Value);
        }

        [Fact]
        public void NormalizeMeshes_KeepsWorldBoundsOfOffsetAndSharedObjects_GrowsTinyOnes_AndScalesKeyframesOnTheLeft()
        {
            var root = new HoloRoot();
            var mat = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>().ComponentId;
            // Big is a 400-unit box offset by 5 in x, and a keyframe targets it.
            var o = AddObject(root, null, "Big", Box(new Float3(400, 400, 400)), mat, Matrix34.Translation(5, 0, 0));
            // Twin shares Big's mesh, which must be scaled once for both.
            var twin = AddObject(root, null, "Twin", null, mat, Matrix34.Translation(-500, 0, 0));
            twin.Geometry = o.Geometry;
            // A unit box under a 0.0001 scale is far below the minimum size: its mesh grows by 100.
            var tiny = AddObject(root, AddTransform(root, null, "Units", Matrix34.Scale(0.0001f)), "Tiny", Box(new Float3(1, 1, 1)), mat, Matrix34.Identity);
            var key = new AnimationKeyframeMatrixData { Value = Matrix34.Translation(5, 0, 0) };
            root.CreateNewRootComponent<AnimationClipHoloComponent>().MatrixSequences.Add(
                new AnimationKeyframeMatrixSequenceData { TargetComponent = o.ComponentId, Keyframes = { key } });

            var options = AllOff();
            options.NormalizeMeshes = true;
            HoloPreprocessing.Preprocess(root, options);

            var box = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(o, root);
            // The box spans -195 to 205 in x and ±200 elsewhere. World bounds must be the same as
            // before, whatever scale moved between the mesh and the transforms.
            GeometryTests.AssertNear(new Float3(-195, -200, -200), box.min, 1e-3f);
            GeometryTests.AssertNear(new Float3(205, 200, 200), box.max, 1e-3f);
            var twinBox = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(twin, root);
            // Twin at x -500 spans -700 to -300. The shared mesh is scaled once, and each object's
            // transform compensates.
            GeometryTests.AssertNear(new Float3(-700, -200, -200), twinBox.min, 1e-3f);
            GeometryTests.AssertNear(new Float3(-300, 200, 200), twinBox.max, 1e-3f);
            // The keyframe gains a factor-10 scale applied before its translation.
            Assert.True(Matrix34.Matches(Matrix34.Scale(10) * Matrix34.Translation(5, 0, 0), key.Value));

            var tinyMesh = root.FindNode(tiny.Geometry).AsType<GeometryAssetHoloStreamComponent>().Mesh;
            // The half-size 0.5 times 100 gives 50. The 0.01 offset and the parent's 0.0001 scale
            // keep the world size at 100 × 0.01 × 0.0001 = 0.0001.
            GeometryTests.AssertNear(new Float3(50, 50, 50), tinyMesh.BoundingBox.max, 1e-3f);
            Assert.True(Matrix34.Matches(Matrix34.Scale(0.01f), tiny.OffsetTransform));
        }

        [Fact]
        public void ApplyRootTransform_MovesTurnedAndPlainRootsByTheSameTrans()
        {
            var root = new HoloRoot();
            var mat = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>().ComponentId;
            var loose = AddObject(root, null, "Loose", Box(new Float3(1, 1, 1)), mat, Matrix34.Translation(1, 1, 1));
            // Turned is rotated a quarter turn about x, and Inner's box is 1 by 2 by 3, so any
            // rotation of the offset would show in its bounds.
            var turned = AddTransform(root, null, "Turned", Matrix34.RotationX(-(float)Math.PI / 2));
            var inner = AddObject(root, turned, "Inner", Box(new Float3(1, 2, 3)), mat, Matrix34.Identity);
            var objects = new[] { loose, inner };
            var before = objects.Select(o => TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(o, root)).ToList();

            // Both objects' world boxes must shift by exactly (0,1,0), so the translation must act
            // in world space for the rotated root too.
            HoloPreprocessing.ApplyRootTransform(root, Matrix34.Translation(0, 1, 0));

            for (int i = 0; i < objects.Length; i++)
            {
                var after = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(objects[i], root);
                GeometryTests.AssertNear(before[i].min + new Float3(0, 1, 0), after.min);
                GeometryTests.AssertNear(before[i].max + new Float3(0, 1, 0), after.max);
            }
        }
    }
}
