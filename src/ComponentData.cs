/*
 * Base for component payloads that clone themselves and write and read their fields over a binary
 * stream.
 */
using System;
using Velletra.Base.Net;

namespace Velletra.Holo
{
    public abstract class ComponentData : ICloneable, IBinaryStreamSerializable
    {        
        public abstract object Clone();

        public abstract void Write(IBinaryWriter writer);
        public abstract void Read(IBinaryReader reader);
    }
}
