// Part of the stand-in for the absent Velletra.Base library.
using System.IO;

namespace Velletra.Base.Net
{
    /// <summary>
    /// A type that writes itself to, and reads itself back from, a binary stream.
    /// </summary>
    public interface IBinaryStreamSerializable
    {
        void Write(IBinaryWriter writer);
        void Read(IBinaryReader reader);
    }

    /// <summary>
    /// The wire primitives for writing, over a seekable stream.
    /// </summary>
    public interface IBinaryWriter
    {
        Stream BaseStream { get; }
        void Write(bool value);
        /// <summary>Writes the raw bytes, with no length prefix.</summary>
        void Write(byte[] value);
        void Write(ushort value);
        void Write(int value);
        void Write(float value);
        void Write(double value);
        /// <summary>Writes a length-prefixed UTF-8 string, as System.IO.BinaryWriter does.</summary>
        void Write(string value);
        void Write(IBinaryStreamSerializable value);
    }

    /// <summary>
    /// The wire primitives for reading, over a seekable stream.
    /// </summary>
    public interface IBinaryReader
    {
        Stream BaseStream { get; }
        bool ReadBoolean();
        byte[] ReadBytes(int count);
        ushort ReadUInt16();
        int ReadInt32();
        float ReadSingle();
        double ReadDouble();
        string ReadString();
        T Read<T>() where T : IBinaryStreamSerializable, new();
    }
}
