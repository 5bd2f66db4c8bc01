// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.IO;
using System.Text;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// A RawBinaryWriter that first writes a version header at the stream's current position: the
    /// version as a length-prefixed string (Version.ToString(), e.g. "2024.2.1"). VersionedBinaryReader
    /// reads it back.
    /// </summary>
    public class VersionedBinaryWriter : RawBinaryWriter
    {
        public VersionedBinaryWriter(Stream stream, Version version)
            : this(stream, Encoding.UTF8, version)
        {
        }

        public VersionedBinaryWriter(Stream stream, Encoding encoding, Version version)
            : base(stream, encoding)
        {
            Write(version.ToString());
        }
    }
}
