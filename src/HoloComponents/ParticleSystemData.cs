/*
 * Defines the serializable data blocks for a particle system's settings: min-max gradients and
 * curves, curve keys, bursts, force fields, custom data and sub-emitters. Each class implements
 * IBinaryStreamSerializable with a Write that emits its fields in a fixed order and a Read that
 * consumes them in exactly that order, so the pair forms the wire format and both must be changed
 * together. Colours, vectors, component identifiers and key lists go through BinaryStreamHelpers,
 * while plain ints, floats and bools go straight to the reader or writer. No version checks appear
 * here, so adding, removing or reordering a field shifts every later field in streams written
 * before the change.
 */
using System;
using System.Collections.Generic;

using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;


namespace Velletra.Holo.HoloComponents
{
	#region ParticleMinMaxGradient
	// Gradient class that creates an artificial min-max gradient
	// which supports dual mode.
	// 
	// Used by ParticleSystem for a whole range of values in the 
	// inspector.
	// However, the ParticleSystem needs some care to handle the different
	// modes properly. It's implemented in C++ only.
	//
	// In Scripting Land, we just make an object and store two
	// gradients in it and a couple properties to sample the values
	// properly.
	public class ParticleMinMaxGradient : IBinaryStreamSerializable
	{
		/// <summary>
		/// Both colours default to white, so an instance built in code and written without edits
		/// still carries defined colours; Read overwrites them.
		/// </summary>
		public Color4F Color { get; set; } = Color4F.White;
		public Color4F ColorMax { get; set; } = Color4F.White;

		// Stored as key0 in low 16 bits, key1 in high 16-bits
		public int Mode { get; set; } = 0;

		// Gradient Color Keys
		public Dictionary<float, Color4F> GradientColorKeys { get; set; } = new Dictionary<float, Color4F>();

		// Gradient Alpha Keys
		public Dictionary<float, float> GradientAlphaKeys { get; set; } = new Dictionary<float, float>();

		// Gradient Min Color Keys
		public Dictionary<float, Color4F> GradientMinColorKeys { get; set; } = new Dictionary<float, Color4F>();

		// Gradient Min Alpha Keys
		public Dictionary<float, float> GradientMinAlphaKeys { get; set; } = new Dictionary<float, float>();

		/// <summary>
		/// The order is colour, max colour, mode, then colour keys, alpha keys, min colour keys and
		/// min alpha keys, matching Write; each dictionary entry is a single-precision key followed
		/// by its value.
		/// </summary>
		public void Read(IBinaryReader reader)
		{
			Color = BinaryStreamHelpers.Read<Color4F>(reader);
			ColorMax = BinaryStreamHelpers.Read<Color4F>(reader);
			Mode = reader.ReadInt32();
			
			BinaryStreamHelpers.ReadDictionary<float, Color4F>(out var grad, reader, (r) => r.ReadSingle(), (r) => BinaryStreamHelpers.Read<Color4F>(r));
			GradientColorKeys = grad;

			BinaryStreamHelpers.ReadDictionary<float, float>(out var gradAlpha, reader, (r) => r.ReadSingle(), (r) => r.ReadSingle());
			GradientAlphaKeys = gradAlpha;

			// The out local grad is reused here; GradientColorKeys already holds the first
			// dictionary, so reassigning the local leaves that property unchanged.
			BinaryStreamHelpers.ReadDictionary<float, Color4F>(out grad, reader, (r) => r.ReadSingle(), (r) => BinaryStreamHelpers.Read<Color4F>(r));
			GradientMinColorKeys = grad;

			BinaryStreamHelpers.ReadDictionary<float, float>(out gradAlpha, reader, (r) => r.ReadSingle(), (r) => r.ReadSingle());
			GradientMinAlphaKeys = gradAlpha;
		}

		/// <summary>
		/// Dictionary entries are written in the dictionary's enumeration order, so keys in the
		/// stream are not necessarily sorted by position, and float keys mean two entries can never
		/// share a position.
		/// </summary>
		public void Write(IBinaryWriter writer)
		{
			BinaryStreamHelpers.Write(writer, Color);
			BinaryStreamHelpers.Write(writer, ColorMax);
			writer.Write(Mode);
			BinaryStreamHelpers.WriteDictionary(GradientColorKeys, writer, (f, w) => w.Write(f), (f4, w) => BinaryStreamHelpers.Write(w, f4));
			BinaryStreamHelpers.WriteDictionary(GradientAlphaKeys, writer, (f, w) => w.Write(f), (f, w) => w.Write(f));
			BinaryStreamHelpers.WriteDictionary(GradientMinColorKeys, writer, (f, w) => w.Write(f), (f4, w) => BinaryStreamHelpers.Write(w, f4));
			BinaryStreamHelpers.WriteDictionary(GradientMinAlphaKeys, writer, (f, w) => w.Write(f), (f, w) => w.Write(f));
		}
	}
	#endregion

