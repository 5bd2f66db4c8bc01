/*
 * Exercises HoloRoot, which indexes components by id in NodesById and keeps its top-level nodes in
 * Roots. The tests cover creating components under parents, lookups, reparenting, destruction,
 * cloning, sibling naming and asset cleanup. Each test builds a fresh root, so no state is shared
 * between tests. The helpers set names through reflection, map a component to its node through
 * NodesById, and flatten a subtree into its names in depth-first order so assertions can compare
 * whole sequences.
 */
using System.Linq;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using Xunit;

namespace Velletra.Holo.Tests
{
    public class HoloRootTests
    {
        /// <summary>
        /// Sets Name by reflection on the static type T, so T must expose a public settable Name
        /// property. The same instance is returned, which lets the call wrap creation directly.
        /// </summary>
        static T Named<T>(T component, string name) where T : INamedHoloStreamComponent
        {
            typeof(T).GetProperty("Name").SetValue(component, name);
            return component;
        }

        /// <summary>
        /// Looks the node up by the component's id in NodesById, so it is only used for components
        /// that are still in the tree.
        /// </summary>
        static HoloNode Node(HoloRoot root, IHoloStreamComponent c) => root.NodesById[c.ComponentId];

        /// <summary>
        /// The starting node comes first in the enumeration, as the expected A, B, C sequence from
        /// A shows. Every component in the subtree must implement INamedHoloStreamComponent or the
        /// cast throws.
        /// </summary>
        static string[] Names(HoloNode node) => node.EnumerateAllChildrenDepthFirst().Select(n => ((INamedHoloStreamComponent)n.Component).Name).ToArray();

        [Fact]
        public void CreateQueryMoveAndDestroyKeepRootsAndIndexInStep()
        {
            // A new root already holds a RootMetadata component, which is why it is the only key
            // left after every user node is destroyed below.
            var root = new HoloRoot();
            // CreateNewComponent is called with a parent component here and with a parent id on
            // the next line, so both overloads are covered.
            var a = Named(root.CreateNewRootComponent<TransformNodeHoloStreamComponent>(), "A");
            var b = Named(root.CreateNewComponent<TransformNodeHoloStreamComponent>(a), "B");
            var c = Named(root.CreateNewComponent<ObjectHoloStreamComponent>(b.ComponentId), "C");
            var nodeA = Node(root, a);

            // The Nothing identifier maps to the HoloRoot itself, while a default-constructed
            // identifier finds no node, so the two values are not interchangeable.
            Assert.Same(root, root.FindNode(HoloComponentIdentifier.Nothing));
            Assert.Null(root.FindNode(new HoloComponentIdentifier()));
            Assert.Same(b, root.FindParent(c.ComponentId).Component);
            // A top-level node has no parent node, so FindParent returns null rather than the
            // HoloRoot.
            Assert.Null(root.FindParent(nodeA));
            Assert.Equal(new[] { "A", "B", "C" }, Names(nodeA));
            // ComponentsOfType looks only at direct children, so B is found but neither A nor the
            // grandchild C. RecursiveComponentsOfType below includes the starting node, which
            // gives A and B.
            Assert.Equal(new[] { b }, nodeA.ComponentsOfType<TransformNodeHoloStreamComponent>());
            Assert.Null(nodeA.ComponentOfType<ObjectHoloStreamComponent>());
            Assert.Same(c, Node(root, b).ComponentOfType<ObjectHoloStreamComponent>());
            Assert.Equal(new[] { a, b }, nodeA.RecursiveComponentsOfType<TransformNodeHoloStreamComponent>());
            Assert.Equal(new[] { c }, root.RecursiveComponentsOfType<ObjectHoloStreamComponent>());

            // Moving C from B to A leaves the depth-first order unchanged because C becomes A's
            // last child after B, but B loses its only child.
            root.MoveComponentToNewParent(c, a.ComponentId);
            Assert.Equal(new[] { "A", "B", "C" }, Names(nodeA));
            Assert.Empty(Node(root, b).Children);
            Assert.Same(a, root.FindParent(c.ComponentId).Component);

            // Reparenting to an invalid identifier turns C into a top-level node and clears its
            // parent id.
            root.MoveComponentToNewParent(c, new HoloComponentIdentifier());
            Assert.Contains(Node(root, c), root.Roots);
            Assert.False(c.ParentComponentId.IsValid());

            // C is put back under B so that destroying A must remove the whole subtree. Only the
            // metadata component may remain, both in the index and in Roots.
            root.MoveComponentToNewParent(c, b.ComponentId);
            root.DestroyComponent(a.ComponentId);
            Assert.Equal(new[] { root.RootMetadata.ComponentId }, root.NodesById.Keys);
            Assert.Equal(new IHoloStreamComponent[] { root.RootMetadata }, root.Roots.Select(n => n.Component));
        }

