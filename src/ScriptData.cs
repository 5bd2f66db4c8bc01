/*
 * Script payload holding the script text and an optional script version, which is stored as a
 * string.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System;
using System.ComponentModel;

namespace Velletra.Holo
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ScriptData : ComponentData
    {
        public string Script = "";
        public Version ScriptVersion;

        public override object Clone()
        {
            return new ScriptData()
            {
                Script = Script,
                ScriptVersion = ScriptVersion
            };
        }

        public override void Write(IBinaryWriter writer)
        {
            writer.Write(Script ?? "");
            // A missing version is written as an empty string, so that the reader can map it back
            // to null.
            writer.Write(ScriptVersion?.ToString() ?? "");
        }

        public override void Read(IBinaryReader reader)
        {
            Script = reader.ReadString();

            // Only streams at HOLO_HoloScriptV2_Split or later contain the version string. Older
            // streams hold the script text alone.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_HoloScriptV2_Split))
            {
                var vVersion = reader.ReadString();

                // An empty, whitespace or unparsable string such as "abc" gives a null version;
                // "1.2" parses to version 1.2.
                if (string.IsNullOrWhiteSpace(vVersion) || !Version.TryParse(vVersion, out ScriptVersion))
                    ScriptVersion = null;
                return;
            }
            // For older streams, the version is cleared rather than kept from any earlier value.
            ScriptVersion = null;

        }

        public override string ToString()
        {
            return $"Script: {Script}";
        }
    }
}
