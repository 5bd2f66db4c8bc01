/*
 * Exercises the OBJ-to-holo converter end to end against a throwaway folder. ObjFolder writes an
 * OBJ with three objects and an MTL with two materials, and Convert runs the converter with
 * default import settings. The first test checks the resulting component tree, then saves it and
 * loads it again. The second test swaps in a missing or unreadable texture name to show conversion
 * still completes, and the third probes TestObjHasExtraVertexComponents on hand-written files.
 * Each folder is deleted when its using scope ends, so every file it holds must be read before
 * then.
 */
using System;
using System.IO;
using System.Linq;
using Velletra.Holo.HoloComponents;
using Velletra.Holo.ImportProxy;
using Xunit;

namespace Velletra.Holo.Tests
{
    /// <summary>A fresh temp folder holding model.obj, model.mtl and tex.png, deleted on Dispose.</summary>
    internal sealed class ObjFolder : IDisposable
    {
        /// <summary>
        /// Written verbatim as tex.png; the tests compare the texture component's ImageData with
        /// this same array, so changing it changes what they expect.
        /// </summary>
        public static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };

        /// <summary>
        /// The GUID keeps concurrent runs from sharing a folder; Dispose removes this folder and
        /// everything written into it later, such as model.holo or a subfolder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "holo-geo-" + Guid.NewGuid().ToString("N"));
        public string Obj => Path.Combine(Dir, "model.obj");

