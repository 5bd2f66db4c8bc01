/*
 * Marker payload with no fields. Its presence is the whole signal, so Write and Read move no
 * bytes.
 */
using Velletra.Base.Net;
using System.ComponentModel;

namespace Velletra.Holo
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class HideInArData : ComponentData
    {
        public override object Clone()
        {
            return new HideInArData();
        }

        public override void Write(IBinaryWriter writer)
        {
            
        }

        public override void Read(IBinaryReader reader)
        {
            
        }
    }
}
