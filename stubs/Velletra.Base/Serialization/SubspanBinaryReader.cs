// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.IO;
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Bounds the reader it wraps to the next <c>length</c> bytes. From construction until
    /// SeekToEndOfSpan, reads on the wrapped reader that would pass the span end throw
    /// SubspanExceededException before consuming anything; spans nest. Only a VersionedBinaryReader
    /// can carry the limit: over any other IBinaryReader the span only seeks to its end.
    /// </summary>
    public class SubspanBinaryReader
    {
        private readonly IBinaryReader reader;
        private readonly long end;

        public SubspanBinaryReader(IBinaryReader reader, int length)
        {
            this.reader = reader;
            end = reader.BaseStream.Position + length;
            (reader as VersionedBinaryReader)?.PushLimit(this, end);
        }

        /// <summary>Lifts the limit and moves the stream to the span's end.</summary>
        public void SeekToEndOfSpan()
        {
            (reader as VersionedBinaryReader)?.RemoveLimit(this);
            reader.BaseStream.Seek(end, SeekOrigin.Begin);
        }
    }

    /// <summary>Thrown by a read that would pass the end of a SubspanBinaryReader's span.</summary>
    public class SubspanExceededException : Exception
    {
        public SubspanExceededException(string message) : base(message)
        {
        }
    }
}
