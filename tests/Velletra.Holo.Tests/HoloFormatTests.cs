/*
 * Checks the holo format at the byte level by building files by hand. HoloFile runs record writers
 * through a VersionedBinaryWriter set to a chosen file version; Own serializes a real component
 * through its own Write, and Rec frames an arbitrary body as described above. Load and Save
 * round-trip through memory streams, and Get fetches a loaded component from NodesById by id and
 * casts it. Together they cover unknown types, bodies of the wrong length, upgrades of older
 * versions and legacy materials, and a reflection-driven round trip of every registered component
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using Velletra.Holo.HoloComponentsLegacy;
using Xunit;

namespace Velletra.Holo.Tests
{
    /// <summary>
    /// Files built record by record: type id, component id, parent id, int32 body length, body
    /// (the tags list first, from 0.26.2 on).
    /// </summary>
    public class HoloFormatTests
    {
        /// <summary>
        /// The version given to the writer is the one the records are encoded under and the one the
        /// loader is expected to see. Records are written in the order given, which is the order
        /// the loader meets them.
        /// </summary>
        static byte[] HoloFile(Version version, params Action<IBinaryWriter>[] records)
        {
            var ms = new MemoryStream();
            var w = new VersionedBinaryWriter(ms, Encoding.UTF8, version);
            foreach (var record in records)
                record(w);
            return ms.ToArray();
        }

        /// <summary>
        /// Everything after the type id is left to the component's own Write, so the record is
        /// whatever that component produces for the writer's version.
        /// </summary>
        static Action<IBinaryWriter> Own(IHoloStreamComponent c) => w => { c.ComponentTypeId.Write(w); c.Write(w); };

        static Action<IBinaryWriter> Rec(ushort type, HoloComponentIdentifier id, Action<IBinaryWriter> body, bool tags = true)
        {
            return w =>
            {
                // The body goes to a separate buffer first so its length is known before the
                // header is written.
                var ms = new MemoryStream();
                var bw = new RawBinaryWriter(ms, Encoding.UTF8);
                if (tags)
                    bw.Write(0);
                body(bw);
                new HoloTypeIdentifier(type).Write(w);
                id.Write(w);
                // Every hand-built record has no parent, so it loads as a root.
                HoloComponentIdentifier.Nothing.Write(w);
                // The length counts the tags int too: the five-byte blind body with tags gives 4 +
                // 5 = 9.
                w.Write((int)ms.Length);
                w.Write(ms.ToArray());
            };
        }

        static byte[] Save(HoloRoot root)
        {
            var ms = new MemoryStream();
            HoloIO.SaveHolo(root, ms);
            return ms.ToArray();
        }

        static HoloRoot Load(byte[] bytes) => HoloIO.LoadHolo(new MemoryStream(bytes), bytes.Length);

        /// <summary>
        /// The cast throws if the id was loaded as another type, which is how these tests check
        /// which reader was chosen.
        /// </summary>
        static T Get<T>(HoloRoot root, HoloComponentIdentifier id) where T : class, IHoloStreamComponent => (T)root.NodesById[id].Component;

        static RootMetadataHoloStreamComponent Meta(string name, params string[] keyValues)
        {
            // keyValues alternate key and value, so Meta("old", "Recentered", "true") adds one
            // entry.
            var meta = new RootMetadataHoloStreamComponent { ObjectName = name };
            for (int i = 0; i < keyValues.Length; i += 2)
                meta.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry(keyValues[i], keyValues[i + 1]));
            return meta;
        }

        [Fact]
        public void UnknownTypeLoadsBlindAndIsWrittenBackByteForByte()
        {
            var blindId = new HoloComponentIdentifier();
            // Type 999 has no reader, so the loader must keep the body as a
            // BlindDataStreamComponent.
            var blindRecord = Rec(999, blindId, w => w.Write(new byte[] { 1, 2, 3, 4, 5 }));
            var next = new TransformNodeHoloStreamComponent { Name = "after" };
            // The transform after the blind record must still load, which depends on the loader
            // skipping exactly the framed length.
            var root = Load(HoloFile(HoloIO.HOLO_Current, Own(Meta("m")), blindRecord, Own(next)));

            var blind = Get<BlindDataStreamComponent>(root, blindId);
            Assert.Equal(new HoloTypeIdentifier(999), blind.ComponentTypeId);
            Assert.Equal("after", Get<TransformNodeHoloStreamComponent>(root, next.ComponentId).Name);

            var ms = new MemoryStream();
            // Writing the same record alone gives its exact bytes. The save must contain them as
            // one contiguous run, checked at every offset from 0 to saved.Length -
            // expected.Length.
            blindRecord(new RawBinaryWriter(ms, Encoding.UTF8));
            var expected = ms.ToArray();
            var saved = Save(root);
            Assert.Contains(Enumerable.Range(0, saved.Length - expected.Length + 1), i => saved.AsSpan(i, expected.Length).SequenceEqual(expected));
        }

        [Fact]
        public void BodyLongerOrShorterThanItsReaderStillLetsTheNextComponentLoad()
        {
            var longId = new HoloComponentIdentifier();
            var shortId = new HoloComponentIdentifier();
            var next = new TransformNodeHoloStreamComponent { Name = "next", DefaultActive = false };
            // Type 2 loads as a transform node: the long body carries a name, matrix and active
            // flag plus five surplus bytes, and the short body carries only a name.
            var bytes = HoloFile(HoloIO.HOLO_Current, Own(Meta("m")),
                Rec(2, longId, w => { w.Write("long"); w.Write(Matrix34.Translation(1, 2, 3)); w.Write(false); w.Write(new byte[] { 9, 9, 9, 9, 9 }); }),
                Rec(2, shortId, w => w.Write("short")),
                Own(next));
            var root = Load(bytes);

            var longer = Get<TransformNodeHoloStreamComponent>(root, longId);
            // The fields present must be read, and the five trailing bytes must then be skipped
            // for the following records to line up.
            Assert.Equal(("long", false, new Float3(1, 2, 3)), (longer.Name, longer.DefaultActive, longer.Transform.d));
            var shorter = Get<TransformNodeHoloStreamComponent>(root, shortId);
            // Fields missing from the short body keep their defaults: active true and an identity
            // transform.
            Assert.Equal(("short", true, Matrix34.Identity), (shorter.Name, shorter.DefaultActive, shorter.Transform));
            var after = Get<TransformNodeHoloStreamComponent>(root, next.ComponentId);
            // next is inactive, unlike the default, so this proves its own body was read rather
            // than defaults filled in.
            Assert.Equal(("next", false), (after.Name, after.DefaultActive));
        }

        [Fact]
        public void FileOlderThan2019WithRecenteredIsUpgradedByEveryLoader()
        {
            // Layout at 0.46: a single material id, a geometry list, no raycast flag.
            var mesh = new Mesh { Vertices = new List<Float3> { new Float3(2, 2, 2), new Float3(4, 4, 4) } };
            var geometry = new GeometryAssetHoloStreamComponent { Mesh = mesh };
            var objectId = new HoloComponentIdentifier();
            // With Recentered true at this version, the loader must move the scene to the origin.
            // The mesh spans (2, 2, 2) to (4, 4, 4) with centre (3, 3, 3), so the bounds become
            // (-1, -1, -1) to (1, 1, 1) and the object's offset gains (-3, -3, -3).
            var bytes = HoloFile(HoloIO.HOLO_AddedProdeduralMeshes, Own(Meta("old", "Recentered", "true")), Own(geometry),
                Rec(20, objectId, w =>
                {
                    w.Write("Box");
                    w.Write(HoloComponentIdentifier.Nothing);
                    BinaryStreamHelpers.WriteList(new List<HoloComponentIdentifier> { geometry.ComponentId }, w);
                    w.Write(Matrix34.Identity);
                    w.Write(new ObjectRenderingSettings());
                    w.Write(true);
                }));

            void AssertUpgraded(AxisAlignedBoundingBox bounds)
            {
                Assert.Equal(new Float3(-1, -1, -1), bounds.min);
                Assert.Equal(new Float3(1, 1, 1), bounds.max);
            }

            var root = Load(bytes);
            AssertUpgraded(root.RootMetadata.OverallBounds);
            Assert.Equal(new Float3(-3, -3, -3), Get<ObjectHoloStreamComponent>(root, objectId).OffsetTransform.d);

            // The metadata-only loader must apply the same upgrade to the bounds.
            AssertUpgraded(HoloIO.LoadHoloMetadata(new MemoryStream(bytes)).OverallBounds);

            var streamed = new HoloRoot();
            // ToList runs the whole enumeration, and the three records yield three components.
            var yielded = HoloIO.LoadHoloAsync(new MemoryStream(bytes), streamed).ToList();
            Assert.Equal(3, yielded.Count);
            AssertUpgraded(streamed.RootMetadata.OverallBounds);
        }

        [Fact]
        public void ObjectFromBeforeLayeredMaterialsReadsItsSingleMaterialAsAList()
        {
            var material = new HoloComponentIdentifier();
            var geometry = new HoloComponentIdentifier();
            var withMaterial = new HoloComponentIdentifier();
            var without = new HoloComponentIdentifier();
            // Body writes the old object layout: name, one material id, geometry list, matrix,
            // rendering settings and two flags.
            Action<IBinaryWriter> Body(HoloComponentIdentifier mat, List<HoloComponentIdentifier> geometries) => w =>
            {
                w.Write("o");
                w.Write(mat);
                BinaryStreamHelpers.WriteList(geometries, w);
                w.Write(Matrix34.Identity);
                w.Write(new ObjectRenderingSettings());
                w.Write(true);
                w.Write(true);
            };
            // At this version objects still store a single material id. A real id must become a
            // one-item list, and Nothing must become an empty list.
            var root = Load(HoloFile(HoloIO.HOLO_ObjectsCanIgnoreRaycasts, Own(Meta("m")),
                Rec(20, withMaterial, Body(material, new List<HoloComponentIdentifier> { geometry })),
                Rec(20, without, Body(HoloComponentIdentifier.Nothing, new List<HoloComponentIdentifier>()))));

            var first = Get<ObjectHoloStreamComponent>(root, withMaterial);
            Assert.Equal(new[] { material }, first.Materials);
            // The single id in the geometry list becomes Geometry, while an empty list leaves
            // Geometry invalid.
            Assert.Equal(geometry, first.Geometry);
            var second = Get<ObjectHoloStreamComponent>(root, without);
            Assert.Empty(second.Materials);
            Assert.False(second.Geometry.IsValid());
        }

        [Fact]
        public void LegacyStdMaterialLoadsAsGenericMaterialAndSavesAs301()
        {
            var id = new HoloComponentIdentifier();
            var mainTex = new HoloComponentIdentifier();
            var normalMap = new HoloComponentIdentifier();
            var color = new Color4F(0.1f, 0.2f, 0.3f, 1f);
            // Written at 0.12, before tags lists: name, asset, colour, main and normal maps,
            // smoothness, metallic, an unused float and int, then scroll, -, tiling, -.
            var bytes = HoloFile(HoloIO.HOLO_GlassMaterials, Rec(31, id, w =>
            {
                w.Write("Steel");
                w.Write("asset");
                w.Write(color);
                w.Write(mainTex);
                w.Write(normalMap);
                w.Write(0.25f);
                w.Write(0.75f);
                w.Write(9f);
                w.Write(9);
                w.Write(new Float2(0.5f, 0.25f));
                w.Write(new Float2(9, 9));
                w.Write(new Float2(2, 3));
                w.Write(new Float2(9, 9));
            }, tags: false));

            // Checked both straight from the legacy bytes and after a save and reload, so the save
            // must write every converted parameter.
            foreach (var material in new[] { Get<GenericMaterialAssetHoloStreamComponent>(Load(bytes), id), Get<GenericMaterialAssetHoloStreamComponent>(Load(Save(Load(bytes))), id) })
            {
                // Once converted, the material reports the generic material's type id rather than
                // 31.
                Assert.Equal(GenericMaterialAssetHoloStreamComponent.typeIdentifier, material.ComponentTypeId);
                Assert.Equal(("Steel", "Velletra/Lit"), (material.Name, material.Shader));
                Assert.Equal(color, material.ColorParameters["Color"]);
                Assert.Equal((mainTex, normalMap), (material.TextureParameters["MainTex"], material.TextureParameters["NormalMap"]));
                Assert.Equal((0.25, 0.75), (material.ScalarParameters["SmoothnessStrength"], material.ScalarParameters["MetallicStrength"]));
                Assert.Equal(new Float4(2, 3, 0.5, 0.25), material.VectorParameters["MainTexUvs"]);
            }
            // The saved copy reads back through the generic reader, not the legacy converter.
            Assert.Equal(typeof(GenericMaterialAssetHoloStreamComponent), Get<IHoloStreamComponent>(Load(Save(Load(bytes))), id).GetType());
        }

        [Fact]
        public void EveryRegisteredComponentTypeRoundTrips()
        {
            // Collects every public static HoloTypeIdentifier field declared by any type in the
            // holo assembly, plus LegacyComponentIds' static properties, so a new type is covered
            // as soon as it declares such a field.
            var ids = typeof(HoloIO).Assembly.GetTypes()
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Where(f => f.FieldType == typeof(HoloTypeIdentifier)).Select(f => (HoloTypeIdentifier)f.GetValue(null))
                .Concat(typeof(LegacyComponentIds).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => (HoloTypeIdentifier)p.GetValue(null)))
                .ToList();
            // No two component types may share an id.
            Assert.Equal(ids.Count, ids.Distinct().Count());

            // Each component gets non-default values wherever it can take them generically, so a
            // field that is written but not read back shows up in the second save.
            var root = new HoloRoot();
            var made = new List<IHoloStreamComponent>();
            foreach (var id in ids)
            {
                var c = HoloIOTypesFactory.ConstructComponent(id);
                // A BlindDataStreamComponent here would mean a collected id with no constructor
                // registered in the factory.
                Assert.IsNotType<BlindDataStreamComponent>(c);
                // Only settable string, bool, float, byte[], bounding box and procedural mesh
                // properties change. Strings become "v" plus the property name, bools flip and
                // floats gain 0.5, while other types keep their defaults.
                foreach (var p in c.GetType().GetProperties().Where(p => p.GetSetMethod() != null))
                {
                    if (p.PropertyType == typeof(string)) p.SetValue(c, "v" + p.Name);
                    else if (p.PropertyType == typeof(bool)) p.SetValue(c, !(bool)p.GetValue(c));
                    else if (p.PropertyType == typeof(float)) p.SetValue(c, (float)p.GetValue(c) + 0.5f);
                    else if (p.PropertyType == typeof(byte[])) p.SetValue(c, new byte[0]);
                    else if (p.PropertyType == typeof(AxisAlignedBoundingBox)) p.SetValue(c, new AxisAlignedBoundingBox(new Float3(-1, -2, -3), new Float3(1, 2, 3)));
                    else if (p.PropertyType == typeof(IProceduralMesh)) p.SetValue(c, new ProceduralMeshSphere());
                }
                var node = new HoloNode { Component = c };
                // Each component becomes a root node, and InsertLoadedComponent registers it in
                // the tree so the save includes it.
                root.Roots.Add(node);
                root.InsertLoadedComponent(node);
                made.Add(c);
            }

            var bytes = Save(root);
            var loaded = Load(bytes);
            foreach (var c in made)
            {
                var back = loaded.NodesById[c.ComponentId].Component;
                Assert.Equal(c.ComponentTypeId, back.ComponentTypeId);
                // Legacy converters are generic materials once read.
                Assert.Equal(c is GenericMaterialAssetHoloStreamComponent ? typeof(GenericMaterialAssetHoloStreamComponent) : c.GetType(), back.GetType());
            }
            // The per-component loop checks only type id and class; equality of the two saves
            // covers field contents for every type at once.
            Assert.Equal(bytes, Save(loaded));
        }
    }
}
