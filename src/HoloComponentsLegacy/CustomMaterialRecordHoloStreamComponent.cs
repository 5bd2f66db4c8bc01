using System.Collections.Generic;
using Velletra.Base.Net;

namespace Velletra.Holo.HoloComponentsLegacy
{
	#region CustomMaterialRecordHoloStreamComponent
	/// <summary>
	/// A custom material record; this library carries no data for it.
	/// </summary>
	public class CustomMaterialRecordHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(302);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{

		}

		internal override void DoWrite(IBinaryWriter writer)
		{

		}
	}
	#endregion
}
