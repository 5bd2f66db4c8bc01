using System.Collections.Generic;
using Velletra.Base.Net;

namespace Velletra.Holo.HoloComponents
{
	#region CubeTextureAssetHoloStreamComponent
	/// <summary>
	/// A cube texture asset; this library carries no data for it.
	/// </summary>
	public class CubeTextureAssetHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(11);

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

	#region LightmapHoloStreamComponent
	/// <summary>
	/// A lightmap; this library carries no data for it.
	/// </summary>
	public class LightmapHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(16);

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

	#region SkyboxUnifiedHoloStreamComponent
	/// <summary>
	/// The scene's skybox; this library carries no data for it.
	/// </summary>
	public class SkyboxUnifiedHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(17);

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

	#region CameraHoloStreamComponent
	/// <summary>
	/// A camera; this library carries no data for it.
	/// </summary>
	public class CameraHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(18);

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
