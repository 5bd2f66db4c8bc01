using Velletra.Base.Core;
using Velletra.Base.Net;
using Velletra.Holo.HoloComponents;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Base.Collections;
using System.ComponentModel;

namespace Velletra.Holo
{
	/// <summary>
	/// Data describing camera position and the focus surface
	/// when placed in focus-indication mode.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FocusLocusData : ComponentData
	{
		/// <summary>
		/// Hologram-space focus position for the component we're describing the camera position for.
		/// </summary>
		public Float3 RelativeFocusPosition;
		
		/// <summary>
		/// Hologram-space camera position for when we represent this fixed Holo node as in focus.
		/// </summary>
		public Float3 RelativeCameraPos;

		public override object Clone()
		{
			return new FocusLocusData() { RelativeFocusPosition = this.RelativeFocusPosition, RelativeCameraPos = this.RelativeCameraPos };
		}

		/// <summary>
		/// Field order is the wire format: focus X, Y, Z then camera X, Y, Z as six singles. Read
		/// must consume them in the same order.
		/// </summary>
		public override void Write(IBinaryWriter writer)
		{
			writer.Write(RelativeFocusPosition.X);
			writer.Write(RelativeFocusPosition.Y);
			writer.Write(RelativeFocusPosition.Z);
			
			writer.Write(RelativeCameraPos.X);
			writer.Write(RelativeCameraPos.Y);
			writer.Write(RelativeCameraPos.Z);
		}

		public override void Read(IBinaryReader reader)
		{
			// C# evaluates arguments left to right, so the three ReadSingle calls fill X, Y and Z
			// in the order Write emitted them.
			RelativeFocusPosition = new Float3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			RelativeCameraPos = new Float3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}
	}
}
