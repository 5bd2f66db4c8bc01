using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Velletra.Holo.HoloComponents
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class AnimationKeyframeSingleData : IBinaryStreamSerializable
	{
		// The value to animate to at thise keyframe
		public float Value { get; set; }

		// The time of the keyframe in seconds since the start of the clip
		public float Time { get; set; }

		// The tangent in degrees. Used when smoothing between keyframes. The cubic tangents of the two keyframes being interpolated are used. Unit circle styles, so the absolute direction value is sin(tangent), cos(tangent)
		public float InTangent { get; set; }
		public float OutTangent { get; set; }

		/// <summary>
		/// Field order is the file format: Value, Time, InTangent, OutTangent, each a 4-byte float.
		/// Read must match it exactly.
		/// </summary>
		public void Write(IBinaryWriter writer)
		{
			writer.Write(Value);
			writer.Write(Time);
			writer.Write(InTangent);
			writer.Write(OutTangent);
		}

		public void Read(IBinaryReader reader)
		{
			Value = reader.ReadSingle();
			Time = reader.ReadSingle();
			InTangent = reader.ReadSingle();
			OutTangent = reader.ReadSingle();
		}
	}

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AnimationKeyframeSingleSequenceData : IBinaryStreamSerializable
    {
        public List<AnimationKeyframeSingleData> Keyframes { get; set; } = new List<AnimationKeyframeSingleData>();

		public AnimationTargetParameter TargetParameter { get; set; }

		public void Write(IBinaryWriter writer)
		{
			BinaryStreamHelpers.WriteList(Keyframes, writer);
			// TargetParameter may be null; the helper writes a null marker that ReadAllowNull
			// expects.
			BinaryStreamHelpers.WriteAllowNull(writer, TargetParameter);
		}

		public void Read(IBinaryReader reader)
		{
			Keyframes = BinaryStreamHelpers.ReadList<AnimationKeyframeSingleData>(reader);
			TargetParameter = BinaryStreamHelpers.ReadAllowNull<AnimationTargetParameter>(reader);
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class AnimationKeyframeMatrixData : IBinaryStreamSerializable
	{
		// The transform to blend with the default transform of the target entity at the time this keyframe happens
		public Matrix34 Value { get; set; } = Matrix34.Identity;

		// The time of the keyframe in seconds since the start of the clip
		public float Time { get; set; }

		public void Write(IBinaryWriter writer)
		{
			// The order here (matrix, then time) must match Read.
			writer.Write(Value);
			writer.Write(Time);
		}

		public void Read(IBinaryReader reader)
		{
			Value = reader.Read<Matrix34>();
			Time = reader.ReadSingle();
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class AnimationKeyframeMatrixSequenceData : IBinaryStreamSerializable
	{
		public List<AnimationKeyframeMatrixData> Keyframes { get; set; } = new List<AnimationKeyframeMatrixData>();

		// The component to blend the matrix parameter on.
		public HoloComponentIdentifier TargetComponent { get; set; } = HoloComponentIdentifier.Nothing;

		public void Write(IBinaryWriter writer)
		{
			BinaryStreamHelpers.WriteList(Keyframes, writer);
			BinaryStreamHelpers.Write(writer, TargetComponent);
		}

		public void Read(IBinaryReader reader)
		{
			Keyframes = BinaryStreamHelpers.ReadList<AnimationKeyframeMatrixData>(reader);
			TargetComponent = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class AnimationTargetParameter : IBinaryStreamSerializable
	{
		// The entity component to animate, or for Visitor Header Sites (indicated as the com.Velletra.SiteApparatus.VisitorHeaderHolder component type), the visitor index to animate. will animate the cavrname, xray, muted, cavroffline, and visible properties of the VisitorPresenceComponent
		public HoloComponentIdentifier TargetComponent { get; set; } = HoloComponentIdentifier.Nothing;

		// The animation parameter name. Valid parameters descibed per component type. For example, valid parameters for the Spatial Component are "position", "rotation", and "scale." The valid parameter types are listed below - the parameter type for the corresponding component type and parameter name must match
		public string ParameterName { get; set; } = "";

		public void Write(IBinaryWriter writer)
		{
			// Nulls are written as Nothing and an empty name, so reading always gives non-null
			// values.
			BinaryStreamHelpers.Write(writer, TargetComponent ?? HoloComponentIdentifier.Nothing);
			writer.Write(ParameterName ?? "");
		}

		public void Read(IBinaryReader reader)
		{
            TargetComponent = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
			ParameterName = reader.ReadString();
		}
	}

	/// <summary>
	/// Serialized field order is Name, BoundaryBehavior, single sequences, matrix sequences, Layer.
	/// New fields go at the end behind a version check in DoRead.
	/// </summary>
	public class AnimationClipHoloComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier((ushort)HoloComponentType.AnimationClip);

        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public string Name { get; set; } = "";
		public AnimationSequenceBoundaryBehaviorEnum BoundaryBehavior { get; set; } = AnimationSequenceBoundaryBehaviorEnum.Clamp;
		public List<AnimationKeyframeSingleSequenceData> SingleSequences { get; set; } = new List<AnimationKeyframeSingleSequenceData>();
		public List<AnimationKeyframeMatrixSequenceData> MatrixSequences { get; set; } = new List<AnimationKeyframeMatrixSequenceData>();

		/// <summary>
		/// Loaded after order-0 components, as it refers to the components it animates.
		/// </summary>
		public override int DependencyOrder { get { return 1; } }
		/// <summary>
		/// Entries can be null when a sequence has no target parameter.
		/// </summary>
		public override IEnumerable<HoloComponentIdentifier> Dependencies => SingleSequences?.Select(ks => ks.TargetParameter?.TargetComponent)?.And(MatrixSequences?.Select(ms => ms.TargetComponent));

		// The animation clip layer. The layer the animation should be played on. The highest layer active will animate the target components of the clip.
		public int Layer { get; set; }

		internal override void DoWrite(IBinaryWriter writer)
		{
			writer.Write(Name ?? "");
			// Stored as an int32, so reordering the enum values changes how existing files read.
			writer.Write((int)BoundaryBehavior);
			BinaryStreamHelpers.WriteList(SingleSequences, writer);
			BinaryStreamHelpers.WriteList(MatrixSequences, writer);
			writer.Write(Layer);
		}

		internal override void DoRead(IBinaryReader reader)
		{
			Name = reader.ReadString();
			BoundaryBehavior = (AnimationSequenceBoundaryBehaviorEnum)reader.ReadInt32();
			SingleSequences = BinaryStreamHelpers.ReadList<AnimationKeyframeSingleSequenceData>(reader);
			// Older files have no matrix sequences or layer; they get an empty list and layer 0.
			if (reader.VersionAtOrAbove(HoloIO.HOLO_MatrixAnimations))
				MatrixSequences = BinaryStreamHelpers.ReadList<AnimationKeyframeMatrixSequenceData>(reader);
			else
				MatrixSequences = new List<AnimationKeyframeMatrixSequenceData>();
            if (reader.VersionAtOrAbove(HoloIO.HOLO_AnimationClipLayerIndex))
                Layer = reader.ReadInt32();
            else
                Layer = 0;
        }
	}
}
