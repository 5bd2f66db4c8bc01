/*
 * Checks component equality, matching an object among a transform node's children, and guessing a
 * texture type from a property name. The comparator tests expect equality to follow both the
 * component type and its data. The matching test builds near misses that each differ from the
 * wanted object in one respect.
 */
using System.Collections.Generic;
using Velletra.Base.Graphics.Image2D;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using Xunit;

namespace Velletra.Holo.Tests
{
    public class ComparisonTests
    {
        /// <summary>
        /// Builds paint components that differ only by PaintId, so a result can turn on data alone.
        /// </summary>
        private static PaintSourceBehaviourHoloComponent Paint(string id)
        {
            var p = new PaintSourceBehaviourHoloComponent();
            p.Data.PaintCategory = "Matte";
            p.Data.PaintId = id;
            return p;
        }

        [Fact]
        public void ComparatorComparesTypeAndData()
        {
            var comparer = new HoloComponentComparator();
            Assert.True(comparer.Equals(Paint("red"), Paint("red")));
            Assert.Equal(comparer.GetHashCode(Paint("red")), comparer.GetHashCode(Paint("red")));
            Assert.False(comparer.Equals(Paint("red"), Paint("blue")));
            // Both write no bytes, but their types differ.
            Assert.False(HoloComponentComparator.ComponentEquality(new CameraHoloStreamComponent(), new LightmapHoloStreamComponent()));
            // The set keeps one element because the comparator, not reference identity, decides
            // equality.
            Assert.Single(new HashSet<AHoloStreamComponent>(new[] { Paint("red"), Paint("red") }, comparer));
        }

        [Fact]
        public void FindMatchingObjectWantsSameMaterialsAndOffsetAndNoSkin()
        {
            var root = new HoloRoot();
            var parent = root.CreateNewRootComponent<TransformNodeHoloStreamComponent>();
            var m1 = new HoloComponentIdentifier();
            var m2 = new HoloComponentIdentifier();
            var offset = Matrix34.Translation(1, 2, 3);

            ObjectHoloStreamComponent Add(ObjectHoloStreamComponent o, Matrix34 m, params HoloComponentIdentifier[] mats)
            {
                o.Materials = new List<HoloComponentIdentifier>(mats);
                o.OffsetTransform = m;
                return o;
            }
            // Each of the next three objects differs from the match in one way: skinned type,
            // reversed material order, or identity offset; the fourth is expected back, so
            // material order counts and skinned objects are passed over.
            Add(root.CreateNewComponent<SkinnedObjectHoloStreamComponent>(parent), offset, m1, m2);
            Add(root.CreateNewComponent<ObjectHoloStreamComponent>(parent), offset, m2, m1);
            Add(root.CreateNewComponent<ObjectHoloStreamComponent>(parent), Matrix34.Identity, m1, m2);
            var match = Add(root.CreateNewComponent<ObjectHoloStreamComponent>(parent), offset, m1, m2);

            var node = root.FindNode(parent.ComponentId);
            Assert.Same(match, ObjectHoloComponentMerger.FindMatchingObjectComponent(node, new List<HoloComponentIdentifier> { m1, m2 }, offset));
            // A list holding only m1 matches none, so a subset of the materials is not enough.
            Assert.Null(ObjectHoloComponentMerger.FindMatchingObjectComponent(node, new List<HoloComponentIdentifier> { m1 }, offset));
        }

        [Fact]
        public void TextureTypeIsGuessedFromPropertyName()
        {
            // Three known property names map as shown; a name that is none of them gives Unknown.
            Assert.Equal(ImageTextureTypeEnum.Normal, MaterialComponentExtensions.GuessTextureTypeByPropertyName("_BumpMap"));
            Assert.Equal(ImageTextureTypeEnum.Metallic, MaterialComponentExtensions.GuessTextureTypeByPropertyName("_MetallicMap"));
            Assert.Equal(ImageTextureTypeEnum.Color, MaterialComponentExtensions.GuessTextureTypeByPropertyName("_MainTex"));
            Assert.Equal(ImageTextureTypeEnum.Unknown, MaterialComponentExtensions.GuessTextureTypeByPropertyName("_Wobble"));
        }
    }
}
