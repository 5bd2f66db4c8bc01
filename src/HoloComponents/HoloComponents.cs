using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Holo.HoloComponents
{
	#region HumanoidAvatarRigHoloComponent
	//*** Deprecated
	public class HumanoidAvatarRigHoloComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(0x17);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		/// <summary>
		/// No dependencies are reported, and both read and write are empty, so this component adds
		/// no bytes to the stream.
		/// </summary>
		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{

		}

		internal override void DoWrite(IBinaryWriter writer)
		{

		}
	}
	#endregion

	#region SceneStateHoloComponent
	public class SceneStateHoloComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(80);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public List<SceneStateTransform> TransformOverrides { get; set; } = new List<SceneStateTransform>();
		public List<SceneStateVisibility> VisibilityOverrides { get; set; } = new List<SceneStateVisibility>();
		public List<SceneStateMaterial> MaterialOverrides { get; set; } = new List<SceneStateMaterial>();

		/// <summary>
		/// All referenced identifiers are collected: transforms, the object and material of each
		/// material override, and visibility targets. Invalid identifiers such as Nothing are
		/// dropped so they are not treated as dependencies.
		/// </summary>
		public override IEnumerable<HoloComponentIdentifier> Dependencies =>
			TransformOverrides.Select(to => to.TransformComponent).And(MaterialOverrides.Select(m => m.ObjectComponentToChange)).And(MaterialOverrides.Select(m => m.AssignMaterial)).And(VisibilityOverrides.Select(v => v.TransformOrObjectComponent))
				.Where(ci => ci.IsValid());

		/// <summary>
		/// The lists are written as transforms, visibility, then materials, and DoRead must read
		/// them in that same order.
		/// </summary>
		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.WriteList(TransformOverrides, writer);
			BinaryStreamHelpers.WriteList(VisibilityOverrides, writer);
			BinaryStreamHelpers.WriteList(MaterialOverrides, writer);
		}

		internal override void DoRead(IBinaryReader reader)
		{
			TransformOverrides = BinaryStreamHelpers.ReadList<SceneStateTransform>(reader);
			VisibilityOverrides = BinaryStreamHelpers.ReadList<SceneStateVisibility>(reader);
			MaterialOverrides = BinaryStreamHelpers.ReadList<SceneStateMaterial>(reader);
		}

		public class SceneStateTransform : IBinaryStreamSerializable
		{
			public HoloComponentIdentifier TransformComponent { get; set; } = HoloComponentIdentifier.Nothing;

			public Matrix34 Transform { get; set; } = Matrix34.Identity;

			public void Write(IBinaryWriter writer)
			{
				BinaryStreamHelpers.Write(writer, TransformComponent);
				BinaryStreamHelpers.Write(writer, Transform);
			}

			public void Read(IBinaryReader reader)
			{
				TransformComponent = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
				Transform = BinaryStreamHelpers.Read<Matrix34>(reader);
			}
		}

		public class SceneStateVisibility : IBinaryStreamSerializable
		{
			public HoloComponentIdentifier TransformOrObjectComponent { get; set; } = HoloComponentIdentifier.Nothing;

			// True visible, False not visible
			public bool Visible { get; set; }

			public void Write(IBinaryWriter writer)
			{
				BinaryStreamHelpers.Write(writer, TransformOrObjectComponent);
				writer.Write(Visible);
			}

			public void Read(IBinaryReader reader)
			{
				TransformOrObjectComponent = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
				Visible = reader.ReadBoolean();
			}
		}

		public class SceneStateMaterial : IBinaryStreamSerializable
		{
			public HoloComponentIdentifier ObjectComponentToChange { get; set; } = HoloComponentIdentifier.Nothing;

			public HoloComponentIdentifier AssignMaterial { get; set; } = HoloComponentIdentifier.Nothing;

			public void Write(IBinaryWriter writer)
			{
				BinaryStreamHelpers.Write(writer, ObjectComponentToChange);
				BinaryStreamHelpers.Write(writer, AssignMaterial);
			}

			public void Read(IBinaryReader reader)
			{
				ObjectComponentToChange = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
				AssignMaterial = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
			}
		}
	}
	#endregion

	#region ScriptHoloComponent
	public class ScriptHoloComponent : ABehaviourHoloComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(100);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public ScriptData Data { get; set; } = new ScriptData();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			Data = BinaryStreamHelpers.Read<ScriptData>(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Data);
		}
	}
	#endregion

	#region MetadataHoloStreamComponent
	public class MetadataHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(5);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public List<MetadataEntry> Metadata { get; } = new List<MetadataEntry>();

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			// The count is a ushort, so at most 65535 entries can round-trip. Clear runs before
			// entries are added, so reading twice does not duplicate metadata.
			var mc = reader.ReadUInt16();
			Metadata.Clear();

			for (int i = 0; i < mc; i++)
			{
				var key = reader.ReadString();
				var value = reader.ReadString();

				Metadata.Add(new MetadataEntry() { Key = key, Value = value });
			}
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			// The count is cast to ushort. With more than 65535 entries it wraps, while the loop
			// still writes all pairs, so Read would stop early and misread what follows.
			writer.Write((ushort)(Metadata?.Count ?? 0));

			if (Metadata != null)
			{
				foreach (var m in Metadata)
				{
					// A null key or value is written as an empty string, so after reading it comes
					// back as empty rather than null.
					writer.Write(m.Key ?? "");
					writer.Write(m.Value ?? "");
				}
			}
		}

		public class MetadataEntry
		{
			public string Key { get; set; }

			public string Value { get; set; }

			public MetadataEntry()
			{

			}

			public MetadataEntry(string k, string v)
			{
				Key = k;
				Value = v;
			}
		}
	}
	#endregion

	#region RootMetadataHoloStreamComponent
	public class RootMetadataHoloStreamComponent : MetadataHoloStreamComponent
	{
		public static HoloTypeIdentifier rootMetadataTypeIdentifier = new HoloTypeIdentifier(1);

		public override HoloTypeIdentifier ComponentTypeId { get; } = rootMetadataTypeIdentifier;

		// This is the holo version which we used to read the .holo that was read
		// into these components
		public Version ReadHoloVersion { get; private set; } = HoloIO.HOLO_Initial;

		public string ObjectName { get; set; }
		public bool LeftHanded { get; set; }		// Indicates whether the setup was left-handed (use to convert)
		public AxisAlignedBoundingBox OverallBounds { get; set; } = AxisAlignedBoundingBox.Empty;
		public bool HasSnapPoints { get; set; } = true;	// Indicates whether the set of component      
														// transform data for the root entity incorporates a locator matrix that we can snap to (added
														// with HOLO_SnapPointHandling).  This is a bit
														// JOINT SPECIFIC so the fact that holos can be generic is kind of muddying this - probably want a more generic way to note the proper
														// transform system to .
														// DEPRECATED: A long time ago, old use nullmodels and the bounds data below when the bounds comp was missing; now
														// we default to an empty bounds if that data hasn't been read yet, and always ignore anything read in from newer versions of these files.

		internal override void DoRead(IBinaryReader reader)
		{
			// The version is peeked rather than read. The stream position is left unchanged, so
			// ObjectName is the next value read.
			ReadHoloVersion = VersionedBinaryCommon.PeekVersion(reader);

			ObjectName = reader.ReadString();

			// The base metadata list sits between the object name and the versioned fields.
			// DoWrite must keep this same order.
			base.DoRead(reader);

			// Files older than HOLO_LeftHandedConversion have no flag, so they are treated as
			// right-handed.
			if (VersionedBinaryCommon.VersionAtOrAbove(reader, HoloIO.HOLO_LeftHandedConversion))
				LeftHanded = reader.ReadBoolean();
			else
				LeftHanded = false;

			// --DEPRECATED--
			if (VersionedBinaryCommon.VersionAtOrAbove(reader, HoloIO.HOLO_NoMoreBoundingBoxes))
				OverallBounds = BinaryStreamHelpers.Read<AxisAlignedBoundingBox>(reader);

			// Older files have no snap-point flag, so HasSnapPoints keeps its default of true.
			if (VersionedBinaryCommon.VersionAtOrAbove(reader, HoloIO.HOLO_SnapPointHandling))
				HasSnapPoints = reader.ReadBoolean();

			// If the old school null model is inverted (or this is below the version when we
			// read them), make a dummy null model we can use for statistics.
			if (OverallBounds.IsInverted())
				OverallBounds = new AxisAlignedBoundingBox(new Float3(-.25f, 0f, -.25f), new Float3(.25f, .5f, .25f));
		}

		/// <summary>
		/// Write always emits the left-handed flag, the bounds and the snap flag, which matches the
		/// layout of the newest version Read understands.
		/// </summary>
		internal override void DoWrite(IBinaryWriter writer)
		{
			writer.Write(ObjectName ?? "");

			base.DoWrite(writer);

			writer.Write(LeftHanded);
			//Deprecated
			BinaryStreamHelpers.Write(writer, OverallBounds);
			//Deprecated
			writer.Write(HasSnapPoints);
		}

	}
	#endregion
}
