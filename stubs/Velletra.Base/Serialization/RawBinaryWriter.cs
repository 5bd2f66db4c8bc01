// Part of the stand-in for the absent Velletra.Base library.
using System.IO;
using System.Text;
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Writes the wire primitives as System.IO.BinaryWriter does (little-endian; strings with a
    /// 7-bit length prefix), with no header. The stream is left open.
    /// </summary>
    public class RawBinaryWriter : IBinaryWriter
    {
        private readonly BinaryWriter writer;

        public RawBinaryWriter(Stream stream, Encoding encoding)
        {
            writer = new BinaryWriter(stream, encoding, true);
        }

        public Stream BaseStream => writer.BaseStream;

        public void Write(bool value) => writer.Write(value);
        public void Write(byte[] value) => writer.Write(value);
        public void Write(ushort value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(double value) => writer.Write(value);
        public void Write(string value) => writer.Write(value);
        public void Write(IBinaryStreamSerializable value) => value.Write(this);

        public void Flush() => writer.Flush();
    }
}
