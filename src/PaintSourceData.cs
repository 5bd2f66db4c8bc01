/*
 * Paint source payload holding a category string and an id string.
 */
using Velletra.Base.Net;
using System.ComponentModel;

namespace Velletra.Holo
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class PaintSourceData : ComponentData
    {
        public string PaintCategory = "";
        public string PaintId = "";

        public override object Clone()
        {
            return new PaintSourceData()
            {
                PaintCategory = this.PaintCategory,
                PaintId = PaintId
            };
        }

        public override void Write(IBinaryWriter writer)
        {
            // Null strings are written as empty strings, so a value that was null before writing
            // comes back as "" rather than null.
            writer.Write(PaintCategory ?? "");
            writer.Write(PaintId ?? "");
        }

        public override void Read(IBinaryReader reader)
        {
            // Read order matches Write: category first, then id.
            PaintCategory = reader.ReadString();
            PaintId = reader.ReadString();
        }
    }
}
