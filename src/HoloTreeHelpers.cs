/*
 * Deep-copies any binary-serializable object by writing it to a memory stream at the current Holo
 * version and reading it back into a new instance.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.IO;
using System.Text;

namespace Velletra.Holo
{
    public static class HoloTreeHelpers
    {
        public static T CloneComponetUsingBinary<T>(this T cmp) where T : class, IBinaryStreamSerializable, new()
        {
            if (cmp == null) return null;
            var ms = new MemoryStream(); 
            var writer = new VersionedBinaryWriter(ms, HoloIO.HOLO_Current); 
            cmp.Write(writer); 
            // Rewinds so the reader starts at the first written byte.
            ms.Seek(0, SeekOrigin.Begin);
            var br = new VersionedBinaryReader(ms, Encoding.UTF8);
            var ret = new T();
            ret.Read(br);
            return ret;
        }
    }
}
