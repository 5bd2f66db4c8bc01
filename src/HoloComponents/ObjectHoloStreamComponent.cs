/*
 * Serializes mesh objects for a holo stream: a name, material references, one geometry reference,
 * an offset transform, rendering settings and active and raycast flags. ObjectRenderingSettings is
 * a nested serializable block written inside the object record. DoRead converts older layouts,
 * where materials were a single identifier and geometry was a list, into the current shape, and
 * DoWrite always emits the current shape. SkinnedObjectHoloStreamComponent appends a root
 * transform and bone targets after the base object's fields and adds both to Dependencies.
 */
using System.Collections.Generic;
using System.Linq;

using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
    /// <summary>
    /// Read takes a shadow-receive boolean, then a second boolean that is not stored, then the
    /// shadow mode as an int; Write emits three values in the same order, so the layout stays
    /// fixed.
    /// </summary>
    public class ObjectRenderingSettings : IBinaryStreamSerializable
    {
        public enum ShadowCastingMode
        {
            Off,
            On,
            TwoSided,
            ShadowsOnly
        }

        public ShadowCastingMode ShadowMode { get; set; } = ShadowCastingMode.On;
        public bool RecieveShadows { get; set; } = true;

        public void Read(IBinaryReader reader)
        {
            RecieveShadows = reader.ReadBoolean();

            // legacy, i was an idiot
            var staticReflections = reader.ReadBoolean();

            ShadowMode = (ShadowCastingMode)reader.ReadInt32();
        }

        public void Write(IBinaryWriter writer)
        {
            writer.Write(RecieveShadows);

            // don't care
            writer.Write(true);

            writer.Write((int)ShadowMode);
        }
    }

    public class ObjectHoloStreamComponent : AHoloStreamComponent, INamedHoloStreamComponent, IMaterialReferencingHoloStreamComponent
    {
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(20);
        /// <summary>
        /// ComponentTypeId is set from the static field when each instance is constructed.
        /// </summary>
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        public override IEnumerable<HoloComponentIdentifier> Dependencies => Materials.And(this.Geometry);
        public string Name { get; set; }
        public bool DefaultActive { get; set; } = true;
        public bool ReceiveRaycast { get; set; } = true;

        public List<HoloComponentIdentifier> Materials { get; set; } = new List<HoloComponentIdentifier>();
        public HoloComponentIdentifier Geometry { get; set; } = HoloComponentIdentifier.Nothing;
        public Matrix34 OffsetTransform { get; set; } = Matrix34.Identity;
        public ObjectRenderingSettings MRSettings { get; set; } = new ObjectRenderingSettings();

        internal override void DoRead(IBinaryReader reader)
        {
            Name = reader.ReadString();
            // From HOLO_LayeredMaterials the stream holds a list. Earlier streams hold a single
            // identifier, which is kept only when IsValid returns true, so an invalid one gives an
            // empty list rather than a one-element list.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_LayeredMaterials))
            {
                BinaryStreamHelpers.ReadList(out List<HoloComponentIdentifier> m, reader);
                Materials = m ?? new List<HoloComponentIdentifier>();
            }
            else
            {
                var mat = reader.Read<HoloComponentIdentifier>();
                if (mat.IsValid())
                {
                    Materials = new List<HoloComponentIdentifier>() { mat };
                }
                else
                {
                    Materials = new List<HoloComponentIdentifier>();
                }
            }

            if (reader.VersionAtOrAbove(HoloIO.HOLO_SingularGeometry))
            {
                Geometry = reader.Read<HoloComponentIdentifier>();
            }
            else
            {
                // Older streams store geometry as a list; only the first entry is kept, and a null
                // or empty list gives Nothing.
                BinaryStreamHelpers.ReadList(out List<HoloComponentIdentifier> geom, reader);
                Geometry = geom?.FirstOrDefault() ?? HoloComponentIdentifier.Nothing;
            }

            OffsetTransform = reader.Read<Matrix34>();

            if (reader.VersionAtOrAbove(HoloIO.HOLO_ObjectRenderingSettings))
            {
                MRSettings = reader.Read<ObjectRenderingSettings>();
            }
            else
            {
                MRSettings = new ObjectRenderingSettings();

                // defaults for objects that don't explicitly include this information
                MRSettings.RecieveShadows = true;
                MRSettings.ShadowMode = ObjectRenderingSettings.ShadowCastingMode.On;
            }

            // Below these versions DefaultActive and ReceiveRaycast are not read and keep their
            // current values, which are true on a new instance.
            if (reader.VersionAtOrAbove(HoloIO.HOLO_ActiveStatesOnTransforms))
            {
                DefaultActive = reader.ReadBoolean();
            }

            if (reader.VersionAtOrAbove(HoloIO.HOLO_ObjectsCanIgnoreRaycasts))
            {
                ReceiveRaycast = reader.ReadBoolean();
            }
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            writer.Write(Name ?? "");
            BinaryStreamHelpers.WriteList(Materials, writer);
            writer.Write(Geometry);
            writer.Write(OffsetTransform);
            writer.Write(MRSettings);
            writer.Write(DefaultActive);
            writer.Write(ReceiveRaycast);
        }
    }

    /// <summary>
    /// The skinned variant is a separate component type. Its static typeIdentifier hides the base
    /// one with new, so ComponentTypeId on these instances is 21 while the base class still reports
    /// 20.
    /// </summary>
    public class SkinnedObjectHoloStreamComponent : ObjectHoloStreamComponent
    {
        public static new HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(21);
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        public override IEnumerable<HoloComponentIdentifier> Dependencies => base.Dependencies.And(this.RootTransform).And(this.BoneTargets);
        public HoloComponentIdentifier RootTransform { get; set; } = HoloComponentIdentifier.Nothing;
        public List<HoloComponentIdentifier> BoneTargets { get; set; } = new List<HoloComponentIdentifier>();

        /// <summary>
        /// The base object fields are read first, then the root transform and the bone target list.
        /// DoWrite follows the same order, so the skinned record is the object record with these
        /// two fields appended.
        /// </summary>
        internal override void DoRead(IBinaryReader reader)
        {
            base.DoRead(reader);
            RootTransform = reader.Read<HoloComponentIdentifier>();
            BinaryStreamHelpers.ReadList(out List<HoloComponentIdentifier> boneTargets, reader);
            BoneTargets = boneTargets;
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            base.DoWrite(writer);
            writer.Write(RootTransform);
            BinaryStreamHelpers.WriteList(BoneTargets, writer);
        }
    }
}