	#region ParticleMinMaxCurve
	// Data representation for a curve in min-max form
	// this is in MinMaxCurve.h - Holding a value and several curves
	public class ParticleMinMaxCurve : IBinaryStreamSerializable
	{
		// see ParticleSystemCurves.h
		public int Mode { get; set; } = 0;
		public float Constant { get; set; }
		public float ConstantMin { get; set; }
		public List<ParticleMinMaxCurveKey> Keys { get; set; } = new List<ParticleMinMaxCurveKey>();
		public List<ParticleMinMaxCurveKey> KeysMin { get; set; } = new List<ParticleMinMaxCurveKey>();
		public float CurveMultiplier { get; set; } = 1;
		/// <summary>
		/// The fields are read in the order mode, constant, min constant, Keys, KeysMin,
		/// multiplier, which Write mirrors exactly.
		/// </summary>
		public void Read(IBinaryReader reader)
		{
			Mode = reader.ReadInt32();
			Constant = reader.ReadSingle();
			ConstantMin = reader.ReadSingle();
			// This ReadList overload hands back the list through an out parameter; the property is
			// then replaced, not appended to.
			BinaryStreamHelpers.ReadList<ParticleMinMaxCurveKey>(out var keys, reader);
			Keys = keys;
			BinaryStreamHelpers.ReadList<ParticleMinMaxCurveKey>(out var keysMin, reader);
			KeysMin = keysMin;
			CurveMultiplier = reader.ReadSingle();
		}

		public void Write(IBinaryWriter writer)
		{
			writer.Write(Mode);
			writer.Write(Constant);
			writer.Write(ConstantMin);
			BinaryStreamHelpers.WriteList(Keys, writer);
			BinaryStreamHelpers.WriteList(KeysMin, writer);
			writer.Write(CurveMultiplier);
		}
	}

	// Data representation for a single key in a curve in min-max form
	public class ParticleMinMaxCurveKey : IBinaryStreamSerializable
	{
		/// <summary>
		/// Each key is four floats in the order Value, Time, InTangent, OutTangent; Value precedes
		/// Time, so a key at time 0.5 with value 2 is written as 2 then 0.5.
		/// </summary>
		public float Value { get; set; }
		public float Time { get; set; }
		public float InTangent { get; set; }
		public float OutTangent { get; set; }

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
	#endregion

	#region ParticleSystemBurst
	//a single burst in the ParticleSystem
	public class Burst : IBinaryStreamSerializable
	{
		public float time { get; set; }
		public float count { get; set; }
		public float cycles { get; set; }
		public float interval { get; set; }
		public float probability { get; set; }

		/// <summary>
		/// Five floats in the order time, count, cycles, interval, probability; Write uses the same
		/// order.
		/// </summary>
		public void Read(IBinaryReader reader)
		{
			time = reader.ReadSingle();
			count = reader.ReadSingle();
			cycles = reader.ReadSingle();
			interval = reader.ReadSingle();
			probability = reader.ReadSingle();
		}

		public void Write(IBinaryWriter writer)
		{
			writer.Write(time);
			writer.Write(count);
			writer.Write(cycles);
			writer.Write(interval);
			writer.Write(probability);
		}
	}
	#endregion

	#region ParticleSystemForceField
	/// <summary>
	/// Fields are serialized in declaration order; the defaults such as EndRange 1 and both
	/// multiply flags true only matter for instances built in code, because Read assigns every
	/// field.
	/// </summary>
	public class ForceField : IBinaryStreamSerializable
	{
		public int Shape { get; set; } = 0;
		public float StartRange { get; set; } = 0.0f;
		public float EndRange { get; set; } = 1.0f;

		public Float3 Direction { get; set; } = Float3.Origin;

		public float GravityStrength { get; set; } = 1.0f;
		public float GravityFocus { get; set; } = 1.0f;
		public float RotationSpeed { get; set; } = 0.0f;
		public float RotationAttraction { get; set; } = 0.0f;

