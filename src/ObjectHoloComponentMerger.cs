/*
 * Finds the first non-skinned object component on a node whose material list and offset transform
 * match the given ones.
 */
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Holo
{
	public static class ObjectHoloComponentMerger
	{
		public static ObjectHoloStreamComponent FindMatchingObjectComponent(IHoloNode node,
																			List<HoloComponentIdentifier> materialIds,
			                                                                Matrix34 offsetTransform)
		{
			// Materials are compared in order, so the same ids in another order do not match;
			// Matrix34.Matches decides the transform test, and no match gives null.
			return node.ComponentsOfType<ObjectHoloStreamComponent>().FirstOrDefault(o => !(o is SkinnedObjectHoloStreamComponent) &&
			                                                                              (o.Materials.SequenceEqual(materialIds)) &&
			                                                                              (Matrix34.Matches(o.OffsetTransform, offsetTransform)));
		}
	}
}
