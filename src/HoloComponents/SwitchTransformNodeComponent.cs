/*
 * Stores and serializes a list of visibility rules that is written after a transform node's own
 * fields. Each VisibilityCondition pairs a method with an optional geometric shape and a distance
 * threshold. Its Set methods assign all three together, so they stay consistent. Write and Read
 * mirror each other: an int for the method, then a payload that depends on the method, then the
 * threshold. SwitchTransformData holds the ordered list of conditions. The switch component writes
 * its base transform fields first and then that list, so a reader must consume them in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
    /// <summary>
    /// Controls how a specific child node should be displayed
    /// </summary>
    public class VisibilityCondition : IBinaryStreamSerializable
    {
        /// <summary>
        /// Stored on the wire as its int value, which comes from declaration order (Always is 0,
        /// AwayFromOBB is 7), so reordering or inserting members changes how existing streams
        /// decode.
        /// </summary>
        public enum VisibilityMethodEnum
        {
            /// <summary>
            /// 0 
            /// </summary>
            Always,
            /// <summary>
            /// 1 
            /// </summary>
            Never,
            /// <summary>
            /// Inside the sphere returns visible
            /// </summary>
            InsideSphere,       //x,y,z,r
            /// <summary>
            /// Outside the sphere returns visible
            /// </summary>
            OutsideSphere,     //x,y,z,r
            /// <summary>
            /// Near the bounds of the AABB
            /// </summary>
            NearAABB,          //x,y,z,dist
            /// <summary>
            /// Away from the bounds of the AABB
            /// </summary>
            AwayFromAABB,       //x,y,z,dist
            /// <summary>
            /// Near the bounds of the OBB
            /// </summary>
            NearOBB,          //x,y,z,dist
            /// <summary>
            /// Away from the bounds of the OBB
            /// </summary>
            AwayFromOBB
        }

        /// <summary>
        /// Setters are private, so outside code changes the method, shape and threshold only
        /// through the Set methods or Read, which assign all three together.
        /// </summary>
        public VisibilityMethodEnum VisibilityMethod { get; private set;}
        /// <summary>
        /// Null for Always and Never; otherwise a Sphere, AxisAlignedBoundingBox or OrientedBox
        /// matching the method, and Write relies on that match when it casts.
        /// </summary>
        public IGeometricObject GeometricObject { get; private set; }
        /// <summary>
        /// Only the Near and AwayFrom setters take a caller value; every other setter stores 0, yet
        /// Write and Read carry the threshold for every method.
        /// </summary>
        public float DistanceThreshold {get; private set;}

        public void SetVisibleAlways() {
            this.VisibilityMethod = VisibilityMethodEnum.Always;
            this.GeometricObject = null;
            this.DistanceThreshold = 0f;
        }
        public void SetVisibleNever() {
            this.VisibilityMethod = VisibilityMethodEnum.Never;
            this.GeometricObject = null;
            this.DistanceThreshold = 0f;
        }
        /// <summary>
        /// The sphere methods take no threshold, so it is reset to 0 instead of keeping a value
        /// left by an earlier box method.
        /// </summary>
        public void SetVisibleInsideSphere(Sphere s) {
            this.VisibilityMethod = VisibilityMethodEnum.InsideSphere;
            this.GeometricObject = s;
            this.DistanceThreshold = 0f;
        }
        public void SetVisibleOutsideSphere(Sphere s) {
            this.VisibilityMethod = VisibilityMethodEnum.OutsideSphere;
            this.GeometricObject = s;
            this.DistanceThreshold = 0f;
        }
        public void SetVisibleNearAABB(AxisAlignedBoundingBox aabb, float distance) {
            this.VisibilityMethod = VisibilityMethodEnum.NearAABB;
            this.GeometricObject = aabb;
            this.DistanceThreshold = distance;
        }
        public void SetVisibleAwayFromAABB(AxisAlignedBoundingBox aabb, float distance) {
            this.VisibilityMethod = VisibilityMethodEnum.AwayFromAABB;
            this.GeometricObject = aabb;
            this.DistanceThreshold = distance;
        }
        public void SetVisibleNearOBB(OrientedBox obb, float distance) {
            this.VisibilityMethod = VisibilityMethodEnum.NearOBB;
            this.GeometricObject = obb;
            this.DistanceThreshold = distance;
        }
        public void SetVisibleAwayFromOBB(OrientedBox obb, float distance) {
            this.VisibilityMethod = VisibilityMethodEnum.AwayFromOBB;
            this.GeometricObject = obb;
            this.DistanceThreshold = distance;
        }

        /// <summary>
        /// Leaves the defaults: method Always (enum value 0), no shape and a threshold of 0, which
        /// serializes the same as after SetVisibleAlways.
        /// </summary>
        public VisibilityCondition()
        {
        }

        public void Write(IBinaryWriter writer)
        {
            // The method goes first because Read needs it to know which payload follows.
            writer.Write((int)VisibilityMethod);
            switch (VisibilityMethod)
            {
                case VisibilityMethodEnum.Always:
                case VisibilityMethodEnum.Never:
                    // These methods have no shape, but one boolean is still written so the stream
                    // matches Read, which consumes and discards it.
                    writer.Write(false);
                    break;
                case VisibilityMethodEnum.InsideSphere:
                case VisibilityMethodEnum.OutsideSphere:
                    // The as cast gives null if the stored object is not a Sphere; the setters
                    // keep the object type matched to the method.
                    BinaryStreamHelpers.WriteAllowNull(writer, GeometricObject as Sphere);
                    break;
                case VisibilityMethodEnum.NearAABB:
                case VisibilityMethodEnum.AwayFromAABB:
                    BinaryStreamHelpers.WriteAllowNull(writer, GeometricObject as AxisAlignedBoundingBox);
                    break;
                case VisibilityMethodEnum.NearOBB:
                case VisibilityMethodEnum.AwayFromOBB:
                    BinaryStreamHelpers.WriteAllowNull(writer, GeometricObject as OrientedBox);
                    break;
                // Reached only for an int cast into the enum outside its defined members, since
                // every defined member has a case above.
                default:
                    throw new NotImplementedException("Unknown visibility method enum when reading SwitchTransformNodeComponent");
            }
            // Written after the payload for every method, including those without a shape, so each
            // condition ends with the same field.
            writer.Write(DistanceThreshold);
        }

        public void Read(IBinaryReader reader)
        {
            // The cast does not check the range; an undefined number falls through to the default
            // case and throws.
            VisibilityMethod = (VisibilityMethodEnum)reader.ReadInt32();
            switch (VisibilityMethod)
            {
                case VisibilityMethodEnum.Always:
                case VisibilityMethodEnum.Never:
                    // Clears any shape left from an earlier read into the same instance.
                    GeometricObject = null;
                    reader.ReadBoolean();
                    break;
                case VisibilityMethodEnum.InsideSphere:
                case VisibilityMethodEnum.OutsideSphere:
                    GeometricObject = BinaryStreamHelpers.ReadAllowNull<Sphere>(reader);
                    break;
                case VisibilityMethodEnum.NearAABB:
                case VisibilityMethodEnum.AwayFromAABB:
                    GeometricObject = BinaryStreamHelpers.ReadAllowNull<AxisAlignedBoundingBox>(reader);
                    break;
                case VisibilityMethodEnum.NearOBB:
                case VisibilityMethodEnum.AwayFromOBB:
                    GeometricObject = BinaryStreamHelpers.ReadAllowNull<OrientedBox>(reader);
                    break;
                default:
                    throw new NotImplementedException("Unknown visibility method enum when reading SwitchTransformNodeComponent");
            }
            // Read for every method to mirror Write; for the sphere methods this is whatever Write
            // stored, which is 0 when the setters were used.
            DistanceThreshold = reader.ReadSingle();
        }
    }

    public class SwitchTransformData : ComponentData
    {
        /// <summary>
        /// Starts non-null so a fresh instance writes an empty list.
        /// </summary>
        public List<VisibilityCondition> Conditions { get; set; } = new List<VisibilityCondition>();

        /// <summary>
        /// Copies the list but not its elements: the clone holds the same VisibilityCondition
        /// objects, so a Set call on one condition shows up in both. A null list becomes an empty
        /// one.
        /// </summary>
        public override object Clone()
        {
            return new SwitchTransformData()
            {
                Conditions = Conditions?.ToList() ?? new List<VisibilityCondition>()
            };
        }

        public override void Write(IBinaryWriter writer)
        {
            BinaryStreamHelpers.WriteList(Conditions, writer);
        }

        public override void Read(IBinaryReader reader)
        {
            // Replaces the list rather than appending, so any conditions held before the read are
            // dropped.
            Conditions = BinaryStreamHelpers.ReadList<VisibilityCondition>(reader);
        }
    }
    
    public class SwitchTransformNodeStreamComponent : TransformNodeHoloStreamComponent
    {
        /// <summary>
        /// The new modifier hides the base class's static of the same name, so this component
        /// reports identifier 3 while the base keeps 2.
        /// </summary>
        public static new HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(3);
        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;
        public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

        /// <summary>
        /// Defaults to an empty rule set, so a component that never had rules assigned still has an
        /// object to write.
        /// </summary>
        public SwitchTransformData ChildrenVisibility { get; set; } = new SwitchTransformData();

        internal override void DoWrite(IBinaryWriter writer)
        {
            // Base fields (name, transform, active flag) go first; DoRead reads them in the same
            // order, so the rule list must stay after them.
            base.DoWrite(writer);
            BinaryStreamHelpers.WriteAllowNull(writer, ChildrenVisibility);
        }

        internal override void DoRead(IBinaryReader reader)
        {
            base.DoRead(reader);
            ChildrenVisibility = BinaryStreamHelpers.ReadAllowNull<SwitchTransformData>(reader);
        }
    }
}
