/*
 * Grab payload holding a movement type, serialized as an int, with translation for older stream
 * layouts.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.ComponentModel;

namespace Velletra.Holo
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class GrabbableData : ComponentData
    {
        public MovementTypeEnum MoveType { get; set; } = MovementTypeEnum.Free;

        public override object Clone()
        {
            return new GrabbableData() { MoveType = this.MoveType };
        }

        public override void Write(IBinaryWriter writer)
        {
            writer.Write((int)MoveType);
        }

        public override void Read(IBinaryReader reader)
        {
            // This is the raw value, so old values can be remapped before the enum cast.
            int rawMoveType = reader.ReadInt32();
            // In streams older than HOLO_GrabBehaviorChanges, any value above None becomes Free;
            // for example, a stored 3 (Ignore) is read as Free.
            if (!reader.VersionAtOrAbove(HoloIO.HOLO_GrabBehaviorChanges))
            {
                 //modify to not hit ignore
                 if (rawMoveType > (int)MovementTypeEnum.None) rawMoveType = (int)MovementTypeEnum.Free;
            }
            MoveType = (MovementTypeEnum)rawMoveType;

            // Older streams carry an extra boolean after the move type. It must be consumed to
            // keep the stream aligned, but its value is discarded. Write never emits it.
            if (!reader.VersionAtOrAbove(HoloIO.HOLO_GrabBehaviorChanges))
            {
                reader.ReadBoolean(); //old PaintTransparency
            }
        }

        public enum MovementTypeEnum
        {
            Free = 0,
            DragOnGround = 1,
            None = 2,
            Ignore = 3,
            Held = 4,
        }
    }
}
