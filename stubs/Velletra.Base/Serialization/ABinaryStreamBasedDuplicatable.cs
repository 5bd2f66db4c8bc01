// Part of the stand-in for the absent Velletra.Base library.
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Base of a self-typed binary-serializable type T; the subclass supplies Write and Read.
    /// </summary>
    public abstract class ABinaryStreamBasedDuplicatable<T> : IBinaryStreamSerializable
        where T : ABinaryStreamBasedDuplicatable<T>
    {
        public abstract void Write(IBinaryWriter writer);
        public abstract void Read(IBinaryReader reader);
    }
}
