/*
 * Fills the lookup that lets a holo file reader turn a type identifier found in a stream into a
 * component object. A single static method makes one RegisterComponent call per component kind.
 * Each call pairs an identifier with a ConstructorFactory whose first type argument is the shared
 * IHoloStreamComponent interface and whose second is the concrete class to build. Current classes
 * supply their own static identifier, while legacy identifiers from LegacyComponentIds are paired
 * with converter classes. The method has to run before holo files holding these components are
 * parsed, since these registrations are what allow them to be constructed.
 */
using Velletra.Base.Collections;
using Velletra.Holo.HoloComponents;
using Velletra.Holo.HoloComponentsLegacy;

namespace Velletra.Holo
{
    /// <summary>
    /// Static and field-free, so it keeps no state of its own; every registration is stored through
    /// HoloIOTypesFactory.
    /// </summary>
    public static class HoloComponentRegistration
    {
        // Registers component types with the holo file system,
        // allowing the parsing and construction of these component types
        // when seen in a holo file
        public static void InitializeFactories()
        {
            // The root metadata class exposes its identifier as rootMetadataTypeIdentifier rather
            // than typeIdentifier, so when adding or editing a registration check which static
            // member the class actually has.
            HoloIOTypesFactory.RegisterComponent(RootMetadataHoloStreamComponent.rootMetadataTypeIdentifier, new ConstructorFactory<IHoloStreamComponent, RootMetadataHoloStreamComponent>());
            // Each call must pair an identifier with the factory for the same class, e.g.
            // MetadataHoloStreamComponent.typeIdentifier with
            // ConstructorFactory<IHoloStreamComponent, MetadataHoloStreamComponent>. Pairing one
            // class's identifier with another class's factory would make the reader build the
            // wrong kind of component for that stream entry.
            HoloIOTypesFactory.RegisterComponent(MetadataHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, MetadataHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(TransformNodeHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, TransformNodeHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(SwitchTransformNodeStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, SwitchTransformNodeStreamComponent>());
            
            HoloIOTypesFactory.RegisterComponent(TextureAssetHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, TextureAssetHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(CubeTextureAssetHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, CubeTextureAssetHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(GeometryAssetHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, GeometryAssetHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(ProceduralGeometryAssetHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, ProceduralGeometryAssetHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(ObjectHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, ObjectHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(SkinnedObjectHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, SkinnedObjectHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(GenericMaterialAssetHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, GenericMaterialAssetHoloStreamComponent>());
            // Classes named with a HoloComponent suffix and those with HoloStreamComponent are
            // registered the same way, through a factory typed to IHoloStreamComponent, so the
            // suffix makes no difference to how they are read.
            HoloIOTypesFactory.RegisterComponent(GrabbableBehaviourHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, GrabbableBehaviourHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(SolidSurfaceHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, SolidSurfaceHoloComponent>());
            
            HoloIOTypesFactory.RegisterComponent(LightmapHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, LightmapHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(SkyboxUnifiedHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, SkyboxUnifiedHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(LightHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, LightHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(ReflectionProbeHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, ReflectionProbeHoloStreamComponent>());

            HoloIOTypesFactory.RegisterComponent(AnimationClipHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, AnimationClipHoloComponent>());

            HoloIOTypesFactory.RegisterComponent(AudioAssetHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, AudioAssetHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(CuttingPlaneHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, CuttingPlaneHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(ScriptHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, ScriptHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(EyeBehaviourHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, EyeBehaviourHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(UserStreamSurfaceHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, UserStreamSurfaceHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(PaintSourceBehaviourHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, PaintSourceBehaviourHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(TextObjectHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, TextObjectHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(SceneStateHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, SceneStateHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(ARTrackerBehaviourHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, ARTrackerBehaviourHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(ImpostorHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, ImpostorHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(CameraHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, CameraHoloStreamComponent>());
            HoloIOTypesFactory.RegisterComponent(VisibilityOverrideDisableARHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, VisibilityOverrideDisableARHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(FocusLocusHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, FocusLocusHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(ParticleHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, ParticleHoloComponent>());
            HoloIOTypesFactory.RegisterComponent(HumanoidAvatarRigHoloComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, HumanoidAvatarRigHoloComponent>());

            // Legacy components stream conversion
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyLit, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyLitToGenericMaterialAsset>());
            // Here the identifier comes from LegacyComponentIds rather than from the class being
            // built, so a stream entry tagged with an old id is handed to a converter class. For
            // example, an entry tagged LegacyStdSpec is constructed as
            // ConvertLegacyStdSpecToGenericMaterialAsset.
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyStdSpec, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyStdSpecToGenericMaterialAsset>());
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyStd, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyStdToGenericMaterialAsset>());
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyUnlit, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyUnlitToGenericMaterialAsset>());
            // Converter names do not always repeat the id in full: LegacyAlphaFromTexture maps to
            // ConvertLegacyAlphaFromTexToGenericMaterialAsset, so when tracing one of these ids,
            // search by the factory's second type argument.
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyAlphaFromTexture, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyAlphaFromTexToGenericMaterialAsset>());
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyGlass, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyGlassToGenericMaterialAsset>());
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyParticleUnlit, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyParticleUnlitToGenericMaterialAsset>());
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyUberUnlit, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyUberUnlitToGenericMaterialAsset>());
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyUberGlass, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyUberGlassToGenericMaterialAsset>());
            HoloIOTypesFactory.RegisterComponent(LegacyComponentIds.LegacyCustomMat, new ConstructorFactory<IHoloStreamComponent, ConvertLegacyCustomMatToGenericMaterialAsset>());
            // Unlike the converter lines above it, this call registers a current class under its
            // own typeIdentifier, so custom material records are built directly as
            // CustomMaterialRecordHoloStreamComponent rather than through a converter.
            HoloIOTypesFactory.RegisterComponent(CustomMaterialRecordHoloStreamComponent.typeIdentifier, new ConstructorFactory<IHoloStreamComponent, CustomMaterialRecordHoloStreamComponent>());
        }
    }
}