        [Fact]
        public void CopiesAndClonesKeepContentAndGiveNewIdsWhereTheyShould()
        {
            var root = new HoloRoot();
            var a = Named(root.CreateNewRootComponent<TransformNodeHoloStreamComponent>(), "A");
            var b = Named(root.CreateNewComponent<TransformNodeHoloStreamComponent>(a), "B");
            b.Transform = Matrix34.Translation(1, 2, 3);
            var c = Named(root.CreateNewComponent<ObjectHoloStreamComponent>(b), "C");
            var d = Named(root.CreateNewRootComponent<TransformNodeHoloStreamComponent>(), "D");

            // CloneComponent copies a single component, keeps its content such as the name, gives
            // it a new id and places it under the given parent.
            var cloneId = root.CloneComponent(c, a.ComponentId);
            Assert.NotEqual(c.ComponentId, cloneId);
            Assert.Equal("C", ((ObjectHoloStreamComponent)root.NodesById[cloneId].Component).Name);
            Assert.Same(a, root.FindParent(cloneId).Component);

            // The result shows A's children, not A itself, being copied under D. D's depth-first
            // names are D, B, the C under B, and the clone of C that sits directly under A.
            root.CloneSubtree(d.ComponentId, a.ComponentId);
            var nodeD = Node(root, d);
            Assert.Equal(new[] { "D", "B", "C", "C" }, Names(nodeD));
            // Skip(1) drops D itself. No copied id may also appear in A's subtree.
            Assert.Empty(nodeD.EnumerateAllChildrenDepthFirst().Skip(1).Select(n => n.Component.ComponentId).Intersect(Node(root, a).EnumerateAllChildrenDepthFirst().Select(n => n.Component.ComponentId)));
            // Each copied node must also be linked into its parent's child list, not only carry a
            // parent id.
            Assert.All(nodeD.EnumerateAllChildrenDepthFirst().Skip(1), n => Assert.Contains(n, root.FindParent(n).Children));

            // Cloning the whole root keeps every id, so ids can be compared across the two roots,
            // but the components are new objects.
            var copy = root.Clone();
            Assert.Equal(root.NodesById.Keys.OrderBy(k => k.ComponentId), copy.NodesById.Keys.OrderBy(k => k.ComponentId));
            Assert.Equal(b.ComponentId, copy.FindParent(c.ComponentId).Component.ComponentId);
            var copiedB = (TransformNodeHoloStreamComponent)copy.NodesById[b.ComponentId].Component;
            Assert.NotSame(b, copiedB);
            Assert.Equal(("B", b.Transform), (copiedB.Name, copiedB.Transform));

            // Unlike CloneComponent, the binary clone keeps the id and the parent id as well as
            // the content.
            var binary = b.CloneComponetUsingBinary();
            Assert.NotSame(b, binary);
            Assert.Equal((b.ComponentId, a.ComponentId, "B", b.Transform), (binary.ComponentId, binary.ParentComponentId, binary.Name, binary.Transform));
        }

        [Fact]
        public void UniqueSiblingNameTakesTheFirstFreeSuffix()
        {
            var root = new HoloRoot();
            var parent = root.CreateNewRootComponent<TransformNodeHoloStreamComponent>();
            // The parent has a child named Chair, and a second Chair is created at the top level.
            Named(root.CreateNewComponent<ObjectHoloStreamComponent>(parent), "Chair");
            Named(root.CreateNewRootComponent<TransformNodeHoloStreamComponent>(), "Chair");

            // A free name is returned unchanged. For a taken name the first suffix tried is _2,
            // both among the parent's children and at the top level reached through Nothing.
            Assert.Equal("Table", root.GetUniqueSiblingName("Table", parent.ComponentId));
            Assert.Equal("Chair_2", root.GetUniqueSiblingName("Chair", parent.ComponentId));
            Assert.Equal("Chair_2", root.GetUniqueSiblingName("Chair", HoloComponentIdentifier.Nothing));

            // Once Chair_2 also exists under the parent, the next free suffix is _3.
            Named(root.CreateNewComponent<ObjectHoloStreamComponent>(parent), "Chair_2");
            Assert.Equal("Chair_3", root.GetUniqueSiblingName("Chair", parent.ComponentId));
        }

        [Fact]
        public void CleanUpUnusedAssetsKeepsOnlyWhatAKeptMaterialUses()
        {
            var root = new HoloRoot();
            // There are two materials and four textures. Only used is referenced by an object.
            // sharedTexture is referenced by both materials, onlyUnusedTexture only by unused, and
            // the fourth texture by nothing.
            var used = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
            var unused = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
            var usedTexture = root.CreateNewRootComponent<TextureAssetHoloStreamComponent>();
            var sharedTexture = root.CreateNewRootComponent<TextureAssetHoloStreamComponent>();
            var onlyUnusedTexture = root.CreateNewRootComponent<TextureAssetHoloStreamComponent>();
            root.CreateNewRootComponent<TextureAssetHoloStreamComponent>();
            used.TextureParameters["MainTex"] = usedTexture.ComponentId;
            used.TextureParameters["NormalMap"] = sharedTexture.ComponentId;
            unused.TextureParameters["MainTex"] = onlyUnusedTexture.ComponentId;
            unused.TextureParameters["NormalMap"] = sharedTexture.ComponentId;
            var node = root.CreateNewRootComponent<TransformNodeHoloStreamComponent>();
            var user = root.CreateNewComponent<ObjectHoloStreamComponent>(node);
            user.Materials.Add(used.ComponentId);

            // Cleanup must remove unused, onlyUnusedTexture and the unreferenced texture, while
            // sharedTexture survives because the kept material still refers to it.
            root.CleanUpUnusedAssets();

            var kept = new IHoloStreamComponent[] { root.RootMetadata, used, usedTexture, sharedTexture, node, user }.Select(c => c.ComponentId);
            Assert.Equal(kept.OrderBy(id => id.ComponentId), root.NodesById.Keys.OrderBy(id => id.ComponentId));
            // Roots keep creation order with removed entries skipped. Take(5) leaves out user
            // because it is a child of node, not a root.
            Assert.Equal(kept.Take(5), root.Roots.Select(n => n.Component.ComponentId));
        }
    }
}
