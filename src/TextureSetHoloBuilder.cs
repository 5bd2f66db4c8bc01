using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Holo.HoloComponents;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Velletra.Holo
{
	//a class for building HoloRoots from TextureSets (arranged as spheres for easy avatar placement)
	public static class TextureSetHoloBuilder
	{
		/// <summary>
		/// With recurse set, files in subfolders are included too. Files of every type are passed
		/// on, and unsupported ones are skipped later.
		/// </summary>
		public static HoloRoot BuildFromDirectory(
			ITextureBuilder		 textureBuilder,
			string				path,
			bool				recurse)
		{
			return BuildFromFiles(textureBuilder, Directory.GetFiles(path, "*.*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly ) );
		}

		/// <summary>
		/// Needs at least one path, because paths[0] names the object. An empty array throws.
		/// </summary>
		public static HoloRoot BuildFromFiles(
			ITextureBuilder		 textureBuilder,
			params string[]		paths)
		{
			HoloRoot root = new HoloRoot();

			RootMetadataHoloStreamComponent meta = root.CreateNewRootComponent<RootMetadataHoloStreamComponent>();
			meta.ObjectName = "Texture Set [" + Path.GetFileNameWithoutExtension(paths[0]) + " " + (paths.Length > 1 ? $"and {paths.Length - 1} others" : "") + "]";
			meta.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("BuiltBy", typeof(TextureSetHoloBuilder).Name));
			meta.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("ImportOffsetDisabled", "true"));
			meta.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry("Optimized", "true"));

			IncludeTextures(textureBuilder, root, paths);

			var converter = new HandednessConversion();
			// Runs after all components are created, so the handedness conversion covers every
			// generated object.
			converter.ConvertFromRightToLeftHandedAndFixNegativeScales(root, new Dictionary<HoloComponentIdentifier, Pair<Matrix34, Matrix34>>());

			return root;
		}

		private static void IncludeTextures(
			ITextureBuilder textureBuilder,
			HoloRoot r,
			string[] files)
		{
			//creates a tower arrangement. can place multiple textures per 'stack'.
			const int numItemsToPlacePerStack = 5;
			
			const float additionalPlacementOffset = 0.05f;

			// Cubes are laid out in rows of five along X, and each new row is placed higher in Y.
			int stackNum = 0;
			// Counts files that produced no texture, so i - extraFilesSkipped is the position
			// among the placed items.
			int extraFilesSkipped = 0;

			var cube = new ProceduralBoxData();
			cube.Transform = Matrix34.Translation(0, 0, 0);
			cube.Size      = new Float3(0.2f, 0.2f, 0.2f);

			var rootT = r.CreateNewRootComponent<TransformNodeHoloStreamComponent>();
			rootT.Name = "Root";
			// Lifts the whole set slightly more than half a cube (0.11 against the 0.2 cube size),
			// so the bottom row sits above the origin.
			rootT.Transform = Matrix34.Translation(0, 0.11f, 0);

			for(int i = 0; i < files.Length; i++)
			{
				string imgPath = files[i];

				bool isTransparent;
				var id = textureBuilder.BuildTextureComponentFromFile(r, imgPath, out isTransparent);
				if(!id.IsValid())
				{
					extraFilesSkipped++;
					continue;
				}

				//                                      exclude the first file and any of the extraSkipped files from the current layer placed
				if((i - extraFilesSkipped) % numItemsToPlacePerStack == 0 && ((i - extraFilesSkipped) > 0))
					stackNum++;

				// Takes the texture from the id the builder returned, which is also right when a
				// duplicate filename reuses an existing texture.
				var img = r.FindNode(id).AsType<TextureAssetHoloStreamComponent>(); //we want the actual component rather than the id from the rather

				var matt = r.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
				matt.Name = Path.GetFileNameWithoutExtension(imgPath);
				matt.TextureParameters["MainTex"] = img.ComponentId;

				var ga = r.CreateNewRootComponent<GeometryAssetHoloStreamComponent>();
				// Each geometry asset gets its own box: the handedness conversion mirrors every
				// asset's mesh in place.
				ga.Mesh = ProceduralMeshCreator.GenerateBox(cube);

				var o = r.CreateNewComponent<ObjectHoloStreamComponent>(rootT);
				o.Name = Path.GetFileNameWithoutExtension(imgPath);
				o.Materials = new List<HoloComponentIdentifier>() { matt.ComponentId };
				o.Geometry = ga.ComponentId;

				int numInStack = (i - extraFilesSkipped) % numItemsToPlacePerStack; //how many are in the current stack?

				// Items are spaced 0.25 apart, the 0.2 cube plus a 0.05 gap. For example, the
				// third item of the second row sits at (0.5, 0.25, 0). The Y and Z axes are
				// negated.
				o.OffsetTransform = new Matrix34(Float3.XAxis, Float3.NegYAxis, Float3.NegZAxis, new Float3(0.2f * numInStack + additionalPlacementOffset * numInStack, 0.2f * stackNum + additionalPlacementOffset * stackNum, 0));

				var paintSource = r.CreateNewComponent<PaintSourceBehaviourHoloComponent>(o.ComponentId);
				paintSource.Data.PaintCategory = "Matte";
				paintSource.Data.PaintId = Path.GetFileNameWithoutExtension(imgPath);
			}
		}
	}
}
