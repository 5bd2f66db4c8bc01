// Part of the stand-in for the absent Velletra.Base library.
using System.Collections.Generic;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// A loaded model: a list of named meshes, each with its material.
    /// </summary>
    public class Model
    {
        public List<ModelComponent> Components { get; } = new List<ModelComponent>();
    }

    /// <summary>
    /// One part of a model: a mesh drawn with one material.
    /// </summary>
    public class ModelComponent
    {
        public string Name { get; set; }
        public Mesh Mesh { get; set; }
        public MaterialInfo Material { get; set; }
    }
}
