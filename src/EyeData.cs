/*
 * Eye settings payload: a flag for using the average eye position and a cutoff angle, which
 * defaults to 20.
 */
using Velletra.Base.Net;
using System.ComponentModel;

namespace Velletra.Holo
{
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class EyeData : ComponentData
    {
        public bool UseAverageEyePos = false;
        public float CutoffAngle = 20;

        public override object Clone()
        {
            return new EyeData()
            {
                CutoffAngle = this.CutoffAngle,
                UseAverageEyePos = this.UseAverageEyePos
            };
        }

        /// <summary>
        /// The field order here must match Read exactly: the boolean first, then the float.
        /// </summary>
        public override void Write(IBinaryWriter writer)
        {
            writer.Write(UseAverageEyePos);
            writer.Write(CutoffAngle);
        }

        public override void Read(IBinaryReader reader)
        {
            UseAverageEyePos = reader.ReadBoolean();
            CutoffAngle = reader.ReadSingle();
        }
    }
}