		public Float2 Randomness { get; set; } = Float2.Origin;

		public float DragStrength { get; set; } = 0f;

		public bool MultiplyBySize { get; set; } = true;

		public bool MultiplyByVelocity { get; set; } = true;

		public HoloComponentIdentifier VolumeTexture { get; set; } = HoloComponentIdentifier.Nothing;
		public float VectorSpeed { get; set; } = 1.0f;
		public float VectorAttraction { get; set; } = 0.0f;

		public void Read(IBinaryReader reader)
		{
			Shape = reader.ReadInt32();
			StartRange = reader.ReadSingle();
			EndRange = reader.ReadSingle();
			Direction = BinaryStreamHelpers.Read<Float3>(reader);
			GravityStrength = reader.ReadSingle();
			GravityFocus = reader.ReadSingle();
			RotationSpeed = reader.ReadSingle();
			RotationAttraction = reader.ReadSingle();
			Randomness = BinaryStreamHelpers.Read<Float2>(reader);
			DragStrength = reader.ReadSingle();
			MultiplyBySize = reader.ReadBoolean();
			MultiplyByVelocity = reader.ReadBoolean();

			// The identifier sits between the two bools and the two vector floats; moving it in
			// only one method would misalign VectorSpeed and VectorAttraction on read.
			VolumeTexture = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);

			VectorSpeed = reader.ReadSingle();
			VectorAttraction = reader.ReadSingle();
		}

		public void Write(IBinaryWriter writer)
		{
			writer.Write(Shape);
			writer.Write(StartRange);
			writer.Write(EndRange);
			BinaryStreamHelpers.Write(writer, Direction);
			writer.Write(GravityStrength);
			writer.Write(GravityFocus);
			writer.Write(RotationSpeed);
			writer.Write(RotationAttraction);
			BinaryStreamHelpers.Write(writer, Randomness);
			writer.Write(DragStrength);
			writer.Write(MultiplyBySize);
			writer.Write(MultiplyByVelocity);

			// A null VolumeTexture is written as HoloComponentIdentifier.Nothing, so reading it
			// back yields Nothing where null had been set.
			BinaryStreamHelpers.Write(writer, VolumeTexture ?? HoloComponentIdentifier.Nothing);

			writer.Write(VectorSpeed);
			writer.Write(VectorAttraction);
		}
	}
	#endregion

	#region ParticleSystemCustomData
	/// <summary>
	/// Mode, a four-component vector and a Color4 are written and read in that order; this uses
	/// Color4 rather than the Color4F of the gradient class, so the type must match in both
	/// methods.
	/// </summary>
	public class ParticleSystemCustomData : IBinaryStreamSerializable
	{
		public int Mode { get; set; } = 0;
		public Float4 Vector { get; set; } = Float4.Origin;
		public Color4 Color { get; set; } = Color4.White;

		public void Write(IBinaryWriter writer)
		{
			writer.Write(Mode);
			BinaryStreamHelpers.Write(writer, Vector);
			BinaryStreamHelpers.Write(writer, Color);
		}

		public void Read(IBinaryReader reader)
		{
			Mode = reader.ReadInt32();
			Vector = BinaryStreamHelpers.Read<Float4>(reader);
			Color = BinaryStreamHelpers.Read<Color4>(reader);
		}
	}
	#endregion

	#region ParticleSubEmitter
	//class of particle subemitter data
	public class ParticleSubEmitter : IBinaryStreamSerializable
	{
		public HoloComponentIdentifier SubEmitter { get; set; } = new HoloComponentIdentifier();
		public int Type { get; set; } = 0;
		public int Properties { get; set; } = 0;
		public float Probability { get; set; } = 0;

		public void Read(IBinaryReader reader)
		{
			SubEmitter = BinaryStreamHelpers.Read<HoloComponentIdentifier>(reader);
			Type = reader.ReadInt32();
			Properties = reader.ReadInt32();
			Probability = reader.ReadSingle();
		}

		public void Write(IBinaryWriter writer)
		{
			// Like ForceField, a null SubEmitter is written as HoloComponentIdentifier.Nothing,
			// while the property's own default is a newly constructed identifier.
			BinaryStreamHelpers.Write(writer, SubEmitter ?? HoloComponentIdentifier.Nothing);
			writer.Write(Type);
			writer.Write(Properties);
			writer.Write(Probability);
		}
	}
	#endregion
}
