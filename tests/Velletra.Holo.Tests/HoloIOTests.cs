/*
 * Covers HoloIO's loading and saving entry points: by stream and by path, progress reporting,
 * backups and failed saves, metadata-only loading, version rejection and yielding loads. Scene
 * builds a small tree with a transform holding an object that refers to a root geometry and
 * material by id, whose names are checked after a round trip. Feedback records progress steps and
 * updates, and FailingComponent throws from Write to make a save fail part way through. xUnit
 * creates a new instance per test, so each test gets its own temp directory, created in the
 * constructor and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Velletra.Base.Collections;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.ProcessSys;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using Xunit;

namespace Velletra.Holo.Tests
{
    public class HoloIOTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "holo-io-" + Guid.NewGuid().ToString("N"));

        public HoloIOTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>A transform "Node" holding an object "Box" that uses a root geometry and material.</summary>
        static HoloRoot Scene(string name)
        {
            var root = new HoloRoot();
            root.RootMetadata.ObjectName = name;
            // This is the only metadata entry, which LoadHoloMetadataByPathAndStream relies on
            // when it calls Single.
            root.RootMetadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry(HoloMeta.Optimized, "true"));
            var geometry = root.CreateNewRootComponent<GeometryAssetHoloStreamComponent>();
            geometry.Mesh = new Mesh { Vertices = new List<Float3> { Float3.Origin, Float3.XAxis, Float3.YAxis }, Faces = new List<Int3> { new Int3(0, 1, 2) } };
            var material = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
            material.Name = "Paint";
            var node = root.CreateNewRootComponent<TransformNodeHoloStreamComponent>();
            node.Name = "Node";
            // CreateNewComponent with node as parent makes Box a child of the transform, while the
            // geometry and material stay roots.
            var box = root.CreateNewComponent<ObjectHoloStreamComponent>(node);
            box.Name = "Box";
            box.Geometry = geometry.ComponentId;
            box.Materials.Add(material.ComponentId);
            return root;
        }

        class Feedback : IProcessFeedback, IProcessProgress, IDisposable
        {
            public readonly List<string> Steps = new List<string>();
            public readonly List<(float current, float total)> Updates = new List<(float, float)>();
            public IProcessProgress Progress => this;
            /// <summary>
            /// No message sink is supplied, so the progress test passes only if loading works
            /// without one.
            /// </summary>
            public IProcessMessages Messages => null;
            public CancellationToken CancelToken => CancellationToken.None;
            /// <summary>
            /// Push hands back this object as the step's scope; its Dispose does nothing, so the
            /// recorded steps stay for the assertions.
            /// </summary>
            public IDisposable Push(ProgressStep step) { Steps.Add(step.Name); return this; }
            public void UpdateCurrentStep(float current, float total, string text) => Updates.Add((current, total));
            /// <summary>
            /// The progress-only overload is stored with a total of 1 so both overloads fit one
            /// list.
            /// </summary>
            public void UpdateCurrentStep(float progress, string text) => Updates.Add((progress, 1));
            public void Dispose() { }
        }

        class FailingComponent : IHoloStreamComponent
        {
            public HoloComponentIdentifier ComponentId { get; set; } = new HoloComponentIdentifier();
            public HoloComponentIdentifier ParentComponentId { get; set; } = HoloComponentIdentifier.Nothing;
            public HoloTypeIdentifier ComponentTypeId => new HoloTypeIdentifier(999);
            public int DependencyOrder => 0;
            public IEnumerable<HoloComponentIdentifier> Dependencies => null;
            /// <summary>
            /// Throwing from Write makes SaveHolo fail after it has started writing.
            /// </summary>
            public void Write(IBinaryWriter writer) => throw new IOException("disk full");
            public void Read(IBinaryReader reader) { }
        }

        [Fact]
        public void SaveAndLoadByStreamRebuildTheTree()
        {
            var ms = new MemoryStream();
            HoloIO.SaveHolo(Scene("Scene"), ms);
            long length = ms.Length;
            // Trailing bytes after the holo data would break a load that read to the end of the
            // stream.
            ms.Write(new byte[] { 0xFF, 0xFF, 0xFF });
            ms.Position = 0;

            // Reading stops at the given length, whatever follows in the stream.
            var root = HoloIO.LoadHolo(ms, length);

            Assert.Equal("Scene", root.RootMetadata.ObjectName);
            Assert.Equal("true", root.RootMetadata.Metadata.Single(m => m.Key == HoloMeta.Optimized).Value);
            var node = root.NodesOfType<TransformNodeHoloStreamComponent>().Single();
            Assert.Equal("Node", node.AsType<TransformNodeHoloStreamComponent>().Name);
            var box = node.ComponentOfType<ObjectHoloStreamComponent>();
            Assert.Equal("Box", box.Name);
            // The object's Geometry and Materials ids must resolve to the loaded root components.
            Assert.Equal(3, ((GeometryAssetHoloStreamComponent)root.NodesById[box.Geometry].Component).Mesh.Vertices.Count);
            Assert.Equal("Paint", ((GenericMaterialAssetHoloStreamComponent)root.NodesById[box.Materials.Single()].Component).Name);
        }

        [Fact]
        public void SaveToFileKeepsOneBackupAndAFailedSaveLeavesTheFileAlone()
        {
            var path = Path.Combine(dir, "scene.holo");
            // The first save leaves no backup, since there was no earlier file to move.
            HoloIO.SaveHolo(Scene("First"), path);
            Assert.Equal(new[] { "scene.holo" }, Directory.GetFiles(dir).Select(Path.GetFileName));

            HoloIO.SaveHolo(Scene("Second"), path);
            HoloIO.SaveHolo(Scene("Third"), path);
            // Each later save keeps the previous file as .bak and replaces any older backup. After
            // Second and Third, the file holds Third, the .bak holds Second, and First is gone.
            Assert.Equal(new[] { "scene.holo", "scene.holo.bak" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("Third", HoloIO.LoadHolo(path).RootMetadata.ObjectName);
            Assert.Equal("Second", HoloIO.LoadHolo(path + ".bak").RootMetadata.ObjectName);

            var broken = Scene("Broken");
            var node = new HoloNode { Component = new FailingComponent() };
            broken.Roots.Add(node);
            broken.InsertLoadedComponent(node);
            // A save that throws must leave both the file and its backup as they were.
            Assert.Throws<IOException>(() => HoloIO.SaveHolo(broken, path));
            Assert.Equal("Third", HoloIO.LoadHolo(path).RootMetadata.ObjectName);
            Assert.Equal("Second", HoloIO.LoadHolo(path + ".bak").RootMetadata.ObjectName);
        }

        [Fact]
        public void LoadByPathReportsProgress()
        {
            var path = Path.Combine(dir, "scene.holo");
            HoloIO.SaveHolo(Scene("Scene"), path);
            var feedback = new Feedback();

            HoloIO.LoadHolo(path, feedback);

            // One step named Load Holo is expected, with five updates, the last reporting the file
            // length in bytes as its current value.
            Assert.Equal(new[] { "Load Holo" }, feedback.Steps);
            Assert.Equal(5, feedback.Updates.Count);
            Assert.Equal(new FileInfo(path).Length, feedback.Updates.Last().current);
        }

        [Fact]
        public void UnrecognisedVersionIsRejectedByEveryLoader()
        {
            var ms = new MemoryStream();
            // 2099.1 is a version no loader recognises, and each loader's error text must quote
            // it.
            var w = new VersionedBinaryWriter(ms, Encoding.UTF8, new Version("2099.1"));
            var meta = new RootMetadataHoloStreamComponent();
            meta.ComponentTypeId.Write(w);
            meta.Write(w);
            var bytes = ms.ToArray();

            var x = Assert.Throws<ApplicationException>(() => HoloIO.LoadHolo(new MemoryStream(bytes), bytes.Length));
            Assert.Contains("2099.1", x.Message);
            x = Assert.Throws<ApplicationException>(() => HoloIO.LoadHoloMetadata(new MemoryStream(bytes)));
            Assert.Contains("2099.1", x.Message);
            // The yielding loader does not throw; it yields a single null instead.
            Assert.Equal(new IHoloStreamComponent[] { null }, HoloIO.LoadHoloAsync(new MemoryStream(bytes), new HoloRoot()));
        }

        [Fact]
        public void LoadHoloMetadataByPathAndStream()
        {
            var path = Path.Combine(dir, "scene.holo");
            HoloIO.SaveHolo(Scene("Scene"), path);

            Assert.Equal("Scene", HoloIO.LoadHoloMetadata(path).ObjectName);
            using (var stream = File.OpenRead(path))
                Assert.Equal(HoloMeta.Optimized, HoloIO.LoadHoloMetadata(stream).Metadata.Single().Key);
            // A missing path yields null rather than an exception.
            Assert.Null(HoloIO.LoadHoloMetadata(Path.Combine(dir, "missing.holo")));
        }

        [Fact]
        public void LoadHoloAsyncYieldsComponentsInFileOrder()
        {
            var scene = Scene("Scene");
            var ms = new MemoryStream();
            HoloIO.SaveHolo(scene, ms);
            ms.Position = 0;
            // The expected order is the depth-and-dependency-first traversal of the original
            // scene, starting from an empty visited set.
            var saved = scene.EnumerateAllChildrenDepthAndDependencyFirst(new Set<HoloComponentIdentifier>()).Select(n => n.Component.ComponentId).ToList();

            var root = new HoloRoot();
            var yielded = HoloIO.LoadHoloAsync(ms, root).Select(c => c.ComponentId).ToList();

            Assert.Equal(saved, yielded);
            var box = root.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Single();
            // Parent links must be rebuilt while yielding, so FindParent finds the transform above
            // Box.
            Assert.Equal("Node", root.FindParent(box.ComponentId).AsType<TransformNodeHoloStreamComponent>().Name);
        }
    }
}
