/*
 * Checks the geometry helpers on small hand-built scenes: handedness conversion with its keyframe
 * fixups, world and absolute bounding boxes, default UV generation, and procedural meshes that
 * survive a save and load. Box, AddObject and AddTransform build the scenes, with transforms
 * hanging under a parent (null for a root) and objects pointing at a root geometry component by id
 * with an offset matrix. Points transform as row vectors, v * offset * parent * grandparent, so an
 * object's own matrix applies first. AssertNear compares points by their distance within a
 * tolerance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velletra.Base.Collections;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using Xunit;

namespace Velletra.Holo.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// GenerateBox with size s spans -s/2 to s/2 on each axis, as the bounds test shows for
        /// size 1. The UV tests expect it to have 24 vertices and texture coordinates.
        /// </summary>
        static Mesh Box(float size) => ProceduralMeshCreator.GenerateBox(new ProceduralBoxData { Size = new Float3(size, size, size) });

        static ObjectHoloStreamComponent AddObject(HoloRoot root, IHoloStreamComponent parent, IHoloStreamComponent geometry, Matrix34 offset)
        {
            var o = root.CreateNewComponent<ObjectHoloStreamComponent>(parent);
            o.Geometry = geometry.ComponentId;
            o.OffsetTransform = offset;
            return o;
        }

        static TransformNodeHoloStreamComponent AddTransform(HoloRoot root, IHoloStreamComponent parent, Matrix34 transform)
        {
            var t = root.CreateNewComponent<TransformNodeHoloStreamComponent>(parent);
            t.Transform = transform;
            return t;
        }

        internal static void AssertNear(Float3 expected, Float3 actual, float tolerance = 1e-4f)
        {
            // The tolerance bounds the length of the difference vector, so it limits the combined
            // error of all three axes, not each axis separately.
            Assert.True((expected - actual).Magnitude() <= tolerance, $"expected ({expected.X}, {expected.Y}, {expected.Z}), got ({actual.X}, {actual.Y}, {actual.Z})");
        }

        [Fact]
        public void HandednessConversion_MirrorsX_FixesNegativeDeterminants_AndFixesKeyframes()
        {
            var root = new HoloRoot();
            var geo = root.CreateNewRootComponent<GeometryAssetHoloStreamComponent>();
            geo.Mesh = Box(1);
            var top = AddTransform(root, null, Matrix34.Translation(1, 2, 3));
            // Flipping Z gives this branch a negative determinant, which the conversion has to
            // remove.
            var mirrored = AddTransform(root, top, Matrix34.Scale(new Float3(1, 1, -1)));
            var o = AddObject(root, mirrored, geo, Matrix34.Translation(0.5f, 0, 0));
            // The local function reads the current matrices on every call, so calling it after the
            // conversion sees the rewritten transforms.
            List<Float3> World() => geo.Mesh.Vertices.Select(v => v * o.OffsetTransform * mirrored.Transform * top.Transform).ToList();
            var before = World();

            var fixups = new Dictionary<HoloComponentIdentifier, Pair<Matrix34, Matrix34>>();
            // The conversion fills fixups with a pair of matrices per changed component, and
            // FixupAllAnimations later uses them to rewrite keyframes.
            new HandednessConversion().ConvertFromRightToLeftHandedAndFixNegativeScales(root, fixups);

            Assert.True(root.RootMetadata.LeftHanded);
            Assert.All(new[] { top.Transform, mirrored.Transform, o.OffsetTransform }, m => Assert.True(m.CalculateDeterminant() > 0));
            var after = World();
            for (int i = 0; i < before.Count; i++)
                AssertNear(new Float3(-before[i].X, before[i].Y, before[i].Z), after[i]);
            // Only top's entry is checked; which other ids receive fixups is left open.
            Assert.True(fixups.ContainsKey(top.ComponentId));

            var clip = root.CreateNewRootComponent<AnimationClipHoloComponent>();
            // The keyframe holds top's pre-conversion matrix, Translation(1, 2, 3), so after the
            // fixups it must equal top's converted transform.
            var key = new AnimationKeyframeMatrixData { Value = Matrix34.Translation(1, 2, 3) };
            clip.MatrixSequences.Add(new AnimationKeyframeMatrixSequenceData { TargetComponent = top.ComponentId, Keyframes = { key } });
            HoloPreprocessing.FixupAllAnimations(root, fixups);
            Assert.True(Matrix34.Matches(top.Transform, key.Value));
        }

        [Fact]
        public void WorldBoundingBox_AppliesChildBeforeParents_AndAgreesWithAbsoluteBounds()
        {
            var root = new HoloRoot();
            var geo = root.CreateNewRootComponent<GeometryAssetHoloStreamComponent>();
            geo.Mesh = Box(1);
            var grand = AddTransform(root, null, Matrix34.Scale(3));
            var parent = AddTransform(root, grand, Matrix34.Translation(5, 0, 0));
            var o = AddObject(root, parent, geo, Matrix34.Scale(2));

            // Worked through the chain: the size-1 box spans -0.5 to 0.5. Scale(2) makes that -1
            // to 1, Translation(5, 0, 0) shifts x to 4 to 6, and Scale(3) gives x 12 to 18 with y
            // and z from -3 to 3.
            var world = TransformNodeBoundsWriteHelper.CalculateWorldBoundingBox(o, root);
            AssertNear(new Float3(12, -3, -3), world.min);
            AssertNear(new Float3(18, 3, 3), world.max);
            // The absolute bounds over the whole root must match the single object's world box,
            // since it is the only object.
            var absolute = TransformNodeBoundsWriteHelper.CalculateAbsoluteBoundingBox(root);
            AssertNear(world.min, absolute.min);
            AssertNear(world.max, absolute.max);

            // With nothing to bound, the absolute bounds are a small default box on the floor.
            var empty = TransformNodeBoundsWriteHelper.CalculateAbsoluteBoundingBox(new HoloRoot());
            AssertNear(new Float3(-0.25f, 0, -0.25f), empty.min);
            AssertNear(new Float3(0.25f, 0.5f, 0.25f), empty.max);
        }

        [Fact]
        public void GenerateDefaultUVs_FillsMissingOrDegenerate_LeavesGoodOnes()
        {
            var good = Box(2);
            var goodUvs = good.TextureCoordinates.ToList();
            // Box(2) already has usable UVs, so the generator must leave them exactly as they were
            // and must not create tangents either.
            UVGenerator.GenerateDefaultUVsIfNonePresent(good, Matrix34.Identity);
            Assert.Equal(goodUvs, good.TextureCoordinates);
            Assert.Null(good.Tangents);

            var missing = Box(2);
            missing.TextureCoordinates = null;
            var degenerate = Box(2);
            // Putting every UV on one point gives zero UV area, which must be treated like missing
            // UVs.
            degenerate.TextureCoordinates = degenerate.TextureCoordinates.Select(_ => new Float2(0.5f, 0.5f)).ToList();
            foreach (var mesh in new[] { missing, degenerate })
            {
                UVGenerator.GenerateDefaultUVsIfNonePresent(mesh, Matrix34.Identity);
                // There is one UV and one tangent per vertex, 24 for the box.
                Assert.Equal(24, mesh.TextureCoordinates.Count);
                Assert.Equal(24, mesh.Tangents.Count);
                for (int i = 0; i < 24; i++)
                {
                    // The tangent must be exactly perpendicular to the vertex normal, compared
                    // with no tolerance.
                    Assert.Equal(0f, Float3.Dot(mesh.Tangents[i], mesh.Normals[i]));
                    // On every face U grows along the tangent, so no face is mirrored.
                    for (int j = 0; j < 24; j++)
                    {
                        // Equal normals mark vertices of the same face. For every such pair, the
                        // change in U must equal the distance moved along the tangent to four
                        // decimals, so two corners 2 apart along the tangent differ by 2 in U
                        // under the identity transform.
                        if (mesh.Normals[j].Equals(mesh.Normals[i]))
                            Assert.Equal(Float3.Dot(mesh.Vertices[j] - mesh.Vertices[i], mesh.Tangents[i]), mesh.TextureCoordinates[j].X - mesh.TextureCoordinates[i].X, 4);
                    }
                }
            }
        }

        [Fact]
        public void ProceduralMeshes_Build_RoundTrip_AndAreBoundedBySize()
        {
            var sphere = new ProceduralMeshSphere { Radius = 2 }.BuildProceduralMesh();
            // These counts pin the sphere's tessellation; changing it changes both numbers.
            Assert.Equal(1176, sphere.Vertices.Count);
            Assert.Equal(2208, sphere.Faces.Count);

            // Keyed by mesh type so each loaded geometry can find the settings it was saved from.
            var meshes = new Dictionary<ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType, IProceduralMesh>
            {
                [ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.Sphere] = new ProceduralMeshSphere { Radius = 2 },
                [ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.Dome] = new ProceduralMeshDome { Radius = 2 },
                [ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.Plane] = new ProceduralMeshPlane { Width = 4, Height = 2 },
                [ProceduralGeometryAssetHoloStreamComponent.ProceduralMeshType.CircularPlane] = new ProceduralMeshCircularPlane { Radius = 2, Height = 1 },
            };
            var root = new HoloRoot();
            foreach (var entry in meshes)
            {
                var geo = root.CreateNewRootComponent<ProceduralGeometryAssetHoloStreamComponent>();
                geo.MeshType = entry.Key;
                geo.Mesh = entry.Value;
                // A null parent makes each object a root; the object exists to give the bounds
                // helper a path to the geometry.
                AddObject(root, null, geo, Matrix34.Identity);
            }
            var stream = new MemoryStream();
            HoloIO.SaveHolo(root, stream);
            // The stream must be rewound because LoadHolo reads the given length from the current
            // position.
            stream.Position = 0;
            var loaded = HoloIO.LoadHolo(stream, stream.Length);

            Assert.Equal(4, loaded.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Count());
            foreach (var o in loaded.RecursiveComponentsOfType<ObjectHoloStreamComponent>())
            {
                var geo = loaded.FindNode(o.Geometry).AsType<ProceduralGeometryAssetHoloStreamComponent>();
                var mesh = geo.Mesh.BuildProceduralMesh();
                Assert.NotEmpty(mesh.Faces);
                // The concrete procedural mesh class must survive the round trip, not only the
                // MeshType value.
                Assert.Equal(meshes[geo.MeshType].GetType(), geo.Mesh.GetType());
                var original = meshes[geo.MeshType].BuildProceduralMesh();
                // Rebuilding from the loaded parameters must give identical vertices, which holds
                // only if every parameter was read back exactly.
                Assert.Equal(original.Vertices, mesh.Vertices);

                // The bounds helper's box fits the built mesh (planes get 0.01 of thickness).
                mesh.RecomputeBounds();
                var box = TransformNodeBoundsWriteHelper.CalculateObjectNodeGeometryBounds(o, loaded);
                AssertNear(mesh.BoundingBox.min, box.min, 0.02f);
                AssertNear(mesh.BoundingBox.max, box.max, 0.02f);
            }
        }

        [Fact]
        public void BoxUVs_UnderTurnedNonUniformScale_StretchTheMeshsOwnAxis()
        {
            var mesh = Box(2);
            mesh.TextureCoordinates = null;
            // In row-vector order the scale applies before the rotation, so the doubling hits the
            // mesh's own Y axis before the quarter turn about X moves it.
            UVGenerator.GenerateDefaultUVsIfNonePresent(mesh, Matrix34.Scale(new Float3(1, 2, 1)) * Matrix34.RotationX((float)Math.PI / 2));

            // Several box vertices sit at (1, 1, 1); the positive X normal picks the one on the +X
            // face.
            int corner = Enumerable.Range(0, mesh.Vertices.Count).First(i => mesh.Normals[i].X > 0 && mesh.Vertices[i].Equals(new Float3(1, 1, 1)));
            // On that face U is 1 unchanged, while V is -2 because the mesh's y of 1 was doubled
            // by the scale.
            Assert.Equal(1, mesh.TextureCoordinates[corner].X, 4);
            Assert.Equal(-2, mesh.TextureCoordinates[corner].Y, 4);
        }
    }
}
