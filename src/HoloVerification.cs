using Velletra.Base.Core;
using Velletra.Base.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velletra.Holo
{
	public class HoloComponentReadLengthMismatchException : System.Exception
	{
		public HoloComponentReadLengthMismatchException(string msg) : base(msg)
		{
		}
	}
	
	/// <summary>
	/// Equality conflation class that correctly examines HOLO component bytestrings prior to side-effect loader branching.
	/// </summary>
	public class HoloComponentComparator : IEqualityComparer<AHoloStreamComponent>
	{
		public static bool ComponentEquality(AHoloStreamComponent a, AHoloStreamComponent b)
		{
			// Different component types are never equal, even when they serialize to the same
			// bytes.
			if (!object.Equals(a.ComponentTypeId, b.ComponentTypeId))
				return false;
		
			MemoryStream ms = new MemoryStream();
			var writer = new VersionedBinaryWriter(ms, HoloIO.HOLO_Current);
			a.DoWrite(writer);
			
			MemoryStream bms = new MemoryStream();
			var bw = new VersionedBinaryWriter(bms, HoloIO.HOLO_Current);
			b.DoWrite(bw);

			// Only the written bytes are compared, not the stream's unused capacity.
			return System.Linq.Enumerable.SequenceEqual(ms.ToArray(), bms.ToArray());
		}
		
		public bool Equals(AHoloStreamComponent x, AHoloStreamComponent y)
		{
			return ComponentEquality(x, y);
		}

		/// <summary>
		/// Consistent with Equals because both hash and compare the same serialized bytes.
		/// </summary>
		public int GetHashCode(AHoloStreamComponent obj)
		{
			MemoryStream ms = new MemoryStream();
			var writer = new VersionedBinaryWriter(ms, HoloIO.HOLO_Current);
			obj.DoWrite(writer);

			return ComputeHash(ms.ToArray());
		}

		public static int ComputeHash(byte[] data)
		{
			//FNV-1a 32-bit hash over at most the first 16 bytes
			int hash = unchecked((int)0x811c9dc5);
			// Hashing only the first 16 bytes keeps it cheap; components that share a prefix
			// collide and fall back to the full Equals.
			var len = System.Math.Min(data.Length, 16);
			for(int i = 0; i < len; i++)
			{//Xor each byte into the 32-bit word, then multiply by the FNV prime
				hash = unchecked((hash ^ data[i]) * 0x01000193);
			}

			return hash;
		}
	}
	
}
