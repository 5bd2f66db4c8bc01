/*
 * Checks that the texture set builder turns image files into one texture asset and one textured,
 * mirrored cube object per image, laid out in a row along X. A directory build includes subfolders
 * only when asked, and files of the same name share one texture. One texture builder can also
 * serve several builds and roots. Each test instance works in its own temporary directory: the
 * constructor creates it and Dispose deletes it with everything inside.
 */
using System;
using System.IO;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using Xunit;

namespace Velletra.Holo.Tests
{
    public class TextureSetTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each instance's directory separate from any other run or instance.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "holo-texset-" + Guid.NewGuid().ToString("N"));

        public TextureSetTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        private string WriteFile(string relPath, params byte[] bytes)
        {
            var path = Path.Combine(dir, relPath);
            // Creates parent folders so nested paths such as "one/same.png" can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static T Find<T>(HoloRoot root, HoloComponentIdentifier id) where T : class, IHoloStreamComponent
            => root.FindNode(id).AsType<T>();

        [Fact]
        public void BuildFromFilesMakesOneTexturedCubePerImage()
        {
            // notes.txt is not an image, and the asserts below expect it to yield neither a
            // texture nor an object.
            var paths = new[]
            {
                WriteFile("a.png", 1, 2, 3),
                WriteFile("notes.txt", 9),
                WriteFile("b.png", 4, 5),
                WriteFile("c.jpg", 6),
            };

            var root = TextureSetHoloBuilder.BuildFromFiles(new BaseHoloTextureBuilder(), paths);

            // The name uses the first file's name without extension plus the count of the other
            // paths given. There are four paths here, notes.txt included, so it reads "3 others"
            // though only three images are built.
            Assert.Equal("Texture Set [a and 3 others]", root.RootMetadata.ObjectName);
            Assert.True(root.RootMetadata.LeftHanded);

            var textures = root.ComponentsOfType<TextureAssetHoloStreamComponent>().ToList();
            // Textures keep the input order, with the non-image file left out.
            Assert.Equal(new[] { "a.png", "b.png", "c.jpg" }, textures.Select(t => t.ImageFileName));
            Assert.Equal(new byte[] { 4, 5 }, textures[1].ImageData);
            Assert.Equal(TextureAssetHoloStreamComponent.ImageHoloPartFormatType.Jpg, textures[2].ImageFormat);

            var objects = root.RecursiveComponentsOfType<ObjectHoloStreamComponent>().ToList();
            Assert.Equal(new[] { "a", "b", "c" }, objects.Select(o => o.Name));

            // A fresh 0.2 box is the reference each built mesh is compared against.
            var box = ProceduralMeshCreator.GenerateBox(new ProceduralBoxData { Size = new Float3(0.2f, 0.2f, 0.2f) });
            var meshes = objects.Select(o => Find<GeometryAssetHoloStreamComponent>(root, o.Geometry).Mesh).ToList();
            // Each object gets its own mesh, giving three distinct meshes for three images.
            Assert.Equal(3, meshes.Distinct().Count());

            for (int k = 0; k < objects.Count; k++)
            {
                // 0.25 apart along X; the right-to-left conversion mirrors X, so they go towards -X.
                var d = objects[k].OffsetTransform.D;
                // Example: the third object, k = 2, sits at X = -0.5.
                Assert.Equal(-0.25f * k, d.X, 1e-5f);
                Assert.Equal(0f, d.Y, 1e-5f);

                var mat = Find<GenericMaterialAssetHoloStreamComponent>(root, objects[k].Materials.Single());
                // Each object's single material points its MainTex at the texture of the same
                // index.
                Assert.Equal(textures[k].ComponentId, mat.TextureParameters["MainTex"]);

                var paint = ((HoloNode)root.FindNode(objects[k].ComponentId)).ComponentOfType<PaintSourceBehaviourHoloComponent>();
                Assert.Equal(objects[k].Name, paint.Data.PaintId);

                // Mirrored in X exactly once: every vertex and normal is the fresh box's, X negated.
                var mesh = meshes[k];
                Assert.Equal(box.Faces, mesh.Faces);
                for (int v = 0; v < box.Vertices.Count; v++)
                {
                    Assert.Equal(-box.Vertices[v].X, mesh.Vertices[v].X, 1e-5f);
                    Assert.Equal(box.Vertices[v].Y, mesh.Vertices[v].Y, 1e-5f);
                    Assert.Equal(-box.Normals[v].X, mesh.Normals[v].X, 1e-5f);
                }
            }
        }

        [Fact]
        public void BuildFromDirectoryRecursesAndSharesTextureOfSameName()
        {
            WriteFile("top.png", 1);
            WriteFile(Path.Combine("one", "same.png"), 2);
            WriteFile(Path.Combine("two", "same.png"), 3);

            // Without recursion only top.png is found, giving one object.
            var flat = TextureSetHoloBuilder.BuildFromDirectory(new BaseHoloTextureBuilder(), dir, false);
            Assert.Single(flat.RecursiveComponentsOfType<ObjectHoloStreamComponent>());

            var root = TextureSetHoloBuilder.BuildFromDirectory(new BaseHoloTextureBuilder(), dir, true);
            // With recursion three files are found but give only two textures, because both
            // same.png files share one.
            Assert.Equal(2, root.ComponentsOfType<TextureAssetHoloStreamComponent>().Count());
            var sameTextures = root.RecursiveComponentsOfType<ObjectHoloStreamComponent>()
                .Where(o => o.Name == "same")
                .Select(o => Find<GenericMaterialAssetHoloStreamComponent>(root, o.Materials[0]).TextureParameters["MainTex"])
                .ToList();
            Assert.Equal(2, sameTextures.Count);
            Assert.Equal(sameTextures[0], sameTextures[1]);
        }

        [Fact]
        public void OneTextureBuilderServesSeveralBuilds()
        {
            var png = WriteFile("p.png", 1);
            var jpg = WriteFile("j.jpeg", 2);
            var builder = new BaseHoloTextureBuilder();

            // The builder is reused for a second build, which still gets its own two textures in
            // its new root.
            TextureSetHoloBuilder.BuildFromFiles(builder, png, jpg);
            var again = TextureSetHoloBuilder.BuildFromFiles(builder, png, jpg);
            Assert.Equal(2, again.ComponentsOfType<TextureAssetHoloStreamComponent>().Count());

            var root = new HoloRoot();
            var id = builder.BuildTextureComponentFromFile(root, png, out bool pngTransparent);
            // Building the same file into the same root again returns the first id.
            Assert.Equal(id, builder.BuildTextureComponentFromFile(root, png, out bool reusedTransparent));
            // The png is reported transparent both when built and when reused.
            Assert.True(pngTransparent && reusedTransparent);
            Assert.True(builder.BuildTextureComponentFromFile(root, jpg, out bool jpgTransparent).IsValid());
            Assert.False(jpgTransparent);
            // A file that does not exist yields an invalid id.
            Assert.False(builder.BuildTextureComponentFromFile(root, Path.Combine(dir, "missing.png"), out _).IsValid());
        }
    }
}
