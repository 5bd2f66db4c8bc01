/*
 * Solid surface payload holding a surface scale and a teleport flag, with the flag read only from
 * newer streams.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.ComponentModel;

namespace Velletra.Holo
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class SolidSurfaceData : ComponentData
    {
        public float SurfaceScale = 1; //meters^2

        public bool TeleportingAllowed = true; //any teleportation targeting this surface is rejected if false

        public override object Clone()
        {
            return new SolidSurfaceData()
            {
                SurfaceScale = this.SurfaceScale,
                TeleportingAllowed = this.TeleportingAllowed
            };
        }

        public override void Write(IBinaryWriter writer)
        {
            // Write always emits both fields, which matches the newer layout that Read expects.
            writer.Write(SurfaceScale);
            writer.Write(TeleportingAllowed);
        }

        public override void Read(IBinaryReader reader)
        {
            SurfaceScale = reader.ReadSingle();

            // Streams older than HOLO_TeleportSurfacesToSolidObjects lack the flag. The field then
            // keeps its current value, which is true on a fresh instance.
            if(reader.VersionAtOrAbove(HoloIO.HOLO_TeleportSurfacesToSolidObjects))
            {
                TeleportingAllowed = reader.ReadBoolean();
            }
        }
    }
}
