// Part of the stand-in for the absent Velletra.Base library.
using System.Collections.Generic;
using Velletra.Base.Math;
using Velletra.Base.Net;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// A triangle mesh: per-vertex lists (positions, normals, tangents, texture coordinates, colours)
    /// indexed by the Faces triangles. A list is null until created. Front faces are clockwise seen
    /// from outside; see MeshOperator for the normal each winding gives.
    /// </summary>
    public class Mesh : IBinaryStreamSerializable
    {
        public List<Float3> Vertices { get; set; }
        public List<Float3> Normals { get; set; }
        public List<Float3> Tangents { get; set; }
        public List<Float2> TextureCoordinates { get; set; }
        public List<Color4F> Colors { get; set; }
        public List<Int3> Faces { get; set; }
        /// <summary>Ranges of Faces drawn separately; null unless read from a file.</summary>
        public List<SubMesh> SubMeshes { get; set; }
        /// <summary>Skinning bind matrices, one per bone; null for a mesh without skinning.</summary>
        public List<Matrix34> InverseBindingMatrices { get; set; }

        /// <summary>What RecomputeBounds last computed from the vertices; null before that.</summary>
        public AxisAlignedBoundingBox BoundingBox { get; private set; }

        public bool HasTangents => Tangents != null && Tangents.Count > 0;
        public bool HasTextureCoordinates => TextureCoordinates != null && TextureCoordinates.Count > 0;
        public bool HasColors => Colors != null && Colors.Count > 0;
        public bool HasSubMeshes => SubMeshes != null && SubMeshes.Count > 0;

        /// <summary>Each Create*List replaces that list with a new empty one.</summary>
        public void CreateVertexList() => Vertices = new List<Float3>();
        public void CreateNormalList() => Normals = new List<Float3>();
        public void CreateFacesList() => Faces = new List<Int3>();
        public void CreateTextureCoordinateList() => TextureCoordinates = new List<Float2>();
        /// <summary>An empty list with room for the given number of entries.</summary>
        public void CreateTextureCoordinateList(int capacity) => TextureCoordinates = new List<Float2>(capacity);
        public void CreateTangentList() => Tangents = new List<Float3>();
        /// <summary>An empty list with room for the given number of entries.</summary>
        public void CreateTangentList(int capacity) => Tangents = new List<Float3>(capacity);

        public void AddVertex(Float3 position) => Vertices.Add(position);
        public void AddNormal(Float3 normal) => Normals.Add(normal);
        public void AddTangent(Float3 tangent) => Tangents.Add(tangent);
        public void AddTextureCoordinate(Float2 coordinate) => TextureCoordinates.Add(coordinate);
        public void AddTriangle(Int3 triangle) => Faces.Add(triangle);

        /// <summary>Sets BoundingBox to the box around the vertices (inverted when there are none).</summary>
        public void RecomputeBounds()
        {
            var box = AxisAlignedBoundingBox.Empty;
            if (Vertices != null)
            {
                foreach (var v in Vertices)
                    box.ExpandToInclude(v);
            }
            BoundingBox = box;
        }

        /// <summary>
        /// Each list in turn (vertices, normals, tangents, texture coordinates, colours, faces,
        /// submeshes, inverse binding matrices) as an int32 count then the items; -1 for a null list.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            WriteList(writer, Vertices);
            WriteList(writer, Normals);
            WriteList(writer, Tangents);
            WriteList(writer, TextureCoordinates);
            WriteList(writer, Colors);
            WriteList(writer, Faces);
            WriteList(writer, SubMeshes);
            WriteList(writer, InverseBindingMatrices);
        }

        /// <summary>Reads what Write wrote, then recomputes the bounds.</summary>
        public void Read(IBinaryReader reader)
        {
            Vertices = ReadList<Float3>(reader);
            Normals = ReadList<Float3>(reader);
            Tangents = ReadList<Float3>(reader);
            TextureCoordinates = ReadList<Float2>(reader);
            Colors = ReadList<Color4F>(reader);
            Faces = ReadList<Int3>(reader);
            SubMeshes = ReadList<SubMesh>(reader);
            InverseBindingMatrices = ReadList<Matrix34>(reader);
            RecomputeBounds();
        }

        private static void WriteList<T>(IBinaryWriter writer, List<T> list) where T : IBinaryStreamSerializable
        {
            if (list == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(list.Count);
            foreach (var item in list)
                item.Write(writer);
        }

        private static List<T> ReadList<T>(IBinaryReader reader) where T : IBinaryStreamSerializable, new()
        {
            int count = reader.ReadInt32();
            if (count < 0)
                return null;
            var list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                var item = new T();
                item.Read(reader);
                list.Add(item);
            }
            return list;
        }
    }

    /// <summary>
    /// A run of a mesh's faces: FaceCount triangles starting at FirstFace.
    /// </summary>
    public struct SubMesh : IBinaryStreamSerializable
    {
        public int FirstFace;
        public int FaceCount;

        public void Write(IBinaryWriter writer)
        {
            writer.Write(FirstFace);
            writer.Write(FaceCount);
        }

        public void Read(IBinaryReader reader)
        {
            FirstFace = reader.ReadInt32();
            FaceCount = reader.ReadInt32();
        }
    }
}
