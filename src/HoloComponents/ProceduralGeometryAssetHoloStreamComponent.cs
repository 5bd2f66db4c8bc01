using System.Collections.Generic;
using Velletra.Base.Net;

namespace Velletra.Holo.HoloComponents
{
	/// <summary>
	/// A geometry asset stored as the parameters of a procedural mesh: the mesh type, then the
	/// mesh's own fields. A capsule has no mesh class here and stores nothing after its type.
	/// </summary>
	public class ProceduralGeometryAssetHoloStreamComponent : AHoloStreamComponent
	{
		public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier(13);

		public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

		public enum ProceduralMeshType
		{
			Capsule = 0,
			Sphere = 1,
			Dome = 2,
			Plane = 3,
			CircularPlane = 4,
		}

		public ProceduralMeshType MeshType { get; set; } = ProceduralMeshType.Sphere;

		/// <summary>
		/// The procedural mesh of the type MeshType names.
		/// </summary>
		public IProceduralMesh Mesh { get; set; }

		public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

		internal override void DoRead(IBinaryReader reader)
		{
			MeshType = (ProceduralMeshType)reader.ReadInt32();
			switch (MeshType)
			{
				case ProceduralMeshType.Sphere: Mesh = new ProceduralMeshSphere(); break;
				case ProceduralMeshType.Dome: Mesh = new ProceduralMeshDome(); break;
				case ProceduralMeshType.Plane: Mesh = new ProceduralMeshPlane(); break;
				case ProceduralMeshType.CircularPlane: Mesh = new ProceduralMeshCircularPlane(); break;
				default: Mesh = null; break;
			}
			Mesh?.Read(reader);
		}

		internal override void DoWrite(IBinaryWriter writer)
		{
			writer.Write((int)MeshType);
			Mesh?.Write(writer);
		}
	}
}
