using System.Collections.Generic;
using Velletra.Base.Graphics;
using Velletra.Base.Net;

namespace Velletra.Holo
{
    /// <summary>
    /// A part of the scene tree: its own id, its parent's id, its type id and the ids it depends
    /// on, written and read as one record.
    /// </summary>
    public interface IHoloStreamComponent : IBinaryStreamSerializable
    {
        HoloComponentIdentifier ComponentId { get; set; }
        HoloComponentIdentifier ParentComponentId { get; set; }
        HoloTypeIdentifier ComponentTypeId { get; }
        int DependencyOrder { get; }
        IEnumerable<HoloComponentIdentifier> Dependencies { get; }
    }

    /// <summary>
    /// A place in the scene tree that can be queried for its components: a node, or the root.
    /// </summary>
    public interface IHoloNode
    {
        T AsType<T>() where T : class, IHoloStreamComponent;
        IEnumerable<T> ComponentsOfType<T>() where T : class, IHoloStreamComponent;
        T ComponentOfType<T>() where T : class, IHoloStreamComponent;
        IEnumerable<HoloNode> EnumerateAllChildrenDepthFirst();
    }

    /// <summary>
    /// A component with a name, unique among its siblings when made with GetUniqueSiblingName.
    /// </summary>
    public interface INamedHoloStreamComponent : IHoloStreamComponent
    {
        string Name { get; }
    }

    /// <summary>
    /// A component that lists the materials it is drawn with.
    /// </summary>
    public interface IMaterialReferencingHoloStreamComponent : IHoloStreamComponent
    {
        List<HoloComponentIdentifier> Materials { get; }
    }

    /// <summary>
    /// Builds a texture component in a holo from an image file.
    /// </summary>
    public interface ITextureBuilder
    {
        HoloComponentIdentifier BuildTextureComponentFromFile(HoloRoot root, string imagePath, out bool isTransparent, bool textureAvailable = true);
    }

    /// <summary>
    /// A mesh stored by its parameters alone and built on demand.
    /// </summary>
    public interface IProceduralMesh : IBinaryStreamSerializable
    {
        Mesh BuildProceduralMesh();
    }
}
