/*
 * Holds a holo stream component whose type has no registered factory, keeping its payload as raw
 * bytes so it can be written back as it was read. Read takes the component id, the parent id, a
 * 32-bit length and that many bytes, and Write emits the same layout, so a load followed by a save
 * carries the data through without knowing what it means.
 */
using Velletra.Base.Core;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using System.Collections.Generic;

namespace Velletra.Holo
{
    public class BlindDataStreamComponent : ABinaryStreamBasedDuplicatable<BlindDataStreamComponent>, IHoloStreamComponent
    {
        #region HoloStreamComponent

        public HoloTypeIdentifier ComponentTypeId { get; set; }

        /// <summary>
        /// HoloIOTypesFactory sets this to the unregistered id it was asked for, so SaveHolo writes
        /// that same type id in front of the payload.
        /// </summary>
        public void SetComponentTypeId(HoloTypeIdentifier tti)
        {
            ComponentTypeId = tti;
        }

        #region Sticker
        [System.ComponentModel.Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public List<string> Tags { get; set; }
        #endregion

        #region HoloStreamComponent

        #region DependencyInfo

        /// <summary>
        /// A fixed order of 0 and null dependencies mean this component places no ordering
        /// constraint on others.
        /// </summary>
        public int DependencyOrder
        {
            get
            {
                return 0;
            }
        }

        public IEnumerable<HoloComponentIdentifier> Dependencies
        {
            get
            {
                return null; // none
            }
        }

        #endregion
        #endregion
        #region Serialization

        public override void Write(IBinaryWriter writer)
        {
            BinaryStreamHelpers.Write<HoloComponentIdentifier>(writer, ComponentId);
            // A null parent is written as HoloComponentIdentifier.Nothing, so Read always finds a
            // full identifier in this slot.
            BinaryStreamHelpers.Write<HoloComponentIdentifier>(writer, ParentComponentId ?? HoloComponentIdentifier.Nothing);
            if (blindBytes != null)
            {
                // The length prefix comes first. An empty array writes length 0 and no bytes, and
                // Read turns 0 back into null, so empty and null both reload as null.
                writer.Write(blindBytes.Length);
                writer.Write(blindBytes);
            }
            else
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// Null means there is no payload.
        /// </summary>
        public byte[] blindBytes;

        public override void Read(IBinaryReader reader)
        {
            ComponentId = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            ParentComponentId = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
            int len = reader.ReadInt32();
            // Zero or negative lengths consume nothing further from the stream.
            if (len > 0)
            {
                blindBytes = ReadBlindBytes(reader, len);
            }
            else
            {
                blindBytes = null;
            }
        }

        /// <summary>
        /// Lengths up to 81920 are read in one call. Longer payloads are read in chunks and joined:
        /// for example, len 200000 reads 81920, 81920 and then 36160 bytes.
        /// </summary>
        private static byte[] ReadBlindBytes(IBinaryReader reader, int len)
        {
            const int chunkSize = 81920;
            if (len <= chunkSize)
            {
                return reader.ReadBytes(len);
            }
            using (var buffer = new System.IO.MemoryStream())
            {
                int remaining = len;
                while (remaining > 0)
                {
                    int requested = System.Math.Min(remaining, chunkSize);
                    byte[] chunk = reader.ReadBytes(requested);
                    buffer.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                    // A chunk shorter than requested means the reader ran out of data, so the loop
                    // stops and returns the shorter array instead of asking for more.
                    if (chunk.Length < requested)
                    {
                        break;
                    }
                }
                return buffer.ToArray();
            }
        }

        #endregion
        #endregion

        #region UniversalObject

        /// <summary>
        /// The default constructor gives a fresh random guid, and Read overwrites it.
        /// </summary>
        public HoloComponentIdentifier ComponentId { get; set; } = new HoloComponentIdentifier();
        /// <summary>
        /// This empty-guid identifier reports false from IsValid.
        /// </summary>
        public HoloComponentIdentifier ParentComponentId { get; set; } = new HoloComponentIdentifier( System.Guid.Empty );

        #endregion
    }
}
