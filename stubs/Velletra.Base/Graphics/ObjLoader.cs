// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Reads Wavefront OBJ meshes and MTL material libraries.
    /// </summary>
    public static class ObjLoader
    {
        /// <summary>
        /// The materials of an MTL file by name, from newmtl, Kd (diffuse colour), d (its alpha) and
        /// map_Kd (diffuse texture path). A missing or unreadable file gives what was read so far,
        /// so an empty set when the file is missing.
        /// </summary>
        public static Dictionary<string, MaterialInfo> ReadMaterialsMTL(string path)
        {
            var materials = new Dictionary<string, MaterialInfo>();
            try
            {
                using var reader = OpenReader(path);
                MaterialInfo current = null;
                while (!reader.IsEOF)
                {
                    string word = reader.ReadWord();
                    if (word == "newmtl")
                    {
                        current = new MaterialInfo { Name = reader.ReadToEndOfLine() };
                        materials[current.Name] = current;
                        continue;
                    }
                    if (current != null && word == "Kd")
                    {
                        var color = current.Diffuse;
                        color.r = ReadFloat(reader);
                        color.g = ReadFloat(reader);
                        color.b = ReadFloat(reader);
                        current.Diffuse = color;
                    }
                    else if (current != null && word == "d")
                    {
                        var color = current.Diffuse;
                        color.a = ReadFloat(reader);
                        current.Diffuse = color;
                    }
                    else if (current != null && word == "map_Kd")
                    {
                        current.DiffuseTexture = reader.ReadToEndOfLine();
                        continue;
                    }
                    reader.ReadToEndOfLine();
                }
            }
            catch (Exception)
            {
                // Missing, unreadable or malformed: keep what was read.
            }
            return materials;
        }

        /// <summary>
        /// A model with one component per run of faces that share an object/group (o, g) and a
        /// material (usemtl). A component's Name is the group name, else the object name, else the
        /// file's base name; its Material comes from materials, or is a default white one shared by
        /// the model when the name is absent or unknown. Its Mesh has one vertex per distinct v/vt/vn
        /// corner, texture coordinates and normals when every corner has them, vertex colours when
        /// every v line used gave "v x y z r g b", polygons fan-triangulated in file order (OBJ's
        /// counter-clockwise winding), and bounds computed. Negative indices count back from the end.
        /// A missing, unreadable or malformed file gives null.
        /// </summary>
        public static Model ReadMeshOBJ(string path, Dictionary<string, MaterialInfo> materials)
        {
            try
            {
                return ReadModel(path, materials);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Model ReadModel(string path, Dictionary<string, MaterialInfo> materials)
        {
            var positions = new List<Float3>();
            var colors = new List<Color4F?>();
            var uvs = new List<Float2>();
            var normals = new List<Float3>();
            var model = new Model();
            var defaultMaterial = new MaterialInfo { Name = "Default" };
            string baseName = Path.GetFileNameWithoutExtension(path);
            string objectName = null;
            string groupName = null;
            string materialName = null;
            ComponentBuilder current = null;

            using var reader = OpenReader(path);
            while (!reader.IsEOF)
            {
                string word = reader.ReadWord();
                switch (word)
                {
                    case "v":
                        positions.Add(new Float3(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader)));
                        // "v x y z r g b" carries a colour; a lone fourth value (w) does not.
                        var extra = new List<float>();
                        while (!reader.IsEndOfLine)
                            extra.Add(ReadFloat(reader));
                        colors.Add(extra.Count >= 3 ? new Color4F(extra[0], extra[1], extra[2], 1f) : null);
                        break;
                    case "vt":
                        uvs.Add(new Float2(ReadFloat(reader), reader.IsEndOfLine ? 0f : ReadFloat(reader)));
                        break;
                    case "vn":
                        normals.Add(new Float3(ReadFloat(reader), ReadFloat(reader), ReadFloat(reader)));
                        break;
                    case "o":
                    case "g":
                    case "usemtl":
                        string name = reader.ReadToEndOfLine();
                        if (name.Length == 0)
                            name = null;
                        if (word == "o")
                        {
                            objectName = name;
                            groupName = null;
                        }
                        else if (word == "g")
                            groupName = name;
                        else
                            materialName = name;
                        Finish(current, model);
                        current = null;
                        continue;
                    case "f":
                        if (current == null)
                        {
                            MaterialInfo material = null;
                            if (materialName == null || materials == null || !materials.TryGetValue(materialName, out material))
                                material = defaultMaterial;
                            current = new ComponentBuilder(groupName ?? objectName ?? baseName, material, positions, colors, uvs, normals);
                        }
                        var corners = new List<int>();
                        while (!reader.IsEndOfLine)
                            corners.Add(current.Corner(reader.ReadWord()));
                        for (int i = 1; i + 1 < corners.Count; i++)
                            current.Faces.Add(new Int3(corners[0], corners[i], corners[i + 1]));
                        break;
                }
                reader.ReadToEndOfLine();
            }
            Finish(current, model);
            return model;
        }

        private static void Finish(ComponentBuilder builder, Model model)
        {
            if (builder != null && builder.Faces.Count > 0)
                model.Components.Add(builder.Build());
        }

        private static SimpleFormatReader OpenReader(string path)
        {
            var reader = new SimpleFormatReader
            {
                Groupers = new[] { '"' },
                Delimiters = new[] { '\t', '\r', '\n', ' ' }
            };
            reader.OpenFile(path);
            return reader;
        }

        private static float ReadFloat(SimpleFormatReader reader)
        {
            return float.Parse(reader.ReadWord(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Collects one component's corners and faces while the file is read.</summary>
        private sealed class ComponentBuilder
        {
            private readonly string name;
            private readonly MaterialInfo material;
            private readonly List<Float3> positions;
            private readonly List<Color4F?> colors;
            private readonly List<Float2> uvs;
            private readonly List<Float3> normals;
            private readonly Dictionary<(int, int, int), int> cornerIndex = new Dictionary<(int, int, int), int>();
            private readonly List<(int v, int t, int n)> corners = new List<(int, int, int)>();

            public readonly List<Int3> Faces = new List<Int3>();

            public ComponentBuilder(string name, MaterialInfo material, List<Float3> positions, List<Color4F?> colors, List<Float2> uvs, List<Float3> normals)
            {
                this.name = name;
                this.material = material;
                this.positions = positions;
                this.colors = colors;
                this.uvs = uvs;
                this.normals = normals;
            }

            /// <summary>The mesh vertex for a "v", "v/t", "v//n" or "v/t/n" corner.</summary>
            public int Corner(string text)
            {
                string[] parts = text.Split('/');
                var key = (
                    Resolve(parts[0], positions.Count),
                    parts.Length > 1 && parts[1].Length > 0 ? Resolve(parts[1], uvs.Count) : -1,
                    parts.Length > 2 && parts[2].Length > 0 ? Resolve(parts[2], normals.Count) : -1);
                if (!cornerIndex.TryGetValue(key, out int index))
                {
                    index = corners.Count;
                    cornerIndex.Add(key, index);
                    corners.Add(key);
                }
                return index;
            }

            /// <summary>OBJ indices start at 1; negative ones count back from the last element read so far.</summary>
            private static int Resolve(string text, int count)
            {
                int i = int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                int index = i < 0 ? count + i : i - 1;
                if (index < 0 || index >= count)
                    throw new FormatException("OBJ index out of range: " + text);
                return index;
            }

            public ModelComponent Build()
            {
                var mesh = new Mesh();
                mesh.CreateVertexList();
                mesh.CreateFacesList();
                bool allUvs = corners.TrueForAll(c => c.t >= 0);
                bool allNormals = corners.TrueForAll(c => c.n >= 0);
                bool allColors = corners.TrueForAll(c => colors[c.v].HasValue);
                if (allUvs) mesh.CreateTextureCoordinateList();
                if (allNormals) mesh.CreateNormalList();
                if (allColors) mesh.Colors = new List<Color4F>();
                foreach (var c in corners)
                {
                    mesh.AddVertex(positions[c.v]);
                    if (allUvs) mesh.AddTextureCoordinate(uvs[c.t]);
                    if (allNormals) mesh.AddNormal(normals[c.n]);
                    if (allColors) mesh.Colors.Add(colors[c.v].Value);
                }
                mesh.Faces.AddRange(Faces);
                mesh.RecomputeBounds();
                return new ModelComponent { Name = name, Material = material, Mesh = mesh };
            }
        }
    }
}
