// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Reads the wire primitives written by VersionedBinaryWriter. The constructor reads the version
    /// header (a length-prefixed version string) and pushes it on FileVersion. Reads honour the span
    /// limits that SubspanBinaryReader installs: a read that would end past the innermost limit throws
    /// SubspanExceededException and consumes nothing. The stream is left open.
    /// </summary>
    public class VersionedBinaryReader : IBinaryReader
    {
        private readonly BinaryReader reader;
        private readonly Encoding encoding;
        // Installed span limits, innermost last; each end is already clipped to the enclosing one.
        private readonly List<KeyValuePair<SubspanBinaryReader, long>> limits = new List<KeyValuePair<SubspanBinaryReader, long>>();

        public VersionedBinaryReader(Stream stream)
            : this(stream, Encoding.UTF8)
        {
        }

        public VersionedBinaryReader(Stream stream, Encoding encoding)
        {
            this.encoding = encoding;
            reader = new BinaryReader(stream, encoding, true);
            string header = reader.ReadString();
            if (!Version.TryParse(header, out Version version))
            {
                throw new FormatException("Not a versioned stream: bad version header '" + header + "'.");
            }
            FileVersion.Push(version);
        }

        /// <summary>The versions in force; Peek() is the current one (the file's header version).</summary>
        public Stack<Version> FileVersion { get; } = new Stack<Version>();

        public Stream BaseStream => reader.BaseStream;

        public bool ReadBoolean()
        {
            CheckLimit(1);
            return reader.ReadBoolean();
        }

        public byte[] ReadBytes(int count)
        {
            CheckLimit(count);
            return reader.ReadBytes(count);
        }

        public ushort ReadUInt16()
        {
            CheckLimit(2);
            return reader.ReadUInt16();
        }

        public int ReadInt32()
        {
            CheckLimit(4);
            return reader.ReadInt32();
        }

        public float ReadSingle()
        {
            CheckLimit(4);
            return reader.ReadSingle();
        }

        public double ReadDouble()
        {
            CheckLimit(8);
            return reader.ReadDouble();
        }

        public string ReadString()
        {
            if (limits.Count == 0)
            {
                return reader.ReadString();
            }
            // Read the 7-bit length prefix byte by byte, then check the whole string fits before
            // taking its bytes; on a limit breach the position goes back to where the string began.
            long start = BaseStream.Position;
            int length = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (shift > 28)
                {
                    throw new FormatException("Bad 7-bit encoded string length.");
                }
                LimitOrRewind(1, start);
                byte b = reader.ReadByte();
                length |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    break;
                }
            }
            if (length < 0)
            {
                throw new FormatException("Bad string length " + length + ".");
            }
            LimitOrRewind(length, start);
            byte[] bytes = reader.ReadBytes(length);
            if (bytes.Length < length)
            {
                throw new EndOfStreamException();
            }
            return encoding.GetString(bytes);
        }

        public T Read<T>() where T : IBinaryStreamSerializable, new()
        {
            return BinaryStreamHelpers.Read<T>(this);
        }

        internal void PushLimit(SubspanBinaryReader owner, long end)
        {
            if (limits.Count > 0)
            {
                end = System.Math.Min(end, limits[limits.Count - 1].Value);
            }
            limits.Add(new KeyValuePair<SubspanBinaryReader, long>(owner, end));
        }

        /// <summary>Lifts the owner's limit, and any inner limit left behind by an exception.</summary>
        internal void RemoveLimit(SubspanBinaryReader owner)
        {
            int index = limits.FindLastIndex(e => e.Key == owner);
            if (index >= 0)
            {
                limits.RemoveRange(index, limits.Count - index);
            }
        }

        private void CheckLimit(long count)
        {
            if (limits.Count > 0)
            {
                LimitOrRewind(count, BaseStream.Position);
            }
        }

        private void LimitOrRewind(long count, long rewindTo)
        {
            long end = limits[limits.Count - 1].Value;
            long position = BaseStream.Position;
            if (position + count > end)
            {
                BaseStream.Position = rewindTo;
                throw new SubspanExceededException("Reading " + count + " byte(s) at " + position + " would pass the span end at " + end + ".");
            }
        }
    }
}
