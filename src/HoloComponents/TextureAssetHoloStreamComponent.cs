using System.Collections.Generic;
using Velletra.Base.Graphics.Image2D;
using Velletra.Base.Net;

namespace Velletra.Holo.HoloComponents
{
	/// <summary>
	/// An image asset that materials refer to: the encoded image bytes with their format, file
	/// name, availability and texture category, in that order on the wire.
	/// </summary>
	public class TextureAssetHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(10);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public enum ImageHoloPartFormatType
		{
			Png = 0,
			Jpg = 1,
		}

		public ImageHoloPartFormatType ImageFormat { get; set; } = ImageHoloPartFormatType.Png;

		/// <summary>
		/// The encoded file bytes; null is written as no bytes and reads back as an empty array.
		/// </summary>
		public byte[] ImageData { get; set; }

		public string ImageFileName { get; set; } = "";

		public bool TextureAvailable { get; set; } = true;

		public ImageTextureTypeEnum TextureCategory { get; set; } = ImageTextureTypeEnum.Unspecified;

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			ImageFormat = (ImageHoloPartFormatType)reader.ReadInt32();
			ImageData = reader.ReadBytes(reader.ReadInt32());
			ImageFileName = reader.ReadString();
			TextureAvailable = reader.ReadBoolean();
			TextureCategory = (ImageTextureTypeEnum)reader.ReadInt32();
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			writer.Write((int)ImageFormat);
			writer.Write(ImageData?.Length ?? 0);
			writer.Write(ImageData ?? new byte[0]);
			writer.Write(ImageFileName ?? "");
			writer.Write(TextureAvailable);
			writer.Write((int)TextureCategory);
		}
	}
}
