/*
 * Holds the settings of one particle emitter as plain properties and moves them to and from a
 * binary stream. DoWrite emits the properties in one fixed sequence, and DoRead consumes them in
 * that same sequence. The two methods therefore form a positional format: they pass only values,
 * never property names, so any change to one method has to be mirrored at the same position in the
 * other. Properties that refer to other components hold HoloComponentIdentifier values, and
 * Dependencies gathers several of them together with the identifiers held by sub-emitters.
 * Property initializers give a newly constructed instance its starting values, and DoRead replaces
 * those for each property it reads.
 */
using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Holo.HoloComponents
{
    /// <summary>
    /// Overrides the type id, the dependency list and the DoRead/DoWrite pair of
    /// AHoloStreamComponent. No member of this class calls DoRead or DoWrite itself, so the timing
    /// of serialization is decided by callers outside this class.
    /// </summary>
    public class ParticleHoloComponent : AHoloStreamComponent
    {
        /// <summary>
        /// Shared type id for the class. ComponentTypeId below copies the value this static field
        /// holds at the moment each instance is constructed. Assigning a new value here later
        /// therefore affects only instances created afterwards.
        /// </summary>
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(330);
        /// <summary>
        /// Getter-only auto-property that is set once per instance from typeIdentifier and does not
        /// read the static field again.
        /// </summary>
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        /// <summary>
        /// Recomputed on every access. It builds an eight-element array of the material, trail
        /// material, light, mesh and shape-related identifiers, then passes the sub-emitters'
        /// SubEmitter identifiers to the And extension. Entries still set to
        /// HoloComponentIdentifier.Nothing stay in the array and are not filtered here. When
        /// subEmitters is null, the null-conditional makes the second argument null rather than an
        /// empty sequence.
        /// </summary>
        public override IEnumerable<HoloComponentIdentifier> Dependencies { get => new[] { Material, trailMaterial, light, mesh, shapeMesh, shapeTexture, shapeMeshRenderer, shapeSkinnedMeshRenderer }.And(subEmitters?.Select(se => se.SubEmitter)); }

        /// <summary>
        /// DoWrite substitutes an empty string when this is null, so the name position in the
        /// stream always holds a string.
        /// </summary>
        public string name { get; set; }
        public float systemDuration { get; set; } = 5f;
        /// <summary>
        /// Each curve initializer runs once per instance and creates its own ParticleMinMaxCurve,
        /// so two components never share a curve object through their defaults.
        /// </summary>
        public ParticleMinMaxCurve startDelay { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve startLifetime { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve startSpeed { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// Written as a flag just before the three per-axis size curves. All three curves are
        /// serialized whatever this flag holds.
        /// </summary>
        public bool startSize3D { get; set; }
        public ParticleMinMaxCurve startSizeX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve startSizeY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve startSizeZ { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve startRotation { get; set; } = new ParticleMinMaxCurve();
        public float flipRotation { get; set; }
        public ParticleMinMaxGradient startColor { get; set; } = new ParticleMinMaxGradient();
        public ParticleMinMaxCurve gravityModifier { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// Mode and selector values like this are kept as raw ints. They pass through DoRead and
        /// DoWrite without range checks, so any int found in the stream is stored as-is.
        /// </summary>
        public int simulationSpace { get; set; }
        /// <summary>
        /// Starts as Nothing. DoWrite also writes Nothing at this position when the property has
        /// been set to null.
        /// </summary>
        public HoloComponentIdentifier customSimulationSpace { get; set; } = HoloComponentIdentifier.Nothing;
        public float simulationSpeed { get; set; } = 1f;
        /// <summary>
        /// looping and prewarm are declared here but sit directly after systemDuration in the
        /// stream. Serialized order follows DoRead and DoWrite, not declaration order.
        /// </summary>
        public bool looping { get; set; }
        public bool prewarm { get; set; }
        /// <summary>
        /// Starts true on a new instance. In the stream it comes after scalingMode, not next to the
        /// other flags declared around it.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public bool unscaledTime { get; set; }
        public int scalingMode { get; set; }
        public int emitterVelocityMode { get; set; }
        public Float3 customVelocity { get; set; } = Float3.Origin;
        /// <summary>
        /// The 1000 applies only to an instance that has not been read. DoRead overwrites it with
        /// the stored int, including zero or negative values, because nothing here validates it.
        /// </summary>
        public int maxParticles { get; set; } = 1000;
        public int stopAction { get; set; }
        public int cullingMode { get; set; }
        public int ringBufferMode { get; set; }
        /// <summary>
        /// This range, like the later speed and emitter-speed ranges declared as Float2, starts at
        /// (0, 1) on a new instance.
        /// </summary>
        public Float2 ringBufferLoopRange { get; set; } = new Float2(0f, 1f);
        /// <summary>
        /// Writing is unconditional: the emission curves and bursts are emitted even when this flag
        /// is false. Disabling a module therefore never shortens the stream or changes the
        /// positions of later values.
        /// </summary>
        public bool emissionEnabled { get; set; } = true;
        public ParticleMinMaxCurve emissionRateOverTime { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve emissionRateOverDistance { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// Stored and restored as a plain int just ahead of the emissionBursts list. Its value is
        /// taken as given and is not computed from the list in this class.
        /// </summary>
        public int emissionBurstCount { get; set; }
        /// <summary>
        /// DoRead assigns the list that BinaryStreamHelpers.ReadList produces, replacing the one
        /// created by this initializer.
        /// </summary>
        public List<Burst> emissionBursts { get; set; } = new List<Burst>();
        /// <summary>
        /// Shape block: the selector and every geometric parameter after it are serialized whatever
        /// shape is selected, so values for unselected shapes still make the round trip.
        /// </summary>
        public bool shapeEnabled { get; set; } = true;
        public int shape { get; set; }
        public float angle { get; set; } = 25f;
        public float radius { get; set; } = 1f;
        public float radiusThickness { get; set; } = 1f;
        public float arc { get; set; } = 360f;
        public int arcMode { get; set; }
        public float arcSpread { get; set; }
        public float shapeLength { get; set; } = 5f;
        public float donutRadius { get; set; } = 0.2f;
        public int shapeMeshType { get; set; }
        public int shapeVertexMode { get; set; }
        public float shapeMeshEdgeSpread { get; set; }
        public float shapeMeshEdgeSpeed { get; set; } = 1f;
        /// <summary>
        /// shapeMesh, shapeMeshRenderer and shapeSkinnedMeshRenderer are all listed in
        /// Dependencies. Each one is written as Nothing when null.
        /// </summary>
        public HoloComponentIdentifier shapeMesh { get; set; } = HoloComponentIdentifier.Nothing;
        public HoloComponentIdentifier shapeMeshRenderer { get; set; } = HoloComponentIdentifier.Nothing;
        public HoloComponentIdentifier shapeSkinnedMeshRenderer { get; set; } = HoloComponentIdentifier.Nothing;
        public bool shapeSingleMaterial { get; set; }
        public int shapeMeshMaterialIndex { get; set; }
        public bool useMeshColors { get; set; }
        public float shapeNormalOffset { get; set; }
        /// <summary>
        /// These three sprite and texture identifiers follow the same null-to-Nothing substitution
        /// on write. shapeTexture also appears in Dependencies.
        /// </summary>
        public HoloComponentIdentifier shapeSprite { get; set; } = HoloComponentIdentifier.Nothing;
        public HoloComponentIdentifier shapeSpriteRenderer { get; set; } = HoloComponentIdentifier.Nothing;
        public HoloComponentIdentifier shapeTexture { get; set; } = HoloComponentIdentifier.Nothing;
        public Float3 shapePosition { get; set; } = new Float3(0f, 0f, 0f);
        public Float3 shapeRotation { get; set; } = new Float3(0f, 0f, 0f);
        /// <summary>
        /// Scale starts at (1, 1, 1) while position and rotation start at zero, so a fresh shape
        /// transform leaves geometry unchanged if these are applied as an ordinary scale, rotation
        /// and offset.
        /// </summary>
        public Float3 shapeScale { get; set; } = new Float3(1f, 1f, 1f);
        public bool alignToDirection { get; set; }
        public float randomizeDirection { get; set; }
        public float spherizeDirection { get; set; }
        public float randomizePosition { get; set; }
        /// <summary>
        /// In the stream, this flag leads its block. It is followed by the linear X/Y/Z curves,
        /// then velocityOverLifetimeSpace, then the orbital, offset, radial and speed-modifier
        /// curves.
        /// </summary>
        public bool velocityOverLifetimeEnabled { get; set; }
        public ParticleMinMaxCurve velocityOverLifetimeLinearX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeLinearY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeLinearZ { get; set; } = new ParticleMinMaxCurve();
        public int velocityOverLifetimeSpace { get; set; }
        public ParticleMinMaxCurve velocityOverLifetimeOrbitalX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeOrbitalY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeOrbitalZ { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeOffsetX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeOffsetY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeOffsetZ { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeRadial { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve velocityOverLifetimeSpeedModifier { get; set; } = new ParticleMinMaxCurve();
        public bool limitVelocityOverLifetimeEnabled { get; set; }
        /// <summary>
        /// The spelling Seperate appears in several property names. Renaming them changes the
        /// public surface of the class but not the stream, since only values are written.
        /// </summary>
        public bool limitVelocityOverLifetimeSeperateAxis { get; set; }
        public ParticleMinMaxCurve limitVelocityOverLifetimeSpeedX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve limitVelocityOverLifetimeSpeedY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve limitVelocityOverLifetimeSpeedZ { get; set; } = new ParticleMinMaxCurve();
        public float limitVelocityOverLifetimeDampen { get; set; }
        public ParticleMinMaxCurve limitVelocityOverLifetimeDrag { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// Both multiply flags start true. DoRead reads them in this order, after the dampen float
        /// and the drag curve.
        /// </summary>
        public bool limitVelocityOverLifetimeMultiplyBySize { get; set; } = true;
        public bool limitVelocityOverLifetimeMultiplyByVelocity { get; set; } = true;
        public bool inheritVelocityEnabled { get; set; }
        public int inheritVelocityMode { get; set; }
        /// <summary>
        /// Serialized after inheritVelocityEnabled and inheritVelocityMode, in declaration order.
        /// </summary>
        public ParticleMinMaxCurve inheritVelocityCurve { get; set; } = new ParticleMinMaxCurve();
        public bool lifetimeByEmitterSpeedEnabled { get; set; }
        public ParticleMinMaxCurve lifetimeByEmitterSpeedMultiplier { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// Written after the multiplier curve, closing the emitter-speed block.
        /// </summary>
        public Float2 lifetimeByEmitterSpeedRange { get; set; } = new Float2(0f, 1f);
        public bool forceOverLifetimeEnabled { get; set; }
        public ParticleMinMaxCurve forceOverLifetimeX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve forceOverLifetimeY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve forceOverLifetimeZ { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// In the stream this int follows the three force curves directly. forceOverLifetimeSpace
        /// is the last value of the force block.
        /// </summary>
        public int forceOverLifetimeSpace { get; set; }
        public bool forceOverLifetimeRandomize { get; set; }
        public bool colorOverLifetimeEnabled { get; set; }
        public ParticleMinMaxGradient colorOverLifetimeColor { get; set; } = new ParticleMinMaxGradient();
        public bool colorBySpeedEnabled { get; set; }
        public ParticleMinMaxGradient colorBySpeedColor { get; set; } = new ParticleMinMaxGradient();
        /// <summary>
        /// Range written immediately after the colorBySpeedColor gradient.
        /// </summary>
        public Float2 colorBySpeedRange { get; set; } = new Float2(0f, 1f);
        public bool sizeOverLifetimeEnabled { get; set; }
        public bool sizeOverLifetimeSeperateAxis { get; set; }
        /// <summary>
        /// The uniform size curve and the three per-axis curves are all written, whichever of them
        /// sizeOverLifetimeSeperateAxis selects.
        /// </summary>
        public ParticleMinMaxCurve sizeOverLifetimeSize { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve sizeOverLifetimeSizeX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve sizeOverLifetimeSizeY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve sizeOverLifetimeSizeZ { get; set; } = new ParticleMinMaxCurve();
        public bool sizeBySpeedEnabled { get; set; }
        public bool sizeBySpeedSeperateAxis { get; set; }
        public ParticleMinMaxCurve sizeBySpeedSize { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve sizeBySpeedSizeX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve sizeBySpeedSizeY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve sizeBySpeedSizeZ { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// Closes the size-by-speed block in the stream, after the uniform curve and the three
        /// per-axis curves.
        /// </summary>
        public Float2 sizeBySpeedRange { get; set; } = new Float2(0f, 1f);
        public bool rotationOverLifetimeEnabled { get; set; }
        public bool rotationOverLifetimeSeperateAxes { get; set; }
        /// <summary>
        /// The names here use rotationOverLife rather than rotationOverLifetime. As with the other
        /// properties, the names never reach the stream.
        /// </summary>
        public ParticleMinMaxCurve rotationOverLifeAngularVelocityX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve rotationOverLifeAngularVelocityY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve rotationOverLifeAngularVelocityZ { get; set; } = new ParticleMinMaxCurve();
        public bool rotationBySpeedEnabled { get; set; }
        public bool rotationBySpeedSeperateAxis { get; set; }
        public ParticleMinMaxCurve rotationBySpeedAngularVelocityX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve rotationBySpeedAngularVelocityY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve rotationBySpeedAngularVelocityZ { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// The last value of the rotation-by-speed block, read and written after the three
        /// angular-velocity curves.
        /// </summary>
        public Float2 rotationBySpeedRange { get; set; } = new Float2(0f, 1f);
        public bool externalForcesEnabled { get; set; }
        public ParticleMinMaxCurve externalForcesMultiplier { get; set; } = new ParticleMinMaxCurve();
        public int externalForcesInfluenceFilter { get; set; }
        /// <summary>
        /// In the stream this list sits between externalForcesInfluenceFilter and
        /// externalForcesInfluenceMask. Its own encoding is whatever BinaryStreamHelpers.ReadList
        /// and WriteList agree on.
        /// </summary>
        public List<ForceField> externalForcesFields { get; set; } = new List<ForceField>();
        public int externalForcesInfluenceMask { get; set; } = -1;
        public bool noiseEnabled { get; set; }
        public bool noiseSeperateAxes { get; set; }
        public ParticleMinMaxCurve noiseStrengthX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve noiseStrengthY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve noiseStrengthZ { get; set; } = new ParticleMinMaxCurve();
        public float noiseFrequency { get; set; } = 0.5f;
        public ParticleMinMaxCurve noiseScrollSpeed { get; set; } = new ParticleMinMaxCurve();
        public bool noiseDamping { get; set; } = true;
        /// <summary>
        /// The noise octave settings start at one octave, a 0.5 multiplier and a scale of 2. DoRead
        /// stores whatever ints and floats it finds without clamping them.
        /// </summary>
        public int noiseOctaves { get; set; } = 1;
        public float noiseOctaveMultiplier { get; set; } = 0.5f;
        public float noiseOctaveScale { get; set; } = 2f;
        public int noiseQuality { get; set; }
        public bool noiseRemap { get; set; }
        public ParticleMinMaxCurve noiseRemapX { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve noiseRemapY { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve noiseRemapZ { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve noisePositionAmount { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve noiseRotationAmount { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve noiseSizeAmount { get; set; } = new ParticleMinMaxCurve();
        public bool collisionEnabled { get; set; }
        public int collisionType { get; set; }
        public int collisionMode { get; set; }
        /// <summary>
        /// Dampen, bounce and lifetime-loss curves come right after collisionType and collisionMode
        /// in the stream.
        /// </summary>
        public ParticleMinMaxCurve collisionDampen { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve collisionBounce { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve collisionLifetimeLoss { get; set; } = new ParticleMinMaxCurve();
        public float collisionMinKillSpeed { get; set; }
        /// <summary>
        /// The kill-speed pair is written minimum first, then maximum. Nothing here checks that the
        /// minimum stays below the maximum.
        /// </summary>
        public float collisionMaxKillSpeed { get; set; } = 10000f;
        public int collisionQuality { get; set; }
        public int collidesWith { get; set; }
        /// <summary>
        /// Declared after collisionQuality, but serialized before it: the stream order is the kill
        /// speeds, this radius scale, collisionQuality, then collisionMaxShapes.
        /// </summary>
        public float collisionRadiusScale { get; set; } = 1f;
        public int collisionMaxShapes { get; set; } = 256;
        public bool collisionEnableDynamicCollider { get; set; } = true;
        public float colliderVoxelSize { get; set; } = 0.25f;
        public float colliderForce { get; set; }
        public bool colliderMultiplyByAngle { get; set; } = true;
        public bool colliderMultiplyBySpeed { get; set; }
        public bool colliderMultiplyBySize { get; set; }
        public bool sendCollisionMessages { get; set; }
        public bool triggerEnabled { get; set; }
        /// <summary>
        /// The four trigger reactions are ints, serialized in the order inside, outside, enter,
        /// exit. They are followed by the collider query mode and the radius scale.
        /// </summary>
        public int triggerInside { get; set; }
        public int triggerOutside { get; set; }
        public int triggerEnter { get; set; }
        public int triggerExit { get; set; }
        public int triggerColliderQueryMode { get; set; }
        public float triggerRadiusScale { get; set; } = 1f;
        public bool subEmittersEnabled { get; set; }
        /// <summary>
        /// Feeds Dependencies: each element's SubEmitter identifier is passed on after the eight
        /// fixed identifiers. Replacing this list therefore changes what Dependencies reports on
        /// its next access.
        /// </summary>
        public List<ParticleSubEmitter> subEmitters { get; set; } = new List<ParticleSubEmitter>();
        public bool textureSheetEnabled { get; set; }
        public int textureSheetMode { get; set; }
        /// <summary>
        /// Tile counts start at one in both directions. The stream stores them as a Float2 right
        /// after textureSheetMode.
        /// </summary>
        public Float2 textureSheetTiles { get; set; } = Float2.Ones;
        public int textureSheetAnimation { get; set; }
        public int textureSheetRowMode { get; set; }
        public int textureSheetRowIndex { get; set; }
        public int textureSheetTimeMode { get; set; }
        public ParticleMinMaxCurve textureSheetFrameOverTime { get; set; } = new ParticleMinMaxCurve();
        public Float2 textureSheetSpeedRange { get; set; } = new Float2(0f, 1f);
        /// <summary>
        /// The frame rate and cycle count start at 30 and 1. The start-frame curve is serialized
        /// between them.
        /// </summary>
        public float textureSheetFPS { get; set; } = 30f;
        public ParticleMinMaxCurve textureSheetStartFrame { get; set; } = new ParticleMinMaxCurve();
        public int textureSheetCycles { get; set; } = 1;
        public int textureSheetUVChannels { get; set; }
        public bool lightEnabled { get; set; }
        /// <summary>
        /// Listed in Dependencies and written as Nothing when null.
        /// </summary>
        public HoloComponentIdentifier light { get; set; } = HoloComponentIdentifier.Nothing;
        public float lightRatio { get; set; }
        public bool lightRandomDistribution { get; set; } = true;
        public bool lightUseParticleColor { get; set; } = true;
        public bool lightSizeAffectsRange { get; set; } = true;
        public bool lightAlphaAffectsIntensity { get; set; } = true;
        public ParticleMinMaxCurve lightRangeMulti { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxCurve lightIntensityMulti { get; set; } = new ParticleMinMaxCurve();
        /// <summary>
        /// Starts at 20. It is the final value of the light block in the stream.
        /// </summary>
        public int lightMaximumCount { get; set; } = 20;
        /// <summary>
        /// Of the properties whose names end in Enabled, only emissionEnabled, shapeEnabled and
        /// trailEnabled start true.
        /// </summary>
        public bool trailEnabled { get; set; } = true;
        public int trailMode { get; set; }
        public float trailRatio { get; set; } = 1f;
        public ParticleMinMaxCurve trailLifetime { get; set; } = new ParticleMinMaxCurve();
        public float trailMinVertexDistance { get; set; } = 0.2f;
        public bool trailWorldSpace { get; set; }
        public bool trailDieWithParticles { get; set; } = true;
        /// <summary>
        /// Stored as a raw int, starting at one. Nothing here checks the value against any limit.
        /// </summary>
        public int trailRibbonCount { get; set; } = 1;
        public bool trailSplitSubEmitterRibbons { get; set; }
        public bool trailAttachRibbonsToTransform { get; set; }
        public int trailTextureMode { get; set; }
        public bool trailSizeAffectsWidth { get; set; } = true;
        public bool trailSizeAffectsLifetime { get; set; }
        public bool trailInheritColor { get; set; } = true;
        /// <summary>
        /// The two trail gradients surround the width curve in the stream: colour over lifetime,
        /// width over trail, then colour over trail.
        /// </summary>
        public ParticleMinMaxGradient trailColorOverLifetime { get; set; } = new ParticleMinMaxGradient();
        public ParticleMinMaxCurve trailWidthOverTrail { get; set; } = new ParticleMinMaxCurve();
        public ParticleMinMaxGradient trailColorOverTrail { get; set; } = new ParticleMinMaxGradient();
        public bool trailGenerateLightingData { get; set; }
        public float trailShadowBias { get; set; } = 0.5f;
        /// <summary>
        /// A lone flag: no custom data values follow it in the stream.
        /// </summary>
        public bool customDataEnabled { get; set; }
        public bool renderEnabled { get; set; }
        public int renderMode { get; set; }
        public float normalDirection { get; set; } = 1f;
        /// <summary>
        /// mesh, Material and trailMaterial are all part of Dependencies. DoRead and DoWrite handle
        /// them in the order mesh, Material, trailMaterial.
        /// </summary>
        public HoloComponentIdentifier mesh { get; set; } = HoloComponentIdentifier.Nothing;
        public HoloComponentIdentifier Material { get; set; } = HoloComponentIdentifier.Nothing;
        public HoloComponentIdentifier trailMaterial { get; set; } = HoloComponentIdentifier.Nothing;
        public int sortMode { get; set; }
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        /// <summary>
        /// Minimum size starts at zero and maximum at 0.5. Both are stored as given, with no check
        /// that minimum does not exceed maximum.
        /// </summary>
        public float maxParticleSize { get; set; } = 0.5f;
        public int renderAlignment { get; set; }
        public Float3 flip { get; set; } = new Float3(0f, 0f, 0f);
        /// <summary>
        /// Starts true. It is written between the flip vector and allowRoll.
        /// </summary>
        public bool enableMeshGPUInstancing { get; set; } = true;
        public bool allowRoll { get; set; } = true;
        public Float3 pivot { get; set; } = new Float3(0f, 0f, 0f);
        public int masking { get; set; }
        public bool applyActiveColorSpace { get; set; } = true;
        public bool customVertexStreams { get; set; }
        public int castShadows { get; set; }
        public float shadowBias { get; set; }
        /// <summary>
        /// orderInLayer, lightProbes and reflectionProbes are the last three ints in the stream. A
        /// value appended after reflectionProbes in DoWrite has to be read after it in DoRead as
        /// well.
        /// </summary>
        public int orderInLayer { get; set; }
        public int lightProbes { get; set; }
        public int reflectionProbes { get; set; }

        /// <summary>
        /// Rebuilds the component by assigning properties one at a time, in the exact order DoWrite
        /// emits them. Every value is positional, so reading a value of the wrong type, or skipping
        /// one, shifts all later reads. No counts or ranges are checked here, and what happens on a
        /// short stream depends on the reader implementation.
        /// </summary>
        internal override void DoRead(IBinaryReader reader)
        {
            // The name is the first value in the stream.
            name = reader.ReadString();
            // systemDuration, looping and prewarm come directly after the name, ahead of the start
            // curves.
            systemDuration = reader.ReadSingle();
            looping = reader.ReadBoolean();
            prewarm = reader.ReadBoolean();
            // The start curves follow in the order delay, lifetime, speed, then the startSize3D
            // flag and the three size curves.
            startDelay = reader.Read<ParticleMinMaxCurve>();
            startLifetime = reader.Read<ParticleMinMaxCurve>();
            startSpeed = reader.Read<ParticleMinMaxCurve>();
            startSize3D = reader.ReadBoolean();
            startSizeX = reader.Read<ParticleMinMaxCurve>();
            startSizeY = reader.Read<ParticleMinMaxCurve>();
            startSizeZ = reader.Read<ParticleMinMaxCurve>();
            startRotation = reader.Read<ParticleMinMaxCurve>();
            flipRotation = reader.ReadSingle();
            // The colour gradient sits between flipRotation and gravityModifier.
            startColor = reader.Read<ParticleMinMaxGradient>();
            gravityModifier = reader.Read<ParticleMinMaxCurve>();
            simulationSpace = reader.ReadInt32();
            // Whatever identifier is read replaces the Nothing default, including Nothing itself
            // if that is what was written for a null value.
            customSimulationSpace = reader.Read<HoloComponentIdentifier>();
            simulationSpeed = reader.ReadSingle();
            unscaledTime = reader.ReadBoolean();
            scalingMode = reader.ReadInt32();
            // Read after scalingMode, matching where DoWrite places it.
            playOnAwake = reader.ReadBoolean();
            emitterVelocityMode = reader.ReadInt32();
            customVelocity = reader.Read<Float3>();
            maxParticles = reader.ReadInt32();
            stopAction = reader.ReadInt32();
            cullingMode = reader.ReadInt32();
            ringBufferMode = reader.ReadInt32();
            // The ring-buffer range closes the main block. The emission settings start with the
            // next read.
            ringBufferLoopRange = reader.Read<Float2>();
            emissionEnabled = reader.ReadBoolean();
            emissionRateOverTime = reader.Read<ParticleMinMaxCurve>();
            emissionRateOverDistance = reader.Read<ParticleMinMaxCurve>();
            // Read as a standalone int immediately before the burst list.
            emissionBurstCount = reader.ReadInt32();
            // The out variable declared here has the same name as the property, so inside this
            // method the bare name refers to the local. The next line needs this. to store the
            // list in the property.
            BinaryStreamHelpers.ReadList(out List<Burst> emissionBursts, reader);
            this.emissionBursts = emissionBursts;
            shapeEnabled = reader.ReadBoolean();
            shape = reader.ReadInt32();
            angle = reader.ReadSingle();
            radius = reader.ReadSingle();
            radiusThickness = reader.ReadSingle();
            arc = reader.ReadSingle();
            arcMode = reader.ReadInt32();
            arcSpread = reader.ReadSingle();
            shapeLength = reader.ReadSingle();
            donutRadius = reader.ReadSingle();
            shapeMeshType = reader.ReadInt32();
            shapeVertexMode = reader.ReadInt32();
            shapeMeshEdgeSpread = reader.ReadSingle();
            shapeMeshEdgeSpeed = reader.ReadSingle();
            // The three shape identifiers are read in the order mesh, renderer, skinned renderer,
            // matching DoWrite.
            shapeMesh = reader.Read<HoloComponentIdentifier>();
            shapeMeshRenderer = reader.Read<HoloComponentIdentifier>();
            shapeSkinnedMeshRenderer = reader.Read<HoloComponentIdentifier>();
            shapeSingleMaterial = reader.ReadBoolean();
            shapeMeshMaterialIndex = reader.ReadInt32();
            useMeshColors = reader.ReadBoolean();
            shapeNormalOffset = reader.ReadSingle();
            // The sprite, sprite renderer and texture identifiers come after the normal offset.
            // The position, rotation and scale vectors follow them.
            shapeSprite = reader.Read<HoloComponentIdentifier>();
            shapeSpriteRenderer = reader.Read<HoloComponentIdentifier>();
            shapeTexture = reader.Read<HoloComponentIdentifier>();
            shapePosition = reader.Read<Float3>();
            shapeRotation = reader.Read<Float3>();
            shapeScale = reader.Read<Float3>();
            alignToDirection = reader.ReadBoolean();
            randomizeDirection = reader.ReadSingle();
            spherizeDirection = reader.ReadSingle();
            randomizePosition = reader.ReadSingle();
            // The velocity block starts with its flag. velocityOverLifetimeSpace sits between the
            // linear and orbital curves.
            velocityOverLifetimeEnabled = reader.ReadBoolean();
            velocityOverLifetimeLinearX = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeLinearY = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeLinearZ = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeSpace = reader.ReadInt32();
            velocityOverLifetimeOrbitalX = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeOrbitalY = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeOrbitalZ = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeOffsetX = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeOffsetY = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeOffsetZ = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeRadial = reader.Read<ParticleMinMaxCurve>();
            velocityOverLifetimeSpeedModifier = reader.Read<ParticleMinMaxCurve>();
            limitVelocityOverLifetimeEnabled = reader.ReadBoolean();
            limitVelocityOverLifetimeSeperateAxis = reader.ReadBoolean();
            // All three per-axis speed limits are read whether or not the separate-axis flag is
            // set.
            limitVelocityOverLifetimeSpeedX = reader.Read<ParticleMinMaxCurve>();
            limitVelocityOverLifetimeSpeedY = reader.Read<ParticleMinMaxCurve>();
            limitVelocityOverLifetimeSpeedZ = reader.Read<ParticleMinMaxCurve>();
            limitVelocityOverLifetimeDampen = reader.ReadSingle();
            limitVelocityOverLifetimeDrag = reader.Read<ParticleMinMaxCurve>();
            limitVelocityOverLifetimeMultiplyBySize = reader.ReadBoolean();
            limitVelocityOverLifetimeMultiplyByVelocity = reader.ReadBoolean();
            // The inherit-velocity mode and curve follow the limit-velocity block's two multiply
            // flags.
            inheritVelocityEnabled = reader.ReadBoolean();
            inheritVelocityMode = reader.ReadInt32();
            inheritVelocityCurve = reader.Read<ParticleMinMaxCurve>();
            lifetimeByEmitterSpeedEnabled = reader.ReadBoolean();
            lifetimeByEmitterSpeedMultiplier = reader.Read<ParticleMinMaxCurve>();
            lifetimeByEmitterSpeedRange = reader.Read<Float2>();
            // The force block ends with forceOverLifetimeSpace. The colour flags follow it
            // directly.
            forceOverLifetimeEnabled = reader.ReadBoolean();
            forceOverLifetimeX = reader.Read<ParticleMinMaxCurve>();
            forceOverLifetimeY = reader.Read<ParticleMinMaxCurve>();
            forceOverLifetimeZ = reader.Read<ParticleMinMaxCurve>();
            forceOverLifetimeSpace = reader.ReadInt32();
            colorOverLifetimeEnabled = reader.ReadBoolean();
            colorOverLifetimeColor = reader.Read<ParticleMinMaxGradient>();
            colorBySpeedEnabled = reader.ReadBoolean();
            colorBySpeedColor = reader.Read<ParticleMinMaxGradient>();
            colorBySpeedRange = reader.Read<Float2>();
            sizeOverLifetimeEnabled = reader.ReadBoolean();
            sizeOverLifetimeSeperateAxis = reader.ReadBoolean();
            // The uniform size curve is read before the per-axis curves, in both the lifetime and
            // the speed blocks.
            sizeOverLifetimeSize = reader.Read<ParticleMinMaxCurve>();
            sizeOverLifetimeSizeX = reader.Read<ParticleMinMaxCurve>();
            sizeOverLifetimeSizeY = reader.Read<ParticleMinMaxCurve>();
            sizeOverLifetimeSizeZ = reader.Read<ParticleMinMaxCurve>();
            sizeBySpeedEnabled = reader.ReadBoolean();
            sizeBySpeedSeperateAxis = reader.ReadBoolean();
            sizeBySpeedSize = reader.Read<ParticleMinMaxCurve>();
            sizeBySpeedSizeX = reader.Read<ParticleMinMaxCurve>();
            sizeBySpeedSizeY = reader.Read<ParticleMinMaxCurve>();
            sizeBySpeedSizeZ = reader.Read<ParticleMinMaxCurve>();
            sizeBySpeedRange = reader.Read<Float2>();
            rotationOverLifetimeEnabled = reader.ReadBoolean();
            rotationOverLifetimeSeperateAxes = reader.ReadBoolean();
            // Angular-velocity curves are read X, Y, Z after the enabled and separate-axes flags,
            // and the rotation-by-speed block repeats the same pattern.
            rotationOverLifeAngularVelocityX = reader.Read<ParticleMinMaxCurve>();
            rotationOverLifeAngularVelocityY = reader.Read<ParticleMinMaxCurve>();
            rotationOverLifeAngularVelocityZ = reader.Read<ParticleMinMaxCurve>();
            rotationBySpeedEnabled = reader.ReadBoolean();
            rotationBySpeedSeperateAxis = reader.ReadBoolean();
            rotationBySpeedAngularVelocityX = reader.Read<ParticleMinMaxCurve>();
            rotationBySpeedAngularVelocityY = reader.Read<ParticleMinMaxCurve>();
            rotationBySpeedAngularVelocityZ = reader.Read<ParticleMinMaxCurve>();
            rotationBySpeedRange = reader.Read<Float2>();
            externalForcesEnabled = reader.ReadBoolean();
            externalForcesMultiplier = reader.Read<ParticleMinMaxCurve>();
            externalForcesInfluenceFilter = reader.ReadInt32();
            // Same out-local pattern as emissionBursts. The list is read between the influence
            // filter and the influence mask.
            BinaryStreamHelpers.ReadList(out List<ForceField> externalForcesFields, reader);
            this.externalForcesFields = externalForcesFields;
            externalForcesInfluenceMask = reader.ReadInt32();
            noiseEnabled = reader.ReadBoolean();
            noiseSeperateAxes = reader.ReadBoolean();
            // The noise block reads its flag, the separate-axes flag, three strength curves, then
            // frequency and scroll speed, before the octave settings.
            noiseStrengthX = reader.Read<ParticleMinMaxCurve>();
            noiseStrengthY = reader.Read<ParticleMinMaxCurve>();
            noiseStrengthZ = reader.Read<ParticleMinMaxCurve>();
            noiseFrequency = reader.ReadSingle();
            noiseScrollSpeed = reader.Read<ParticleMinMaxCurve>();
            noiseDamping = reader.ReadBoolean();
            noiseOctaves = reader.ReadInt32();
            noiseOctaveMultiplier = reader.ReadSingle();
            noiseOctaveScale = reader.ReadSingle();
            noiseQuality = reader.ReadInt32();
            noiseRemap = reader.ReadBoolean();
            // The remap curves follow the noiseRemap flag. The position, rotation and size amount
            // curves close the noise block.
            noiseRemapX = reader.Read<ParticleMinMaxCurve>();
            noiseRemapY = reader.Read<ParticleMinMaxCurve>();
            noiseRemapZ = reader.Read<ParticleMinMaxCurve>();
            noisePositionAmount = reader.Read<ParticleMinMaxCurve>();
            noiseRotationAmount = reader.Read<ParticleMinMaxCurve>();
            noiseSizeAmount = reader.Read<ParticleMinMaxCurve>();
            // The collision block starts with its flag, then type and mode ints, then the three
            // collision curves.
            collisionEnabled = reader.ReadBoolean();
            collisionType = reader.ReadInt32();
            collisionMode = reader.ReadInt32();
            collisionDampen = reader.Read<ParticleMinMaxCurve>();
            collisionBounce = reader.Read<ParticleMinMaxCurve>();
            collisionLifetimeLoss = reader.Read<ParticleMinMaxCurve>();
            collisionMinKillSpeed = reader.ReadSingle();
            collisionMaxKillSpeed = reader.ReadSingle();
            // Read before collisionQuality and collisionMaxShapes, which differs from the
            // declaration order. DoWrite uses the same order.
            collisionRadiusScale = reader.ReadSingle();
            collisionQuality = reader.ReadInt32();
            collisionMaxShapes = reader.ReadInt32();
            collisionEnableDynamicCollider = reader.ReadBoolean();
            // The voxel size, force and three multiply flags continue the collision block.
            // sendCollisionMessages ends it.
            colliderVoxelSize = reader.ReadSingle();
            colliderForce = reader.ReadSingle();
            colliderMultiplyByAngle = reader.ReadBoolean();
            colliderMultiplyBySpeed = reader.ReadBoolean();
            colliderMultiplyBySize = reader.ReadBoolean();
            sendCollisionMessages = reader.ReadBoolean();
            triggerEnabled = reader.ReadBoolean();
            // The four trigger ints are read in the same inside, outside, enter, exit order they
            // are written.
            triggerInside = reader.ReadInt32();
            triggerOutside = reader.ReadInt32();
            triggerEnter = reader.ReadInt32();
            triggerExit = reader.ReadInt32();
            triggerColliderQueryMode = reader.ReadInt32();
            triggerRadiusScale = reader.ReadSingle();
            subEmittersEnabled = reader.ReadBoolean();
            // After the next assignment, Dependencies reflects the sub-emitter identifiers just
            // read.
            BinaryStreamHelpers.ReadList(out List<ParticleSubEmitter> subEmitters, reader);
            this.subEmitters = subEmitters;
            textureSheetEnabled = reader.ReadBoolean();
            textureSheetMode = reader.ReadInt32();
            // The tiles are read as a Float2 between the sheet mode and the animation int.
            textureSheetTiles = reader.Read<Float2>();
            textureSheetAnimation = reader.ReadInt32();
            textureSheetRowMode = reader.ReadInt32();
            textureSheetRowIndex = reader.ReadInt32();
            textureSheetTimeMode = reader.ReadInt32();
            textureSheetFrameOverTime = reader.Read<ParticleMinMaxCurve>();
            textureSheetSpeedRange = reader.Read<Float2>();
            // The frames-per-second float sits between the speed range and the start-frame curve.
            textureSheetFPS = reader.ReadSingle();
            textureSheetStartFrame = reader.Read<ParticleMinMaxCurve>();
            textureSheetCycles = reader.ReadInt32();
            textureSheetUVChannels = reader.ReadInt32();
            lightEnabled = reader.ReadBoolean();
            // The light identifier is read right after lightEnabled, before the ratio and
            // distribution flags.
            light = reader.Read<HoloComponentIdentifier>();
            lightRatio = reader.ReadSingle();
            lightRandomDistribution = reader.ReadBoolean();
            lightUseParticleColor = reader.ReadBoolean();
            lightSizeAffectsRange = reader.ReadBoolean();
            lightAlphaAffectsIntensity = reader.ReadBoolean();
            lightRangeMulti = reader.Read<ParticleMinMaxCurve>();
            lightIntensityMulti = reader.Read<ParticleMinMaxCurve>();
            lightMaximumCount = reader.ReadInt32();
            // The trail block starts with trailEnabled. Its last values are the lighting-data flag
            // and the shadow bias.
            trailEnabled = reader.ReadBoolean();
            trailMode = reader.ReadInt32();
            trailRatio = reader.ReadSingle();
            trailLifetime = reader.Read<ParticleMinMaxCurve>();
            trailMinVertexDistance = reader.ReadSingle();
            trailWorldSpace = reader.ReadBoolean();
            trailDieWithParticles = reader.ReadBoolean();
            trailRibbonCount = reader.ReadInt32();
            trailSplitSubEmitterRibbons = reader.ReadBoolean();
            trailAttachRibbonsToTransform = reader.ReadBoolean();
            trailTextureMode = reader.ReadInt32();
            trailSizeAffectsWidth = reader.ReadBoolean();
            trailSizeAffectsLifetime = reader.ReadBoolean();
            trailInheritColor = reader.ReadBoolean();
            // The gradients are read around the width curve: colour over lifetime, width, then
            // colour over trail.
            trailColorOverLifetime = reader.Read<ParticleMinMaxGradient>();
            trailWidthOverTrail = reader.Read<ParticleMinMaxCurve>();
            trailColorOverTrail = reader.Read<ParticleMinMaxGradient>();
            trailGenerateLightingData = reader.ReadBoolean();
            trailShadowBias = reader.ReadSingle();
            // A single flag; the render settings begin with the next read.
            customDataEnabled = reader.ReadBoolean();
            renderEnabled = reader.ReadBoolean();
            renderMode = reader.ReadInt32();
            normalDirection = reader.ReadSingle();
            // Read in the order mesh, Material, trailMaterial, which is not the order Dependencies
            // lists them. Only DoWrite's order has to match this one.
            mesh = reader.Read<HoloComponentIdentifier>();
            Material = reader.Read<HoloComponentIdentifier>();
            trailMaterial = reader.Read<HoloComponentIdentifier>();
            sortMode = reader.ReadInt32();
            sortingFudge = reader.ReadSingle();
            minParticleSize = reader.ReadSingle();
            maxParticleSize = reader.ReadSingle();
            renderAlignment = reader.ReadInt32();
            // flip and pivot are Float3 values read on either side of the GPU instancing and roll
            // flags.
            flip = reader.Read<Float3>();
            enableMeshGPUInstancing = reader.ReadBoolean();
            allowRoll = reader.ReadBoolean();
            pivot = reader.Read<Float3>();
            masking = reader.ReadInt32();
            applyActiveColorSpace = reader.ReadBoolean();
            customVertexStreams = reader.ReadBoolean();
            // shadowBias follows customVertexStreams directly in the stream.
            shadowBias = reader.ReadSingle();
            orderInLayer = reader.ReadInt32();
            lightProbes = reader.ReadInt32();
            // The final value read; DoRead consumes nothing after reflectionProbes.
            reflectionProbes = reader.ReadInt32();
        }

        /// <summary>
        /// Emits each property in the exact sequence DoRead expects. name and the identifier
        /// properties are replaced by an empty string or HoloComponentIdentifier.Nothing when null,
        /// so those positions are always filled. Curves, gradients, vectors and lists go straight
        /// to the writer or to WriteList without any substitution.
        /// </summary>
        internal override void DoWrite(IBinaryWriter writer)
        {
            // A component whose name was never set writes an empty string at this position.
            writer.Write(name ?? "");
            writer.Write(systemDuration);
            // looping and prewarm are written here, right after systemDuration, to line up with
            // DoRead.
            writer.Write(looping);
            writer.Write(prewarm);
            writer.Write(startDelay);
            writer.Write(startLifetime);
            writer.Write(startSpeed);
            writer.Write(startSize3D);
            writer.Write(startSizeX);
            writer.Write(startSizeY);
            writer.Write(startSizeZ);
            writer.Write(startRotation);
            writer.Write(flipRotation);
            writer.Write(startColor);
            writer.Write(gravityModifier);
            writer.Write(simulationSpace);
            // A null customSimulationSpace is written as Nothing, the same value a new instance
            // starts with.
            writer.Write(customSimulationSpace ?? HoloComponentIdentifier.Nothing);
            writer.Write(simulationSpeed);
            writer.Write(unscaledTime);
            writer.Write(scalingMode);
            // playOnAwake is written after scalingMode to match its read position.
            writer.Write(playOnAwake);
            writer.Write(emitterVelocityMode);
            writer.Write(customVelocity);
            writer.Write(maxParticles);
            writer.Write(stopAction);
            writer.Write(cullingMode);
            writer.Write(ringBufferMode);
            writer.Write(ringBufferLoopRange);
            writer.Write(emissionEnabled);
            writer.Write(emissionRateOverTime);
            writer.Write(emissionRateOverDistance);
            // The burst count goes out as its own int before the list, and DoRead expects exactly
            // that pairing.
            writer.Write(emissionBurstCount);
            // The emission values are written whether or not emissionEnabled is true, keeping
            // every later position fixed.
            BinaryStreamHelpers.WriteList(emissionBursts, writer);
            writer.Write(shapeEnabled);
            writer.Write(shape);
            writer.Write(angle);
            writer.Write(radius);
            writer.Write(radiusThickness);
            writer.Write(arc);
            writer.Write(arcMode);
            writer.Write(arcSpread);
            writer.Write(shapeLength);
            writer.Write(donutRadius);
            writer.Write(shapeMeshType);
            writer.Write(shapeVertexMode);
            writer.Write(shapeMeshEdgeSpread);
            writer.Write(shapeMeshEdgeSpeed);
            // Each of the three shape identifiers is written as Nothing when null, in the same
            // order DoRead uses.
            writer.Write(shapeMesh ?? HoloComponentIdentifier.Nothing);
            writer.Write(shapeMeshRenderer ?? HoloComponentIdentifier.Nothing);
            writer.Write(shapeSkinnedMeshRenderer ?? HoloComponentIdentifier.Nothing);
            writer.Write(shapeSingleMaterial);
            writer.Write(shapeMeshMaterialIndex);
            writer.Write(useMeshColors);
            writer.Write(shapeNormalOffset);
            // The sprite, sprite renderer and texture identifiers get the same null-to-Nothing
            // substitution.
            writer.Write(shapeSprite ?? HoloComponentIdentifier.Nothing);
            writer.Write(shapeSpriteRenderer ?? HoloComponentIdentifier.Nothing);
            writer.Write(shapeTexture ?? HoloComponentIdentifier.Nothing);
            writer.Write(shapePosition);
            writer.Write(shapeRotation);
            writer.Write(shapeScale);
            writer.Write(alignToDirection);
            writer.Write(randomizeDirection);
            writer.Write(spherizeDirection);
            writer.Write(randomizePosition);
            writer.Write(velocityOverLifetimeEnabled);
            writer.Write(velocityOverLifetimeLinearX);
            writer.Write(velocityOverLifetimeLinearY);
            writer.Write(velocityOverLifetimeLinearZ);
            // The velocity space int is written between the linear and orbital curves, as DoRead
            // expects.
            writer.Write(velocityOverLifetimeSpace);
            writer.Write(velocityOverLifetimeOrbitalX);
            writer.Write(velocityOverLifetimeOrbitalY);
            writer.Write(velocityOverLifetimeOrbitalZ);
            writer.Write(velocityOverLifetimeOffsetX);
            writer.Write(velocityOverLifetimeOffsetY);
            writer.Write(velocityOverLifetimeOffsetZ);
            writer.Write(velocityOverLifetimeRadial);
            writer.Write(velocityOverLifetimeSpeedModifier);
            writer.Write(limitVelocityOverLifetimeEnabled);
            writer.Write(limitVelocityOverLifetimeSeperateAxis);
            writer.Write(limitVelocityOverLifetimeSpeedX);
            writer.Write(limitVelocityOverLifetimeSpeedY);
            writer.Write(limitVelocityOverLifetimeSpeedZ);
            // The dampen float comes before the drag curve, then the two multiply flags.
            writer.Write(limitVelocityOverLifetimeDampen);
            writer.Write(limitVelocityOverLifetimeDrag);
            writer.Write(limitVelocityOverLifetimeMultiplyBySize);
            writer.Write(limitVelocityOverLifetimeMultiplyByVelocity);
            writer.Write(inheritVelocityEnabled);
            writer.Write(inheritVelocityMode);
            writer.Write(inheritVelocityCurve);
            writer.Write(lifetimeByEmitterSpeedEnabled);
            writer.Write(lifetimeByEmitterSpeedMultiplier);
            // The emitter-speed range closes that block, followed by the force flag.
            writer.Write(lifetimeByEmitterSpeedRange);
            writer.Write(forceOverLifetimeEnabled);
            writer.Write(forceOverLifetimeX);
            writer.Write(forceOverLifetimeY);
            writer.Write(forceOverLifetimeZ);
            writer.Write(forceOverLifetimeSpace);
            writer.Write(colorOverLifetimeEnabled);
            writer.Write(colorOverLifetimeColor);
            writer.Write(colorBySpeedEnabled);
            writer.Write(colorBySpeedColor);
            writer.Write(colorBySpeedRange);
            writer.Write(sizeOverLifetimeEnabled);
            writer.Write(sizeOverLifetimeSeperateAxis);
            // The uniform size curve is written first, then X, Y and Z.
            writer.Write(sizeOverLifetimeSize);
            writer.Write(sizeOverLifetimeSizeX);
            writer.Write(sizeOverLifetimeSizeY);
            writer.Write(sizeOverLifetimeSizeZ);
            writer.Write(sizeBySpeedEnabled);
            writer.Write(sizeBySpeedSeperateAxis);
            writer.Write(sizeBySpeedSize);
            writer.Write(sizeBySpeedSizeX);
            writer.Write(sizeBySpeedSizeY);
            writer.Write(sizeBySpeedSizeZ);
            writer.Write(sizeBySpeedRange);
            writer.Write(rotationOverLifetimeEnabled);
            writer.Write(rotationOverLifetimeSeperateAxes);
            writer.Write(rotationOverLifeAngularVelocityX);
            writer.Write(rotationOverLifeAngularVelocityY);
            writer.Write(rotationOverLifeAngularVelocityZ);
            writer.Write(rotationBySpeedEnabled);
            writer.Write(rotationBySpeedSeperateAxis);
            writer.Write(rotationBySpeedAngularVelocityX);
            writer.Write(rotationBySpeedAngularVelocityY);
            writer.Write(rotationBySpeedAngularVelocityZ);
            writer.Write(rotationBySpeedRange);
            writer.Write(externalForcesEnabled);
            writer.Write(externalForcesMultiplier);
            writer.Write(externalForcesInfluenceFilter);
            // The force-field list is written between the influence filter and the influence mask,
            // mirroring the read.
            BinaryStreamHelpers.WriteList(externalForcesFields, writer);
            writer.Write(externalForcesInfluenceMask);
            writer.Write(noiseEnabled);
            writer.Write(noiseSeperateAxes);
            writer.Write(noiseStrengthX);
            writer.Write(noiseStrengthY);
            writer.Write(noiseStrengthZ);
            writer.Write(noiseFrequency);
            writer.Write(noiseScrollSpeed);
            writer.Write(noiseDamping);
            // The octave count, multiplier and scale are written in that order, then noiseQuality.
            writer.Write(noiseOctaves);
            writer.Write(noiseOctaveMultiplier);
            writer.Write(noiseOctaveScale);
            writer.Write(noiseQuality);
            writer.Write(noiseRemap);
            writer.Write(noiseRemapX);
            writer.Write(noiseRemapY);
            writer.Write(noiseRemapZ);
            writer.Write(noisePositionAmount);
            writer.Write(noiseRotationAmount);
            writer.Write(noiseSizeAmount);
            writer.Write(collisionEnabled);
            writer.Write(collisionType);
            writer.Write(collisionMode);
            writer.Write(collisionDampen);
            writer.Write(collisionBounce);
            writer.Write(collisionLifetimeLoss);
            writer.Write(collisionMinKillSpeed);
            // After the maximum kill speed comes collisionRadiusScale, then collisionQuality and
            // collisionMaxShapes. This matches DoRead rather than the declaration order.
            writer.Write(collisionMaxKillSpeed);
            writer.Write(collisionRadiusScale);
            writer.Write(collisionQuality);
            writer.Write(collisionMaxShapes);
            writer.Write(collisionEnableDynamicCollider);
            writer.Write(colliderVoxelSize);
            writer.Write(colliderForce);
            writer.Write(colliderMultiplyByAngle);
            writer.Write(colliderMultiplyBySpeed);
            writer.Write(colliderMultiplyBySize);
            writer.Write(sendCollisionMessages);
            writer.Write(triggerEnabled);
            // The trigger ints are written in the order inside, outside, enter, exit, then the
            // query mode and radius scale.
            writer.Write(triggerInside);
            writer.Write(triggerOutside);
            writer.Write(triggerEnter);
            writer.Write(triggerExit);
            writer.Write(triggerColliderQueryMode);
            writer.Write(triggerRadiusScale);
            writer.Write(subEmittersEnabled);
            // The sub-emitter list follows subEmittersEnabled, then the texture-sheet block
            // begins.
            BinaryStreamHelpers.WriteList(subEmitters, writer);
            writer.Write(textureSheetEnabled);
            writer.Write(textureSheetMode);
            writer.Write(textureSheetTiles);
            writer.Write(textureSheetAnimation);
            writer.Write(textureSheetRowMode);
            writer.Write(textureSheetRowIndex);
            writer.Write(textureSheetTimeMode);
            writer.Write(textureSheetFrameOverTime);
            writer.Write(textureSheetSpeedRange);
            // The frames-per-second float is written between the speed range and the start-frame
            // curve.
            writer.Write(textureSheetFPS);
            writer.Write(textureSheetStartFrame);
            writer.Write(textureSheetCycles);
            writer.Write(textureSheetUVChannels);
            writer.Write(lightEnabled);
            // A null light identifier is written as Nothing.
            writer.Write(light ?? HoloComponentIdentifier.Nothing);
            writer.Write(lightRatio);
            writer.Write(lightRandomDistribution);
            writer.Write(lightUseParticleColor);
            writer.Write(lightSizeAffectsRange);
            writer.Write(lightAlphaAffectsIntensity);
            writer.Write(lightRangeMulti);
            writer.Write(lightIntensityMulti);
            writer.Write(lightMaximumCount);
            writer.Write(trailEnabled);
            writer.Write(trailMode);
            writer.Write(trailRatio);
            // The trail lifetime curve sits between trailRatio and the minimum vertex distance.
            writer.Write(trailLifetime);
            writer.Write(trailMinVertexDistance);
            writer.Write(trailWorldSpace);
            writer.Write(trailDieWithParticles);
            writer.Write(trailRibbonCount);
            writer.Write(trailSplitSubEmitterRibbons);
            writer.Write(trailAttachRibbonsToTransform);
            writer.Write(trailTextureMode);
            writer.Write(trailSizeAffectsWidth);
            writer.Write(trailSizeAffectsLifetime);
            writer.Write(trailInheritColor);
            // Colour over lifetime, width over trail and colour over trail are written in the same
            // order DoRead reads them.
            writer.Write(trailColorOverLifetime);
            writer.Write(trailWidthOverTrail);
            writer.Write(trailColorOverTrail);
            writer.Write(trailGenerateLightingData);
            writer.Write(trailShadowBias);
            // customDataEnabled is written alone, right before the render settings.
            writer.Write(customDataEnabled);
            writer.Write(renderEnabled);
            writer.Write(renderMode);
            writer.Write(normalDirection);
            // mesh, Material and trailMaterial are each written as Nothing when null, in the order
            // DoRead expects.
            writer.Write(mesh ?? HoloComponentIdentifier.Nothing);
            writer.Write(Material ?? HoloComponentIdentifier.Nothing);
            writer.Write(trailMaterial ?? HoloComponentIdentifier.Nothing);
            writer.Write(sortMode);
            writer.Write(sortingFudge);
            writer.Write(minParticleSize);
            writer.Write(maxParticleSize);
            writer.Write(renderAlignment);
            // flip and pivot are written as Float3 values around the instancing and roll flags.
            writer.Write(flip);
            writer.Write(enableMeshGPUInstancing);
            writer.Write(allowRoll);
            writer.Write(pivot);
            writer.Write(masking);
            writer.Write(applyActiveColorSpace);
            writer.Write(customVertexStreams);
            // shadowBias follows customVertexStreams, matching its read position.
            writer.Write(shadowBias);
            writer.Write(orderInLayer);
            writer.Write(lightProbes);
            // The last value written. DoRead stops after reading this int, so the two methods end
            // at the same position.
            writer.Write(reflectionProbes);
        }
    }
}