        // Alpha is a quad written as two triangles with its shared corners repeated, so welding has work.
        public ObjFolder(string texture = "tex.png")
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllBytes(Path.Combine(Dir, "tex.png"), Png);
            // Textured points map_Kd at the constructor argument, so any name other than tex.png
            // leaves the written tex.png unreferenced, while Plain has no map at all.
            File.WriteAllText(Path.Combine(Dir, "model.mtl"),
                "newmtl Textured\nKd 1 0 0\nmap_Kd " + texture + "\nnewmtl Plain\nKd 0 1 0\n");
            // OBJ face indices are 1-based and global across objects: Alpha's faces use v 1 to 6
            // and Beta's use v 7 to 9. Gamma defines no vertices of its own and reuses Beta's
            // three with the winding reversed (7 9 8).
            File.WriteAllText(Obj, "mtllib model.mtl\no Alpha\nusemtl Textured\n" +
                "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 0 0\nv 1 1 0\nv 0 1 0\nf 1 2 3\nf 4 5 6\n" +
                "o Beta\nusemtl Plain\nv 2 0 0\nv 3 0 0\nv 2 0 1\nf 7 8 9\n" +
                "o Gamma\nusemtl Textured\nf 7 9 8\n");
        }

        public HoloRoot Convert() => new ConverterModelToHolo().ConvertObjFromFile(Obj, new ImportSettings());

        public void Dispose() => Directory.Delete(Dir, true);
    }

    public class ConverterTests
    {
        [Fact]
        public void ConvertObjFromFile_BuildsObjectsMaterialsAndTexture_AndSavesAndLoads()
        {
            using var folder = new ObjFolder();
            var holo = folder.Convert();

            // All converted objects hang under one transform node named Root, and their order
            // follows the OBJ's o lines.
            var rootNode = Assert.Single(holo.NodesOfType<TransformNodeHoloStreamComponent>());
            Assert.Equal("Root", rootNode.AsType<TransformNodeHoloStreamComponent>().Name);
            var objects = rootNode.ComponentsOfType<ObjectHoloStreamComponent>().ToList();
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, objects.Select(o => o.Name));

            // Geometry is stored on its own component and reached through the id the object holds;
            // six vertices are expected, one per v line of Alpha.
            var alphaMesh = holo.FindNode(objects[0].Geometry).AsType<GeometryAssetHoloStreamComponent>().Mesh;
            Assert.Equal(6, alphaMesh.Vertices.Count);
            // The OBJ's counter-clockwise (0, 1, 2) is flipped to clockwise.
            Assert.Equal((0, 2, 1), (alphaMesh.Faces[0].X, alphaMesh.Faces[0].Y, alphaMesh.Faces[0].Z));
            Assert.NotNull(holo.FindNode(objects[1].Geometry).AsType<GeometryAssetHoloStreamComponent>());

            // Assert.Single both checks that each object has exactly one material and returns that
            // material's id for lookup.
            var textured = holo.FindNode(Assert.Single(objects[0].Materials)).AsType<GenericMaterialAssetHoloStreamComponent>();
            var plain = holo.FindNode(Assert.Single(objects[1].Materials)).AsType<GenericMaterialAssetHoloStreamComponent>();
            Assert.Equal("Textured", textured.Name);
            Assert.Equal("Plain", plain.Name);
            // Gamma names the same material as Alpha, so it shares its component.
            Assert.Equal(objects[0].Materials, objects[2].Materials);
            // MainTex holds the texture component's id, which resolves through FindNode just as
            // geometry and materials do.
            var texture = holo.FindNode(textured.TextureParameters["MainTex"]).AsType<TextureAssetHoloStreamComponent>();
            Assert.Equal(ObjFolder.Png, texture.ImageData);
            Assert.Equal(TextureAssetHoloStreamComponent.ImageHoloPartFormatType.Png, texture.ImageFormat);
            // A material without a diffuse map holds the empty id, which the save can write.
            Assert.Equal(HoloComponentIdentifier.Nothing, plain.TextureParameters["MainTex"]);

            // Saving inside the temp folder lets the folder's Dispose remove the file.
            var path = Path.Combine(folder.Dir, "model.holo");
            HoloIO.SaveHolo(holo, path);
            var loaded = HoloIO.LoadHolo(path);
            Assert.Equal(3, loaded.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Count());
            Assert.Equal(2, loaded.RecursiveComponentsOfType<GenericMaterialAssetHoloStreamComponent>().Count());
            Assert.Equal(ObjFolder.Png, Assert.Single(loaded.RecursiveComponentsOfType<TextureAssetHoloStreamComponent>()).ImageData);
            // The saved root name is the OBJ file name without its extension: model.obj gives
            // model.
            Assert.Equal("model", loaded.RootMetadata.ObjectName);
        }

        [Fact]
        public void ConvertObjFromFile_MissingObjGivesNull_MissingOrUnreadableTextureOnlyWarns()
        {
            using var folder = new ObjFolder("absent.png");
            // A path that does not exist yields null rather than an exception.
            Assert.Null(new ConverterModelToHolo().ConvertObjFromFile(Path.Combine(folder.Dir, "none.obj"), new ImportSettings()));

            // Here map_Kd names absent.png, so conversion must still produce one texture
            // component, with ImageData null or empty, which the ?? below accepts.
            var holo = folder.Convert();
            var texture = Assert.Single(holo.RecursiveComponentsOfType<TextureAssetHoloStreamComponent>());
            Assert.Empty(texture.ImageData ?? new byte[0]);
            // Saving the empty texture to a stream must not throw.
            HoloIO.SaveHolo(holo, new MemoryStream());

            // A texture that can't be opened (here a folder, refused like a file without read rights) only warns too.
            using var unreadable = new ObjFolder("pictures");
            // Creating a directory under the mapped name makes the path exist without being
            // openable as a file.
            Directory.CreateDirectory(Path.Combine(unreadable.Dir, "pictures"));
            Assert.Empty(Assert.Single(unreadable.Convert().RecursiveComponentsOfType<TextureAssetHoloStreamComponent>()).ImageData ?? new byte[0]);
        }

        [Fact]
        public void TestObjHasExtraVertexComponents_ReadsFirstVertexLine()
        {
            var dir = Path.Combine(Path.GetTempPath(), "holo-geo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var colored = Path.Combine(dir, "colored.obj");
                var plain = Path.Combine(dir, "plain.obj");
                // Only the first v line decides: colored's carries three extra numbers after x y z
                // and plain's has none, while each file's second line is the opposite; the comment
                // and o lines before it are skipped.
                File.WriteAllText(colored, "# c\no A\nv 1 2 3 0.5 0.5 0.5\nv 1 2 3\n");
                File.WriteAllText(plain, "v 1 2 3\nv 1 2 3 0.5 0.5 0.5\n");
                Assert.True(ConverterModelToHolo.TestObjHasExtraVertexComponents(colored));
                Assert.False(ConverterModelToHolo.TestObjHasExtraVertexComponents(plain));
                // A file that does not exist gives false rather than an exception.
                Assert.False(ConverterModelToHolo.TestObjHasExtraVertexComponents(Path.Combine(dir, "none.obj")));
            }
            finally
            {
                // The finally block removes the folder even when an assertion above fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
