/*
 * Reads and writes holo files. A file is a sequence of records, each a HoloTypeIdentifier followed
 * by that component's own serialized data; the writer is given the save version, and the reader
 * exposes the file's version. Loading first checks the file version against the recognized list.
 * It then calls DoLoadNextHoloComponent repeatedly, which builds each component through
 * HoloIOTypesFactory, reads it, and links it under its parent node or as a root of the HoloRoot.
 * Files whose version HoloUpgrader flags are upgraded as a whole once all their components are
 * loaded. Saving walks the root depth-first and dependency-first, writing each component's type id
 * before its data so the loader can construct the right type.
 */
using Velletra.Base.Core;
using Velletra.Base.Math;
using Velletra.Base.ProcessSys;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Velletra.Holo
{
    /// <summary>
    /// The highest level class for saving and loading Holo.
    /// </summary>
    public static class HoloIO
    {
        /// <summary>
        /// .Holo format was defined on this date.
        /// </summary>
        public static Version HOLO_Initial => new Version("0.1");

        public static Version HOLO_CustomMaterialParameterAdditions => new Version("0.3.1");

        public static Version HOLO_MaterialTiling => new Version("0.6"); // added ability to tile materials

        public static Version HOLO_ObjectRenderingSettings => new Version("0.7");

        public static Version HOLO_UninvertedModelData => new Version("0.9");

        public static Version HOLO_MatrixAnimations => new Version("0.9.1");

        public static Version HOLO_LeftHandedConversion => new Version("0.9.2");

        public static Version HOLO_MaterialSpecularTransparency => new Version("0.11");

        public static Version HOLO_GlassMaterials => new Version("0.12");

        /// <summary>
        /// changes to grabbable components
        /// </summary>
        public static Version HOLO_GrabbableChanges => new Version("0.20");

        public static Version HOLO_TagChangesUpdated => new Version("0.26.2");

        /// <summary>
        /// changes to grabbable components
        /// </summary>
        public static Version HOLO_GrabbableObjectsCanGrabRoots => new Version("0.30");

        public static Version HOLO_AvatarComponents => new Version("0.33");

        public static Version HOLO_ActiveStatesOnTransforms => new Version("0.33.1");

        public static Version HOLO_SkyboxCanReferenceHdr => new Version("0.34");

        public static Version HOLO_SkyboxComponentsCombined => new Version("0.35");

        public static Version HOLO_TextureNamesAdded => new Version("0.35.2"); // add names to textures

        public static Version HOLO_AnimationClipLayerIndex => new Version("0.35.4");

        public static Version HOLO_UnlitMaterialFlags => new Version("0.38");

        public static Version HOLO_NoMoreBoundingBoxes => new Version("0.39");

        public static Version HOLO_TexturesUsage => new Version("0.40");

        public static Version HOLO_MaterialTextureHandlingUnification => new Version("0.41");

        public static Version HOLO_SnapPointHandling => new Version("0.45");

        public static Version HOLO_AddedProdeduralMeshes => new Version("0.46");

        public static Version HOLO_VelletraHoloSplit => new Version("2019.1");

        public static Version HOLO_SwitchTransforms => new Version("2020.1.0");

        public static Version HOLO_CustomMaterialScalarRanges => new Version("2020.2.4"); // added custom material scalar ranges

        public static Version HOLO_UserStreamSurfaceParameters => new Version("2020.3.2");

        public static Version HOLO_UserStreamSurfaceParametersWithBool => new Version("2020.3.3");

        public static Version HOLO_CuttingPlaneBorderAndLengthUnderreadAllowed => new Version("2020.4.0");

        public static Version HOLO_TextureFilter => new Version("2020.4.1");

        public static Version HOLO_GrabBehaviorChanges => new Version("2020.4.2");

        public static Version HOLO_LightUpdate => new Version("2020.4.3");

        public static Version HOLO_TextComponentSizes => new Version("2020.4.4");

        public static Version HOLO_TeleportSurfacesToSolidObjects => new Version("2020.4.5");

        /// <summary>
        /// From here the versions are public static fields rather than getters. Reassigning one
        /// changes what VersionRecognized accepts, and for the last one it also changes what
        /// HOLO_Current returns.
        /// </summary>
        public static Version HOLO_FacesXZYFlip = new Version("2020.4.6");

        public static Version HOLO_Urp = new Version("2021.3.0");

        public static Version HOLO_UrpUnlitShaderKeywords = new Version("2021.3.1");

        public static Version HOLO_UrpUnlitTransparencyVal = new Version("2021.3.2");

        public static Version HOLO_UrpMatPropUpdate = new Version("2021.3.3");

        public static Version HOLO_UrpGlassShaderKeywords = new Version("2021.3.4");

        public static Version HOLO_UrpGlassNormalMap = new Version("2021.3.5");

        public static Version HOLO_SkinnedMeshes = new Version("2021.4.0");

        public static Version HOLO_ParticleSystem = new Version("2022.4.12");

        public static Version HOLO_LightSpotAngle = new Version("2022.4.13");

        public static Version HOLO_LightEnable = new Version("2022.4.14");

        public static Version HOLO_Audio = new Version("2022.4.15");

        public static Version HOLO_HoloScriptV2_Split = new Version("2022.4.16");

        public static Version HOLO_ReflectionsResolution = new Version("2022.4.17");

        public static Version HOLO_ReflectionHhdrMode = new Version("2022.4.18");

        public static Version HOLO_ObjectsCanIgnoreRaycasts = new Version("2022.4.19");

        public static Version HOLO_LayeredMaterials = new Version("2023.0.0");

        public static Version HOLO_MeshesVersionUpWithSubMeshes = new Version("2023.0.1");

        public static Version HOLO_MaterialCustomKeywordParams = new Version("2023.0.2");

        public static Version HOLO_ExpandedTextureTypesEnum = new Version("2023.2.0");

        public static Version HOLO_ReflectionProbeUgrade = new Version("2023.2.1");

        public static Version HOLO_LostUrpUpdateVer = new Version("2023.2.2");

        public static Version HOLO_SpecularMapColorFix = new Version("2023.2.3");

        public static Version HOLO_SpatialAudioBool = new Version("2023.3.4");

        public static Version HOLO_VideoTextures = new Version("2023.3.5");

        public static Version HOLO_SingularGeometry = new Version("2023.3.8");

        public static Version HOLO_MSHWith16bitBones = new Version("2024.1.0");

        public static Version HOLO_BlendShapes = new Version("2024.1.2");

        public static Version HOLO_MSHWithOrientedTangents = new Version("2024.1.14");

        public static Version HOLO_MSHWithFloatTransformWeights = new Version("2024.2.1");

        /// <summary>
        /// Saving always uses this version. A new version needs its own entry, this getter pointed
        /// at it, and an entry in VersionRecognized's list; otherwise files saved at that version
        /// are rejected on load.
        /// </summary>
        public static Version HOLO_Current => HOLO_MSHWithFloatTransformWeights;

        /// <summary>
        /// The holo argument is not consulted, so every save uses the current version.
        /// </summary>
        static Version DecideSaveVersion(HoloRoot hr)
        {
            return HOLO_Current;
        }

        /// <summary>
        /// Matching uses exact Version.Equals against a list rebuilt on each call. A file at
        /// "2020.4.7" is rejected even though it falls between known entries, and so is anything
        /// newer than HOLO_Current. Because System.Version keeps unset parts as -1, "2020.1" does
        /// not equal "2020.1.0".
        /// </summary>
        static bool VersionRecognized(Version v)
        {
            return (new List<Version>(){
                HOLO_Initial,
                HOLO_CustomMaterialParameterAdditions,
                HOLO_MaterialTiling,
                HOLO_ObjectRenderingSettings,
                HOLO_UninvertedModelData,
                HOLO_MatrixAnimations,
                HOLO_LeftHandedConversion,
                HOLO_MaterialSpecularTransparency,
                HOLO_GlassMaterials,
                HOLO_GrabbableChanges,
                HOLO_TagChangesUpdated,
                HOLO_GrabbableObjectsCanGrabRoots,
                HOLO_AvatarComponents,
                HOLO_ActiveStatesOnTransforms,
                HOLO_SkyboxCanReferenceHdr,
                HOLO_SkyboxComponentsCombined,
                HOLO_TextureNamesAdded,
                HOLO_AnimationClipLayerIndex,
                HOLO_UnlitMaterialFlags,
                HOLO_NoMoreBoundingBoxes,
                HOLO_TexturesUsage,
                HOLO_MaterialTextureHandlingUnification,
                HOLO_SnapPointHandling,
                HOLO_AddedProdeduralMeshes,
                HOLO_VelletraHoloSplit,
                HOLO_SwitchTransforms,
                HOLO_CustomMaterialScalarRanges,
                HOLO_UserStreamSurfaceParameters,
                HOLO_UserStreamSurfaceParametersWithBool,
                HOLO_CuttingPlaneBorderAndLengthUnderreadAllowed,
                HOLO_TextureFilter,
                HOLO_GrabBehaviorChanges,
                HOLO_LightUpdate,
                HOLO_TextComponentSizes,
                HOLO_TeleportSurfacesToSolidObjects,
                HOLO_FacesXZYFlip,
                HOLO_Urp,
                HOLO_UrpUnlitShaderKeywords,
                HOLO_UrpUnlitTransparencyVal,
                HOLO_UrpMatPropUpdate,
                HOLO_UrpGlassShaderKeywords,
                HOLO_UrpGlassNormalMap,
                HOLO_SkinnedMeshes,
                HOLO_ParticleSystem,
                HOLO_LightSpotAngle,
                HOLO_LightEnable,
                HOLO_Audio,
                HOLO_HoloScriptV2_Split,
                HOLO_ReflectionsResolution,
                HOLO_ReflectionHhdrMode,
                HOLO_ObjectsCanIgnoreRaycasts,
                HOLO_LayeredMaterials,
                HOLO_MeshesVersionUpWithSubMeshes,
                HOLO_MaterialCustomKeywordParams,
                HOLO_ExpandedTextureTypesEnum,
                HOLO_ReflectionProbeUgrade,
                HOLO_LostUrpUpdateVer,
                HOLO_SpecularMapColorFix,
                HOLO_SpatialAudioBool,
                HOLO_VideoTextures,
                HOLO_SingularGeometry,
                HOLO_MSHWith16bitBones,
                HOLO_BlendShapes,
                HOLO_MSHWithOrientedTangents,
                HOLO_MSHWithFloatTransformWeights
            }).Any(version => version.Equals(v));
        }

        /// <summary>
        /// Load the holo from the given path.
        /// </summary>
        /// <param name="filename">the path to the content</param>
        public static HoloRoot LoadHolo(string filename, IProcessFeedback pf = null)
        {
            try
            {
                // The file is opened read-only with read sharing, and its full length becomes
                // streamLen.
                using (FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The progress feedback is handed on, so loads by path report progress too.
                    return LoadHolo(fileStream, fileStream.Length, pf);
                }
            }
            catch (IOException x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Load the whole holo from the given stream, upgrading it if its version requires it.
        /// </summary>
        /// <param name="inStream">the stream holding the content</param>
        /// <param name="streamLen">the number of bytes to read from the stream</param>
        public static HoloRoot LoadHolo(Stream inStream, long streamLen, IProcessFeedback pf = null)
        {
            // If pf or its Progress is null, the using statement receives null, which C# permits.
            // Otherwise the pushed step is disposed when the load returns or throws.
            using (pf?.Progress?.Push(new ProgressStep("Load Holo", "Parsing Holo File Content", new Span(0, 1))))
            {
                try
                {
                    HoloRoot root = new HoloRoot();
                    var reader = new VersionedBinaryReader(inStream, Encoding.UTF8);

                    Version readerVersion = reader.FileVersion.Peek();

                    if (!VersionRecognized(readerVersion))
                    {
                        throw new ApplicationException($"Failed to load Holo file: Version {readerVersion} not recognized. Application Holo Version capability is {HOLO_Current}.");
                    }
                    // Position is compared with streamLen directly, so streamLen acts as an
                    // absolute end position in the stream rather than a count measured from where
                    // reading starts.
                    while (inStream.Position < streamLen)
                    {
                        IHoloStreamComponent hsc = DoLoadNextHoloComponent(reader, root);
                        // Progress is updated before the null check; the null-conditional calls
                        // keep a null component from throwing here.
                        pf?.Progress?.UpdateCurrentStep(inStream.Position, streamLen, "Loading " + hsc?.GetType()?.Name);
                        if (hsc == null) { break; }
                    }
                    // The upgrade decision uses the version recorded in the loaded root metadata.
                    // It runs only after every component is in the root, because the upgrade works
                    // on the whole holo.
                    if (HoloUpgrader.RequiresFullHoloUpgrading(root.RootMetadata.ReadHoloVersion))
                    {
                        HoloUpgrader.ExecuteUpgrade(root);
                    }
                    return root;
                }
                catch (FormatException e)
                {
                    // Format and end-of-stream errors are logged and then rethrown. The
                    // ApplicationException for an unknown version passes up without being logged.
                    DebugOutput.Error("Format exception while loading a Holo: " + e);
                    throw e;
                }
                catch (EndOfStreamException e)
                {
                    DebugOutput.Error("Hit unexpected end-of-stream while reading Holo: " + e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Given a path to a Holo on the filesystem, load just the decompressed Metadata.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static RootMetadataHoloStreamComponent LoadHoloMetadata(string filename)
        {
            try
            {
                using (FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return LoadHoloMetadata(fileStream);
                }
            }
            catch (IOException x)
            {
                // Unlike LoadHolo, IO failures here are logged and reported as a null result
                // instead of being thrown.
                DebugOutput.Error("Failed to load Holo file: " + x.ToString());
                return null;
            }
        }

        /// <summary>
        /// Given a stream containing a Holo, load just the decompressed Metadata.
        /// </summary>
        /// <param name="inStream"></param>
        /// <returns></returns>
        public static RootMetadataHoloStreamComponent LoadHoloMetadata(Stream inStream)
        {
            try
            {
                HoloRoot root = new HoloRoot();
                var reader = new VersionedBinaryReader(inStream, Encoding.UTF8);

                Version readerVersion = reader.FileVersion.Peek();

                if (!VersionRecognized(readerVersion))
                {
                    DebugOutput.Error($"Failed to load Holo file: Version {readerVersion} not recognized.");
                    throw new ApplicationException($"Failed to load Holo file: Version {readerVersion} not recognized. Application Holo Version capability is {HOLO_Current}.");
                }
                // Only the first record is read, so this method depends on that record filling
                // root.RootMetadata.
                DoLoadNextHoloComponent(reader, root);
                // When an upgrade is needed, the rest of the file is loaded anyway, because the
                // upgrade runs over the whole root before the metadata is returned.
                if (HoloUpgrader.RequiresFullHoloUpgrading(root.RootMetadata.ReadHoloVersion))
                {
                    while (inStream.Position < inStream.Length)
                    {
                        IHoloStreamComponent hsc = DoLoadNextHoloComponent(reader, root);
                        if (hsc == null) { break; }
                    }
                    HoloUpgrader.ExecuteUpgrade(root);
                }
                return root.RootMetadata;
            }
            catch (FormatException e)
            {
                DebugOutput.Error("Format exception while loading a HoloMetadata: " + e);
                // Format and end-of-stream errors give null. The version ApplicationException
                // thrown above is not caught and reaches the caller.
                return null;
            }
            catch (EndOfStreamException e)
            {
                DebugOutput.Error("Hit unexpected end-of-stream while reading HoloMetadata: " + e);
                return null;
            }
        }

        /// <summary>
        /// Given a reader, parse the next block of data for the specific Holo type and insert the resulting component into the holo.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private static IHoloStreamComponent DoLoadNextHoloComponent(VersionedBinaryReader r, HoloRoot root)
        {
            // The type id is read first. The factory returns the registered type or, for unknown
            // ids, a BlindDataStreamComponent, so an unregistered record is still consumed
            // provided its data follows that class's layout.
            HoloTypeIdentifier tti = BinaryStreamHelpers.Read<HoloTypeIdentifier>(r);
            var component = HoloIOTypesFactory.ConstructComponent(tti);
            try
            {
                component.Read(r);
            }
            catch (EndOfStreamException x)
            {
                DebugOutput.Error($"EndOfStream while loading Holo '{root.RootMetadata?.ObjectName}', component type id '{tti}'.");
                // The error is rethrown with the holo name and type id added, and the original is
                // kept as the inner exception.
                throw new EndOfStreamException($"EndOfStream while loading Holo '{root.RootMetadata?.ObjectName}', component type id '{tti}': {x}", x);
            }
            catch (HoloComponentReadLengthMismatchException)
            {
                // On a length mismatch, the data that was read is dropped and a default component
                // of the same type takes its place. Copying both ids keeps it at the same position
                // in the node tree.
                var replacementComponent = HoloIOTypesFactory.ConstructComponent(tti);
                replacementComponent.ComponentId = component.ComponentId;
                replacementComponent.ParentComponentId = component.ParentComponentId;
                component = replacementComponent;
            }
            HoloNode holoNode = new HoloNode();
            holoNode.Component = component;
            root.InsertLoadedComponent(holoNode);
            HoloNode parent;
            // A node is attached under its parent only if that parent was already inserted. A
            // parent that appears later in the stream, or not at all, leaves this node among the
            // roots.
            if (root.NodesById.TryGetValue(component.ParentComponentId, out parent))
            {
                parent.Children.Add(holoNode);
            }
            else
            {
                root.Roots.Add(holoNode);
            }

            return component;
        }

        /// <summary>
        /// Incrementally load a holo from a stream.
        /// </summary>
        /// <param name="inStream"></param>
        /// <param name="newRoot"></param>
        /// <returns></returns>
        public static IEnumerable<IHoloStreamComponent> LoadHoloAsync(Stream inStream, HoloRoot newRoot, IProcessFeedback pf = null)
        {
            // As an iterator, nothing here runs until the caller first enumerates. That first step
            // pushes the progress step and checks the version, and an unrecognized version yields
            // a single null and then ends.
            using (pf?.Progress?.Push(new ProgressStep("Loading Stream", null)))
            {
                var r = new VersionedBinaryReader(inStream, Encoding.UTF8);
                if (!VersionRecognized(r.FileVersion.Peek()))
                {
                    DebugOutput.Error($"Failed to load Holo file: Version {r.FileVersion.Peek()} not recognized.");
                    yield return null;
                    yield break;
                }
                // Unlike LoadHolo, the upgrade decision here uses the file header version rather
                // than the loaded metadata.
                var requiresFullUpgrade = HoloUpgrader.RequiresFullHoloUpgrading(r.FileVersion.Peek());
                while (inStream.Position < inStream.Length)
                {
                    IHoloStreamComponent hsc = null;
                    // C# forbids yield return inside a try block that has a catch clause, so
                    // errors are recorded in this flag and reported after the try.
                    var bad = false;
                    try
                    {
                        hsc = DoLoadNextHoloComponent(r, newRoot);
                        pf?.Progress?.UpdateCurrentStep(inStream.Position, inStream.Length, "");
                    }
                    catch (IOException e)
                    {
                        pf?.Messages?.Error("IO Exception loading file: " + e);
                        inStream.Dispose();
                        bad = true;
                    }
                    catch (FormatException fe)
                    {
                        pf?.Messages?.Error("Format exception loading file: " + fe);
                        inStream.Dispose();
                        bad = true;
                    }

                    if(bad)
                    {
                        // A single null tells the caller that loading failed, and the enumeration
                        // then ends.
                        yield return null;
                        inStream.Dispose();
                        yield break;
                    }

                    // if the holo requires a full upgrade, don't stream content
                    if (!requiresFullUpgrade)
                        yield return hsc;
                }
                
                // With a full upgrade, nothing was yielded during the loop. After upgrading, every
                // node is yielded in the same depth- and dependency-first order that SaveHolo
                // uses.
                if (requiresFullUpgrade)
                {
                    HoloUpgrader.ExecuteUpgrade(newRoot);

                    var written = new Base.Collections.Set<HoloComponentIdentifier>();
                    foreach (HoloNode o in newRoot.EnumerateAllChildrenDepthAndDependencyFirst(written))
                    {
                        yield return o.Component;
                    }
                }
            }
            
            // This line runs only when the enumeration is drained; it sits outside the using
            // block, so a caller that stops early still owns the stream.
            inStream.Dispose();
        }

        /// <summary>
        /// Saves a holo to the path on the filesystem
        /// </summary>
        /// <param name="filename"></param>
        public static void SaveHolo(HoloRoot holo, string filename)
        {
            // An empty name is rejected along with null.
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException("filename");

            try
            {
                // The data goes to a temporary file first, so a failed save leaves any existing
                // file untouched. For "scene.holo", the temporary file is "scene.writing".
                var tempOutpath = Path.ChangeExtension(filename, "writing");
                using (FileStream os = File.Open(tempOutpath, FileMode.Create, FileAccess.Write))
                {
                    SaveHolo(holo, os);
                    os.Close();
                }
                if (File.Exists(filename))
                {
                    // For "scene.holo", the extension ".holo" becomes ".holo.bak", giving
                    // "scene.holo.bak".
                    var backupPath = Path.ChangeExtension(filename, Path.GetExtension(filename) + ".bak");
                    if (File.Exists(backupPath))
                    {
                        // Any older backup is deleted because File.Move throws when the
                        // destination already exists.
                        File.Delete(backupPath);
                    }
                    File.Move(filename, backupPath);
                    File.Move(tempOutpath, filename);
                }
                else
                {
                    File.Move(tempOutpath, filename);
                }
            }
            catch (IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves a holo to the stream given
        /// </summary>
        /// <param name="outStream"></param>
        public static void SaveHolo(HoloRoot holo, Stream outStream)
        {
            // The writer is created with the save version, which is always HOLO_Current.
            var writer = new VersionedBinaryWriter(outStream, Encoding.UTF8, DecideSaveVersion(holo));
            var written = new Base.Collections.Set<HoloComponentIdentifier>();
            var outline = holo.EnumerateAllChildrenDepthAndDependencyFirst(written);
            foreach (var node in outline)
            {
                if (node != null && node.Component != null)
                {
                    // The type id goes before the component data, which is the pair
                    // DoLoadNextHoloComponent reads back. Nodes without a component are skipped.
                    node.Component.ComponentTypeId.Write(writer);
                    node.Component.Write(writer);
                }
            }
            // The writer is flushed but the stream is left open; the caller owns outStream.
            writer.Flush();
        }
    }
}
