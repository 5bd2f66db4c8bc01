// Part of the stand-in for the absent Velletra.Base library.
using System;
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Version queries on a reader. The version is the one in force on the VersionedBinaryReader the
    /// reader is. A reader that carries no version is treated as the newest format: PeekVersion gives
    /// null, VersionAtOrAbove true and VersionBelow false.
    /// </summary>
    public static class VersionedBinaryCommon
    {
        public static Version PeekVersion(IBinaryReader reader)
        {
            return (reader as VersionedBinaryReader)?.FileVersion.Peek();
        }

        public static bool VersionAtOrAbove(this IBinaryReader reader, Version version)
        {
            Version current = PeekVersion(reader);
            return current == null || current >= version;
        }

        public static bool VersionBelow(this IBinaryReader reader, Version version)
        {
            Version current = PeekVersion(reader);
            return current != null && current < version;
        }
    }
}
