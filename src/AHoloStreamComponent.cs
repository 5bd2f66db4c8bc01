using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Velletra.Holo
{
    /// <summary>
    /// Base for scene parts stored as id, parent id, a 4-byte length, then tags and the part's own
    /// data; the length lets readers skip blocks they cannot fully parse.
    /// </summary>
    public abstract class AHoloStreamComponent : IHoloStreamComponent, IBinaryStreamSerializable
    {
        public HoloComponentIdentifier ComponentId { get; set; } = new HoloComponentIdentifier();
        public HoloComponentIdentifier ParentComponentId { get; set; } = HoloComponentIdentifier.Nothing;

        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public List<string> Tags { get; set; }
            = new List<string>();

        public abstract HoloTypeIdentifier ComponentTypeId { get; }
        public virtual int DependencyOrder => 0;

        [TypeConverter(typeof(CollectionStringConverter))]
        public abstract IEnumerable<HoloComponentIdentifier> Dependencies
        {
            get;
        }

        internal abstract void DoWrite(IBinaryWriter writer);
        internal abstract void DoRead(IBinaryReader reader);

        public void Write(IBinaryWriter writer)
        {
            writer.Write(ComponentId);
            writer.Write(ParentComponentId);

            // Remember where the length goes so it can be patched after the body is written, which
            // requires a seekable stream.
            long lengthPositionInStream = writer.BaseStream.Position;

            //Data will initially be written out with a place holder length here
            //this will then be updated once the entirity of the object is
            //written into the stream
            writer.Write(0);

            // Null tags are written as empty strings so every entry has a readable string.
            BinaryStreamHelpers.WriteList(Tags, writer, (s, w) => w.Write(s ?? ""));

            DoWrite(writer);

            //Store current position of the stream as the end position
            long endPositionInStream = writer.BaseStream.Position;

            //Seek to the length position
            writer.BaseStream.Seek(lengthPositionInStream, SeekOrigin.Begin);

            // Body size excludes the 4-byte length itself: length at 100, end at 164 gives 60.
            int lengthValue = (int)(endPositionInStream - lengthPositionInStream - 4); //-4 to subtract off the length int property
            writer.Write(lengthValue);

            //Seek to the end stream position
            writer.BaseStream.Seek(endPositionInStream, SeekOrigin.Begin);
        }

        public void Read(IBinaryReader reader)
        {
            ComponentId = reader.Read<HoloComponentIdentifier>();
            ParentComponentId = reader.Read<HoloComponentIdentifier>();

            //Read the length of the data from the stream
            int dataLength = reader.ReadInt32();

            long spanStart = reader.BaseStream.Position;
            // Bounds reads to dataLength bytes so reading beyond the block raises
            // SubspanExceededException.
            var span = new SubspanBinaryReader(reader, dataLength);

            // Data from before this version has no tag list, so Tags keeps its current value.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_TagChangesUpdated))
            {
                BinaryStreamHelpers.ReadList(out List<string> tags, reader, r => r.ReadString());
                Tags = tags ?? new List<string>();
            }

            //Allow components to read past what they are able to write out without an exception
            try
            {
                // A part whose reader expects more fields than older data holds stops at the block
                // end and keeps its defaults for the rest.
                DoRead(reader);
            }
            catch (SubspanExceededException) { }

            // Bytes consumed counted from the block start, tags included.
            int readDataLength = (int)(reader.BaseStream.Position - spanStart);

            //Check if more was read than the stored length
            //If so notify something wrong as a safeguard
            //Then seek to the end of the block using the stored length
            if (readDataLength > dataLength)
            {
                // Relative seek back to the exact block end so the next part still lines up before
                // the exception is raised.
                reader.BaseStream.Seek(spanStart + dataLength - reader.BaseStream.Position, SeekOrigin.Current);

                DebugOutput.Warning("Length read by known Holo Component type '" + GetType().Name + "' mismatch." +
                    " Expected length to be read '" + dataLength + "', actually read '" + readDataLength + "'." +
                    " Component will be reconstructed with default values.");

                throw new HoloComponentReadLengthMismatchException("Length read by known Holo Component type '" + GetType().Name + "' mismatch." +
                    " Expected length to be read '" + dataLength + "', actually read '" + readDataLength + "'." +
                    " Component will be reconstructed with default values.");
            }

            // Skips any trailing bytes this type does not read, such as fields added by newer
            // writers.
            span.SeekToEndOfSpan();
        }
    }
}
