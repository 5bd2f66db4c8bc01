using Velletra.Base;
using Velletra.Base.Core;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using System.Collections.Generic;
using System.IO;
using System;
using Velletra.Base.Collections;
using System.Linq;
using Velletra.Holo.ImportProxy;

namespace Velletra.Holo
{
	/// <summary>
	/// Converter from a mesh model to an HOLO file.
	/// </summary>
	public class ConverterModelToHolo
	{
		Dictionary<string, TextureAssetHoloStreamComponent> textureStore = new Dictionary<string, TextureAssetHoloStreamComponent>();
		Dictionary<MaterialInfo, GenericMaterialAssetHoloStreamComponent> materialStore = new Dictionary<MaterialInfo, GenericMaterialAssetHoloStreamComponent>();
		
		private Func<string, Stream> contentResolver;

		/// <summary>
		/// Load and convert the given obj file given its filename on-disk.
		/// </summary>
		/// <param name="objFilename">Hardware path to load from.</param>
		/// <returns>HOLO representation of the given OBJ file.</returns>
		public HoloRoot ConvertObjFromFile(string objFilename, ImportSettings settings)
		{
			//Pull in materials first
			var filenameWithoutExtension = Path.GetFileNameWithoutExtension(objFilename);
			// The material library is expected next to the OBJ with the same base name, e.g.
			// "chair.obj" reads "chair.mtl".
			var filenameWithPath = Path.ChangeExtension(objFilename, ".mtl");
			var materials = ObjLoader.ReadMaterialsMTL(filenameWithPath);
			var model = ObjLoader.ReadMeshOBJ(objFilename, materials);

			if (model != null)
			{
				ConverterModelToHolo converter = new ConverterModelToHolo();
				// A fresh converter is used so its texture and material caches start empty for
				// this model. Dependent files resolve relative to the OBJ's own folder.
				return converter.ConvertModel(filenameWithoutExtension, model, settings, (depPath) => LoadDependentFilePath(depPath, objFilename));
			}

			return null;
		}

		/// <summary>
		/// Returns null rather than throwing when the file is missing or unreadable, so a missing
		/// texture only produces a warning.
		/// </summary>
		private static Stream LoadDependentFilePath(string depPath, string path)
		{
			try
			{
				if (Path.IsPathRooted(depPath)) //_Absolute_ texture reference in OBJ
					return File.Open(depPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				else //If we have a relative path, make it absolute from the OBJ's path and then load that
					return File.Open(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), depPath)), FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (FileNotFoundException)
			{
				DebugOutput.Warning("Obj-Dependent File '" + depPath + "' not found.");
				return null;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				DebugOutput.Warning(string.Format("Obj-Dependent File '{0}' not accessible: {1}.", depPath, ex));
				return null;
			}
		}

		/// <summary>
		/// Convert a Velletra model to its raw HOLO form.
		/// </summary>
		/// <returns>HOLO component tree representing the parsed model.</returns>
		public HoloRoot ConvertModel(string modelName, Model model, ImportSettings settings, Func<string, Stream> dependentFileResolver)
		{
			contentResolver = dependentFileResolver;

			foreach(var comp in model.Components)
			{
			}

			HoloRoot output = new HoloRoot();

			//Metadata for root
			var metadata = output.CreateNewRootComponent<RootMetadataHoloStreamComponent>();

			metadata.ObjectName = modelName;
			metadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry()
			{
				Key = "BuiltBy",
				Value = "Velletra.ConverterModelToHolo"
			});

			metadata.Metadata.Add(new MetadataHoloStreamComponent.MetadataEntry()
			{
				Key = "BuildDate",
				Value = DateTimeCache.UtcNow.ToString("o")
			});

			//Top node of tree is a translational-rotational transform that makes the model have a "Y is up" coordinate system
			var globalTransform = output.CreateNewRootComponent<TransformNodeHoloStreamComponent>();

			globalTransform.Name = "Root";
			// With YUp off the model is treated as Z-up and turned -90 degrees about X, which
			// carries +Z onto +Y.
			globalTransform.Transform = (settings.YUp ? Matrix34.Identity : Matrix34.RotationX(-(float)System.Math.PI / 2f));
			
			foreach (var meshElement in model.Components)
			{
				var geom = output.CreateNewRootComponent<GeometryAssetHoloStreamComponent>();
				geom.Mesh = meshElement.Mesh;
				
				//Flip faces so they are in clockwise order size-wise, for both correct orientation, and to make sure that when HOLOs are 'sided'
				//They will not reverse their left and right
				MeshOperator.FlipAllFaces(geom.Mesh);
				
				//Find or reuse the new material component.  Build a new material if we don't have it.
				GenericMaterialAssetHoloStreamComponent writeMaterial;
				// Materials are shared by key, so several meshes with the same MaterialInfo point
				// at a single material component.
				if (!materialStore.TryGetValue(meshElement.Material, out writeMaterial))
				{
					// Only the first mesh seen with a material decides the colors flag passed
					// here.
					writeMaterial = ConvertMaterial(output, meshElement.Material, geom.Mesh.HasColors);
					
					materialStore.Add(meshElement.Material, writeMaterial);
				}
				
				//Create a new object holo component under our root transform with the appropriate offset transforms
				var tree = output.CreateNewComponent<ObjectHoloStreamComponent>(globalTransform.ComponentId);
				tree.Name = meshElement.Name;
				tree.Geometry = geom.ComponentId;
				tree.Materials = new List<HoloComponentIdentifier>()
				{
					writeMaterial.ComponentId
				};
				
				tree.OffsetTransform = Matrix34.Identity; //We no longer correct to meters.  Keep at Identity.
			}
			

