using System.Collections.Generic;
using Velletra.Base.Graphics;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
	/// <summary>
	/// A mesh asset that objects refer to as their geometry. The mesh may be null.
	/// </summary>
	public class GeometryAssetHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(12);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public Mesh Mesh { get; set; }

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Mesh = BinaryStreamHelpers.ReadAllowNull<Mesh>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.WriteAllowNull(writer, Mesh);
		}
	}
}
