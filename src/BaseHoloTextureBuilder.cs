/*
 * Turns an image file into a texture component in a HoloRoot, or reuses a texture already in the
 * root with the same file name, and reports whether the image counts as transparent. PNG and JPEG
 * files are read fully into a new root component. The transparency answer is stored per file name
 * in a dictionary, so a later call that finds an existing texture can report it again.
 */
using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Graphics;
using Velletra.Base.Graphics.Image2D;
using Velletra.Holo.HoloComponents;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velletra.Holo
{
	public class BaseHoloTextureBuilder : ITextureBuilder
	{
		/// <summary>
		/// Keyed by filename, the same key that decides the reuse of an existing texture.
		/// </summary>
		protected Dictionary<string, bool> cachedTransparentyByImagePath = new Dictionary<string, bool>();

		public HoloComponentIdentifier BuildTextureComponentFromFile(
			HoloRoot		root,
			string			imagePath,
			out bool		isTransparent,
			bool			textureAvailable = true)
		{
			// Set first so every early return gives the caller a defined value.
			isTransparent = false;

			// A missing file returns Nothing, with isTransparent false.
			if(!File.Exists(imagePath))
				return HoloComponentIdentifier.Nothing;

			string imageFilename = Path.GetFileName(imagePath);

			// Matching uses the file name alone, so a/x.png and b/x.png share whichever texture
			// was built first.
			var existing = root.ComponentsOfType<TextureAssetHoloStreamComponent>()
			                   .FirstOrDefault(t => t.ImageFileName == imageFilename);

			if(existing != null)
			{
				// A matching texture with no cached entry, such as one this builder did not
				// create, is reported opaque.
				isTransparent = cachedTransparentyByImagePath.Lookup(imageFilename) ?? false;
				return existing.ComponentId;
			}

			// Lower-casing lets ".PNG" or ".Jpeg" reach the same cases.
			string extension = Path.GetExtension(imagePath).ToLowerInvariant();

			switch(extension)
			{
				case ".png":
				{
					var it = root.CreateNewRootComponent<TextureAssetHoloStreamComponent>();
					it.ImageFormat      = TextureAssetHoloStreamComponent.ImageHoloPartFormatType.Png;
					it.ImageData        = File.ReadAllBytes(imagePath);
					it.ImageFileName    = imageFilename;
					it.TextureAvailable = textureAvailable;
					it.TextureCategory  = ImageTextureTypeEnum.Unspecified;

					// Every PNG is treated as transparent and every JPEG as opaque; the pixels are
					// not inspected.
					isTransparent = true;
					// Set by index, so a name cached by an earlier build is overwritten, not added twice.
					cachedTransparentyByImagePath[imageFilename] = true;

					return it.ComponentId;
				}
				case ".jpg" :
				case ".jpeg":
				{
					var it = root.CreateNewRootComponent<TextureAssetHoloStreamComponent>();
					it.ImageFormat      = TextureAssetHoloStreamComponent.ImageHoloPartFormatType.Jpg;
					it.ImageData        = File.ReadAllBytes(imagePath);
					it.ImageFileName    = imageFilename;
					it.TextureAvailable = textureAvailable;
					it.TextureCategory  = ImageTextureTypeEnum.Unspecified;

					isTransparent = false;
					cachedTransparentyByImagePath[imageFilename] = false;

					return it.ComponentId;
				}
				default:
					// Any other extension creates nothing and adds no cache entry.
					DebugOutput.Warning($"Image format '{extension}' not supported. (yet).");
					return HoloComponentIdentifier.Nothing;
			}
		}
	}
}