			return output;
		}
		
		/// <summary>
		/// Attempt to convert and return a material component to store the given MaterialInfo from the OBJ loaded stream.
		/// </summary>
		GenericMaterialAssetHoloStreamComponent ConvertMaterial(HoloRoot _holo, MaterialInfo m, bool meshesContainAO)
		{
			var mtl = _holo.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
			// A null or empty diffuse texture path stores the empty id under "MainTex", as every
			// other empty id slot does, so the save can write it.
			mtl.TextureParameters.Add("MainTex", FindOrBuildTexture(_holo, m.DiffuseTexture)?.ComponentId ?? HoloComponentIdentifier.Nothing);
			mtl.ColorParameters.Add("Color", m.Diffuse);
			
			mtl.Name = m.Name;
			
			if(m.ShaderOverride != null)
			{
				mtl.Shader = m.ShaderOverride;
			}
			
			return mtl;
		}
		
		/// <summary>
		/// Find the texture component already built for the given file, or build a new one.
		/// </summary>
		TextureAssetHoloStreamComponent FindOrBuildTexture(HoloRoot _holo, string texFilename)
		{
			if(string.IsNullOrEmpty(texFilename))
				return null;
			
			// Textures are cached by the exact path string, so two spellings of the same file
			// produce two components.
			if(!textureStore.TryGetValue(texFilename, out TextureAssetHoloStreamComponent output))
			{
				output = _holo.CreateNewRootComponent<TextureAssetHoloStreamComponent>();
				
				ConvertTexture(output, texFilename);
				
				textureStore.Add(texFilename, output);
			}
			
			return output;
		}
		
		void ConvertTexture(TextureAssetHoloStreamComponent tc, string texFilename)
		{
			// The using block disposes the stream on every exit path, including the early return
			// when the resolver found nothing.
			using (var stream = contentResolver.Invoke(texFilename))
			{
				if (stream == null)
				{
					DebugOutput.Warning("Failed to find file/source for texture '" + texFilename + "'.");
					return;
				}
				
				try
				{
					if (Path.GetExtension(texFilename).ToLowerInvariant() == ".jpg"
						|| Path.GetExtension(texFilename).ToLowerInvariant() == ".jpeg")
					{
						tc.ImageFormat = TextureAssetHoloStreamComponent.ImageHoloPartFormatType.Jpg;
					}
					else if (Path.GetExtension(texFilename).ToLowerInvariant() == ".png")
					{
						tc.ImageFormat = TextureAssetHoloStreamComponent.ImageHoloPartFormatType.Png;
					}
					else
					{
						// An unknown extension only warns; the bytes are still stored below with
						// ImageFormat left unchanged.
						DebugOutput.Warning("Cannot use textures of extension '" + Path.GetExtension(texFilename) + "'.");
					}
		
					// The whole stream is read in one call, so it must be seekable and report
					// Length; sizes above int.MaxValue will not fit.
					tc.ImageData = new BinaryReader(stream).ReadBytes((int) stream.Length);
				}
				catch (Exception ex)
				{
					DebugOutput.Warning("Failed to load texture at '" + texFilename + "': " + ex.ToString() + ".");
				}
			}
		}

		/// <summary>
		/// Tests whether or not the given filename contains colored OBJ vertices.
		/// </summary>
		/// <returns><c>true</c>, if OBJ has extra vertex components was testsed <c>false</c> otherwise.</returns>
		/// <param name="filename">Filename.</param>
		public static bool TestObjHasExtraVertexComponents(string filename)
		{
			try
			{
				using (var reader = new SimpleFormatReader
				{
					Groupers = new char[] { '"' },
					Delimiters = new char[] { '\t', '\r', '\n', ' ' }
				})
				{
					reader.OpenFile(filename);

					// Only the first "v" line is examined: the answer rests on whether it has more
					// than three values, e.g. "v 1 2 3 0.5 0.5 0.5" gives true.
					while (!reader.IsEOF)
					{
						var word = reader.ReadWord();
						if (word == "v")
						{
							int vertexValueCount = 0;
							while (!reader.IsEndOfLine)
							{
								reader.ReadWord();
								vertexValueCount++;
							}

							if (vertexValueCount > 3)
								return true;
							else
								return false;
						}

						reader.ReadToEndOfLine();
					}
				}

				return false;
			}
			catch (Exception)
			{
				// An unreadable or malformed file reports false instead of throwing.
				return false;
			}
		}
	}
}
