/*
 * Gives scene nodes their behaviour parts as stream components: grabbing, solid surfaces, eyes,
 * user stream surfaces, paint sources, hiding in AR, focus loci and AR tracking. Each class with
 * data pairs a fixed numeric type id with one Data object. It round-trips that object through
 * BinaryStreamHelpers, so DoRead consumes exactly what DoWrite produced. The AR tracker class
 * writes and reads nothing. No class here reports dependencies.
 */
using System.Collections.Generic;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
	/// <summary>
	/// Base of the components that give a node behaviour (grabbing, surfaces, scripts...); a node
	/// that already has one is left alone by the default behaviours of preprocessing.
	/// </summary>
	public abstract class ABehaviourHoloComponent : AHoloStreamComponent
	{
	}

	#region GrabbableBehaviourHoloComponent
	public class GrabbableBehaviourHoloComponent : ABehaviourHoloComponent
	{
		/// <summary>
		/// The property initializer below copies this public static field into ComponentTypeId when
		/// each instance is built, so reassigning the field later changes only instances made
		/// afterwards. In this file every class has a different number from 40 to 47.
		/// </summary>
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(40);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		/// <summary>
		/// Starts as a fresh default object, so a new component can be written without setting Data
		/// first.
		/// </summary>
		public GrabbableData Data { get; set; } = new GrabbableData();

		/// <summary>
		/// Null rather than an empty sequence, as in every class here, so code enumerating
		/// Dependencies must allow for null.
		/// </summary>
		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			// Replaces Data with a newly read object instead of filling the existing one, so any
			// reference to the previous Data keeps the old values.
			Data = BinaryStreamHelpers.Read<GrabbableData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			// Data is the whole payload, so DoRead must read back the same type for the stream to
			// stay aligned.
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region SolidSurfaceHoloComponent
	public class SolidSurfaceHoloComponent : ABehaviourHoloComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(41);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public SolidSurfaceData Data { get; set; } = new SolidSurfaceData();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Data = BinaryStreamHelpers.Read<SolidSurfaceData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region EyeBehaviourHoloComponent
	public class EyeBehaviourHoloComponent : ABehaviourHoloComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(42);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public EyeData Data { get; set; } = new EyeData();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Data = BinaryStreamHelpers.Read<EyeData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region UserStreamSurfaceHoloComponent
	public class UserStreamSurfaceHoloComponent : ABehaviourHoloComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(43);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public UserStreamSurfaceData Data { get; set; } = new UserStreamSurfaceData();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Data = BinaryStreamHelpers.Read<UserStreamSurfaceData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region PaintSourceBehaviourHoloComponent
	public class PaintSourceBehaviourHoloComponent : ABehaviourHoloComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(44);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public PaintSourceData Data { get; set; } = new PaintSourceData();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Data = BinaryStreamHelpers.Read<PaintSourceData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region VisibilityOverrideDisableARHoloComponent
	public class VisibilityOverrideDisableARHoloComponent : ABehaviourHoloComponent
	{
		/// <summary>
		/// Id 46 while the class after this takes 47 and the AR tracker at the end takes 45, so the
		/// order of classes in this file is not id order.
		/// </summary>
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(46);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public HideInArData Data { get; set; } = new HideInArData();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Data = BinaryStreamHelpers.Read<HideInArData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region FocusLocusHoloComponent
	public class FocusLocusHoloComponent : ABehaviourHoloComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(47);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public FocusLocusData Data { get; set; } = new FocusLocusData();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Data = BinaryStreamHelpers.Read<FocusLocusData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region ARTrackerBehaviourHoloComponent
	/// <summary>
	/// Marks a node as tracked in AR; it carries no data of its own.
	/// </summary>
	public class ARTrackerBehaviourHoloComponent : ABehaviourHoloComponent
	{
		/// <summary>
		/// 45 fills the gap between the paint source (44) and the AR visibility override (46).
		/// </summary>
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(45);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		/// <summary>
		/// Reads nothing because DoWrite writes nothing. A field added to one method has to be
		/// added to the other in the same position, or the components read after this one would
		/// start at the wrong byte.
		/// </summary>
		internal override void DoRead(IBinaryReader reader)
		{

		}

		internal override void DoWrite(IBinaryWriter writer)
		{

		}
	}
	#endregion
}
