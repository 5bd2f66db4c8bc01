using System.Collections.Generic;
using System.IO;
using Velletra.Base.Net;
using System;
using Velletra.Base.Serialization;
using Velletra.Holo.HoloComponents;
using Velletra.Base.Math;
using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Holo
{
    /// <summary>
    /// Wraps one component in the scene tree; the node owns its Children list, while the link to
    /// the parent lives only in Component.ParentComponentId.
    /// </summary>
    public class HoloNode : IHoloNode
    {
        public IHoloStreamComponent Component { get; set; }

        public T AsType<T>() where T : class, IHoloStreamComponent
        {
            return Component as T;
        }

        public IEnumerable<HoloNode> EnumerateAllChildrenDepthFirst()
        {
            // Depth first over this node's subtree, with this node itself yielded first.
            return this.AsDepthFirstEnumerable(n => n.Children);
        }

        public List<HoloNode> Children { get; set; } = new List<HoloNode>();

        /// <summary>
        /// All components of type T among the direct children of this node
        /// </summary>
        public IEnumerable<T> ComponentsOfType<T>() where T : class, IHoloStreamComponent => Children.Select(c => c.Component).Where(c => c is T).Cast<T>();

        /// <summary>
        /// All direct children of this node whose component is of type T
        /// </summary>
        public IEnumerable<HoloNode> NodesOfType<T>() where T : class, IHoloStreamComponent => Children.Where(t => t.Component is T);

        
        /// <summary>
        /// First component in this node of type T, no recursion
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T ComponentOfType<T>() where T : class, IHoloStreamComponent
        {
            // Returns null both when no child matches and when the match is not of type T after
            // the cast.
            return Children.FirstOrDefault(c => c.Component is T)?.Component as T;
        }

        /// <summary>
        /// All components in all children of this node of type T, recursively
        /// </summary>
        public IEnumerable<T> RecursiveComponentsOfType<T>() where T : class, IHoloStreamComponent
        {
            return EnumerateAllChildrenDepthFirst().Select(n => n.Component).OfType<T>();
        }

        public override string ToString()
        {
            return "Node: " + Component?.ToString();
        }
    }

    /// <summary>
    /// Holds the whole scene: top-level nodes in Roots plus a flat NodesById index; every create,
    /// copy, clone, move and destroy must keep both in step.
    /// </summary>
    public class HoloRoot : IHoloNode
    {
        /// <summary>
        /// Looked up among the roots on every access, so after a file load it returns whichever
        /// metadata component is first in Roots.
        /// </summary>
        public RootMetadataHoloStreamComponent RootMetadata => ComponentOfType<RootMetadataHoloStreamComponent>();


        public List<HoloNode> Roots { get; set; } = new List<HoloNode>();

        public Dictionary<HoloComponentIdentifier, HoloNode> NodesById { get; private set; } = new Dictionary<HoloComponentIdentifier, HoloNode>();

        private RootMetadataHoloStreamComponent defaultMetadata; //stored here to enable the model to hotswap it when loading our file

        public HoloRoot()
        {
            // Every new root starts with its own metadata component, which InsertLoadedComponent
            // drops once a metadata component is loaded.
            defaultMetadata = CreateNewRootComponent<RootMetadataHoloStreamComponent>();
        }

        public IHoloNode FindNode(HoloComponentIdentifier id)
        {
            // A null or invalid id means "the root itself", so callers can pass a parent id of
            // Nothing and get this HoloRoot back.
            if (id == null || !id.IsValid())
            {
                return this;
            }
            if (NodesById.TryGetValue(id, out var node))
            {
                return node;
            }
            return null;
        }

        public void InsertLoadedComponent(HoloNode node)
        {
            // Destroys the default metadata when any metadata node is inserted; defaultMetadata is
            // never cleared, so a later metadata insert calls destroy again on an id no longer in
            // the index, which then returns without change.
            if (node.Component is RootMetadataHoloStreamComponent && defaultMetadata != null)
                DestroyComponent(defaultMetadata); //swap the metadata it created with the one we're reading, for when we're reading from a file

            // A duplicate id overwrites the index entry, but the old node stays in its parent's
            // Children or in Roots.
            if(NodesById.ContainsKey(node.Component.ComponentId))
                NodesById[node.Component.ComponentId] = node;
            else
                NodesById.Add(node.Component.ComponentId, node);
        }


        #region component generation and sync methods

        public T CreateNewRootComponent<T>() where T: class, IHoloStreamComponent, new()
        {
            return CreateNewComponent<T>(HoloComponentIdentifier.Nothing);
        }

        public T CreateNewComponent<T>(HoloNode withParent) where T : class, IHoloStreamComponent, new()
        {
            return CreateNewComponent<T>(withParent?.Component?.ComponentId ?? HoloComponentIdentifier.Nothing);
        }
        public T CreateNewComponent<T>(IHoloStreamComponent withParent) where T : class, IHoloStreamComponent, new()
        {
            return CreateNewComponent<T>(withParent?.ComponentId ?? HoloComponentIdentifier.Nothing);
        }

        public T CreateNewComponent<T>(HoloComponentIdentifier withParent) where T : class, IHoloStreamComponent, new()
        {
            // Falls back to a root component when no parent id is given; CreateNewRootComponent
            // passes Nothing, which is not null, so this does not recurse.
            if (withParent == null)
                return CreateNewRootComponent<T>();

            var newNode = new HoloNode { Component = new T() };

            newNode.Component.ParentComponentId = withParent ?? HoloComponentIdentifier.Nothing;
            // A parent id that is not in the index puts the new node in Roots while its
            // ParentComponentId still names that missing parent.
            if (withParent != null && NodesById.ContainsKey(withParent))
                NodesById[withParent].Children.Add(newNode);
            else
                Roots.Add(newNode);

            InsertLoadedComponent(newNode);

            return (T)newNode.Component;
        }

        /// <summary>
        /// Copies by writing to and reading back from a memory stream, so the copy keeps the same
        /// ComponentId and parent id; inserting into the same root replaces the original's index
        /// entry.
        /// </summary>
        public IHoloStreamComponent CopyComponent(IHoloStreamComponent component)
        {
            var ms = new MemoryStream();
            var bw = new VersionedBinaryWriter(ms, HoloIO.HOLO_Current);
            component.Write(bw);
            ms.Seek(0, SeekOrigin.Begin);
            var br = new VersionedBinaryReader(ms);
            var newc = new HoloNode { Component = HoloIOTypesFactory.ConstructComponent(component.ComponentTypeId) };

            newc.Component.Read(br);

            // The parent must already be indexed, otherwise the copy lands in Roots; Clone relies
            // on this by copying parents before children.
            if (FindNode(newc.Component.ParentComponentId) != null && NodesById.ContainsKey(newc.Component.ParentComponentId))
                NodesById[newc.Component.ParentComponentId].Children.Add(newc);
            else
                Roots.Add(newc);

            InsertLoadedComponent(newc);

            return newc.Component;
        }
        /// <summary>
        /// Clones a component from one place in metadata to another
        /// </summary>
        /// <param name="component"></param>
        /// <returns>The new component's ID</returns>
        public HoloComponentIdentifier CloneComponent(IHoloStreamComponent component, HoloComponentIdentifier newParent = null)
        {
            var ms = new MemoryStream();
            var bw = new VersionedBinaryWriter(ms, HoloIO.HOLO_Current);
            component.Write(bw);
            ms.Seek(0, SeekOrigin.Begin);
            var br = new VersionedBinaryReader(ms);
            var newc = new HoloNode { Component = HoloIOTypesFactory.ConstructComponent(component.ComponentTypeId) };

            newc.Component.Read(br);

            //generate a new id for this component, we've just created a copy
            newc.Component.ComponentId = new HoloComponentIdentifier();

            //assign a new parent if given one.  Otherwise keep it as is so it can be added back where it was.
            if (newParent != null)
                newc.Component.ParentComponentId = newParent;

            if (FindNode(newc.Component.ParentComponentId) != null && NodesById.ContainsKey(newc.Component.ParentComponentId))
                NodesById[newc.Component.ParentComponentId].Children.Add(newc);
            else
                Roots.Add(newc);

            InsertLoadedComponent(newc);

            return newc.Component.ComponentId;
        }

        #endregion

        #region data accessors

        public T AsType<T>() where T : class, IHoloStreamComponent
        {
            return null;
        }

        public IEnumerable<HoloNode> EnumerateAllChildrenDepthFirst()
        {
            return Roots.AsDepthFirstEnumerable(n => n.Children);
        }
        /// <summary>
        /// Sorts roots by DependencyOrder and passes the same set through every recursion, so each
        /// node is yielded once and never before its parent or its indexed dependencies.
        /// </summary>
        public IEnumerable<HoloNode> EnumerateAllChildrenDepthAndDependencyFirst(
            Velletra.Base.Collections.Set<HoloComponentIdentifier> enumeratedSet)
        {
            var sortedRoots = Roots.OrderBy(n => n.Component.DependencyOrder).ToList();
            foreach (var node in sortedRoots)
            {
                foreach (var child in DoEnumerateAllChildrenDepthAndDependencyFirst(node, enumeratedSet))
                {
                    yield return child;
                }
            }

        }

        private IEnumerable<HoloNode> DoEnumerateAllChildrenDepthAndDependencyFirst(
            HoloNode node,
            Velletra.Base.Collections.Set<HoloComponentIdentifier> enumeratedSet)
        {
            // With a null argument each recursive call builds its own set, so duplicates across
            // branches are no longer filtered; pass a set to get each node once.
            enumeratedSet = enumeratedSet ?? new Velletra.Base.Collections.Set<HoloComponentIdentifier>();

            // Marking the node before visiting its dependencies stops dependency cycles from
            // recursing forever.
            if (enumeratedSet.Contains(node.Component.ComponentId))
            {
                yield break;
            }
            enumeratedSet.Insert(node.Component.ComponentId);

            // The parent is treated as the first dependency, so a node that is reached through a
            // dependency still comes after its parent.
            var dependencies = node.Component.ParentComponentId.And(node.Component.Dependencies);
            foreach (var dependency in dependencies)
            {
                if (dependency != null && dependency.IsValid())
                    if (!enumeratedSet.Contains(dependency))
                    {
                        // A dependency inside this node's own subtree comes after it, with its children.
                        if (NodesById.TryGetValue(dependency, out var depNode) && !node.EnumerateAllChildrenDepthFirst().Contains(depNode))
                        {
                            foreach (var depChild in DoEnumerateAllChildrenDepthAndDependencyFirst(depNode, enumeratedSet))
                            {
                                yield return depChild;
                            }
                        }
                    }
            }


            //now enumerate this parent and its children
            yield return node;

            var childs = node.Children.OrderBy(n => n.Component.DependencyOrder).ToList();
            foreach (var child in childs)
            {
                foreach (var chld in DoEnumerateAllChildrenDepthAndDependencyFirst(child, enumeratedSet))
                {
                    yield return chld;
                }
            }
        }


        /// <summary>
        /// All root components of type T
        /// </summary>
        public IEnumerable<T> ComponentsOfType<T>() where T : class, IHoloStreamComponent => Roots.Select(c => c.Component).Where(c => c is T).Cast<T>();

        /// <summary>
        /// All root nodes whose component is of type T
        /// </summary>
        public IEnumerable<HoloNode> NodesOfType<T>() where T : class, IHoloStreamComponent => Roots.Where(t => t.Component is T);

        /// <summary>
        /// First component in this node of type T, no recursion
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T ComponentOfType<T>() where T : class, IHoloStreamComponent
        {
            return Roots.FirstOrDefault(c => c.Component is T)?.Component as T;
        }

        /// <summary>
        /// All components in all children of this node of type T, recursively
        /// </summary>
        public IEnumerable<T> RecursiveComponentsOfType<T>() where T : class, IHoloStreamComponent
        {
            return Roots.AsDepthFirstEnumerable(n => n.Children).Select(n => n.Component).Where(c => c is T).Cast<T>();
        }

        public HoloNode FindParent(HoloComponentIdentifier id)
        {
            var n = FindNode(id) as HoloNode;
            if (n == null)
                return null;

            var par = FindNode(n.Component.ParentComponentId) as HoloNode;
            if (par != null)
                return par;

            return null;
        }

        public HoloNode FindParent(HoloNode node)
        {
            // An invalid parent id means the node is a root, so null is returned rather than the
            // HoloRoot that FindNode would give.
            if (node == null || node.Component == null || !node.Component.ParentComponentId.IsValid()) return null;
            if (NodesById.TryGetValue(node.Component.ParentComponentId, out var parentNode))
                return parentNode;
            return null;
        }

        public void DestroyComponent(HoloComponentIdentifier id)
        {
            var child = FindNode(id) as HoloNode;
            if (child == null)
                return;

            DestroyComponent(child);
        }

        public void DestroyComponent(IHoloStreamComponent component)
        {
            if (component == null || !component.ComponentId.IsValid())
                return;

            //find this node
            HoloNode node;
            if (NodesById.TryGetValue(component.ComponentId, out node))
            {
                DestroyComponent(node);
            }
        }

        /// <summary>
        /// Children are destroyed first so every descendant leaves the index; the list is copied
        /// because each recursive call removes from child.Children.
        /// </summary>
        public void DestroyComponent(HoloNode child)
        {
            var parent = FindParent(child);

            //destroy all subcomponenets
            var cs = child.Children.ToList();
            foreach (var c in cs)
                DestroyComponent(c);

            NodesById.Remove(child.Component.ComponentId);

            if (parent != null)
                parent.Children?.Remove(child);
            else
                Roots.Remove(child);
        }



        /// <summary>
        /// Clones a node, depth first, to a new location
        /// </summary>
        /// <param name="newParent">The new parent of the clone.  There is one top level component with this id, and the rest are new created with it as an ancestor.</param>
        /// <param name="fromParent"></param>
        public void CloneSubtree(HoloComponentIdentifier newParent, HoloComponentIdentifier fromParent)
        {
            // Maps each source id to its clone's id; a child's parent is always cloned before it,
            // because the walk is depth first, so the lookup finds it.
            var convert_map = new Dictionary<HoloComponentIdentifier, HoloComponentIdentifier>();
            convert_map.Add(fromParent, newParent);

            //find the node
            var fromParentNode = FindNode(fromParent);
            // Throws if fromParent is not found, since FindNode then returns null.
            foreach (var node in fromParentNode.EnumerateAllChildrenDepthFirst())
            {
                if (node == fromParentNode)
                    continue;

                // Throws KeyNotFoundException if a child's ParentComponentId disagrees with where
                // it sits in the tree.
                var useparent = convert_map[node.Component.ParentComponentId];
                var newId = CloneComponent(node.Component, useparent);
                convert_map.Add(node.Component.ComponentId, newId);
            }
        }


        /// <summary>
        /// Copies in dependency order so each parent already exists in the clone when its children
        /// are copied; ids are kept, not renewed.
        /// </summary>
        public HoloRoot Clone()
        {
            var clone = new HoloRoot();
            var newSet = new Velletra.Base.Collections.Set<HoloComponentIdentifier>();
            foreach (var node in EnumerateAllChildrenDepthAndDependencyFirst(newSet))
            {
                clone.CopyComponent(node.Component);
            }

            return clone;
        }
        #endregion

        /// <summary>
        /// Keeps a material only if some object lists it as a dependency, and a texture only if
        /// some kept material lists it.
        /// </summary>
        public void CleanUpUnusedAssets()
        {
            var keptset = new HashSet<HoloComponentIdentifier>();
            var objects_with_materials = NodesById.Values.Where(n => n.Component is ObjectHoloStreamComponent);

            //find any objects that depend on materials, make sure those get included
            foreach (var objectNode in objects_with_materials)
            {
                if (objectNode.Component.Dependencies != null)
                    foreach (var dep in objectNode.Component.Dependencies)
                        keptset.Add(dep);
            }
            //and now run through all loaded materials
            var texturesset = new HashSet<HoloComponentIdentifier>();
            // Both lists are snapshots because DestroyComponent changes NodesById while they are
            // looped over.
            var existing_materials = new List<HoloNode>(NodesById.Values.Where(n => n.Component is GenericMaterialAssetHoloStreamComponent));
            foreach (var material in existing_materials)
            {
                if (!keptset.Contains(material.Component.ComponentId))
                {
                    //is not referenced, destroy it
                    DestroyComponent(material);
                }
                else if (material.Component.Dependencies != null)
                    foreach (var dep in material.Component.Dependencies)
                        texturesset.Add(dep);
            }

            //run through all textures
            var existing_textures = new List<HoloNode>(NodesById.Values.Where(n => n.Component is TextureAssetHoloStreamComponent));
            foreach (var texture in existing_textures)
            {
                if (!texturesset.Contains(texture.Component.ComponentId))
                {
                    //is not referenced, destroy it
                    DestroyComponent(texture);
                }
            }
        }

        public void MoveComponentToNewParent(IHoloStreamComponent component, HoloComponentIdentifier newParentId)
        {
            HoloNode child = null;
            if (!NodesById.TryGetValue(component.ComponentId, out child))
                return;

            HoloNode oldParent = null;
            // If the recorded parent is not indexed the node is assumed to be in Roots; if it is
            // in neither, Remove does nothing.
            NodesById.TryGetValue(component.ParentComponentId, out oldParent);

            HoloNode newParent = null;
            NodesById.TryGetValue(newParentId, out newParent);

            if (oldParent != null)
                oldParent.Children.Remove(child);
            else
                Roots.Remove(child);

            // An unknown newParentId turns the component into a root and resets its parent id to
            // Nothing.
            if (newParent != null)
            {
                newParent.Children.Add(child);
                component.ParentComponentId = newParent.Component.ComponentId;
            }
            else
            {
                Roots.Add(child);
                component.ParentComponentId = HoloComponentIdentifier.Nothing;
            }
        }


        public string GetUniqueSiblingName(
            string desiredName,
            HoloComponentIdentifier parentId)
        {
            var parentObj = FindNode(parentId);
            if (parentObj == null)
                return desiredName;

            // Looks only at direct children that are named components.
            var siblings = parentObj.ComponentsOfType<INamedHoloStreamComponent>().ToList();

            if (!siblings.Any(n => n.Name == desiredName))
                return desiredName;

            // Tries suffixes _2 up to _(n+1), where n is the sibling count; n siblings can take at
            // most n of those n+1 names, so one is always free. For example, 3 siblings "a", "a_2"
            // and "a_3" try _2, _3 and then _4.
            for (int i = 2; i <= siblings.Count + 1; ++i)
            {
                var tryname = $"{desiredName}_{i}";
                if (!siblings.Any(n => n.Name == tryname))
                    return tryname;
            }

            return $"{desiredName}{Base.Math.Rand.RandomString(4)}";
        }
    }
}
