/*
 * Upgrades a tree whose root metadata reports a version older than the split version. It
 * recomputes the overall bounds, and if the metadata marks the content as recentered, it recenters
 * from those bounds and computes them again.
 */
using Velletra.Holo.HoloComponents;
using System.Linq;
using System;
using Velletra.Base.Math;

namespace Velletra.Holo
{
    public static class HoloUpgrader
    {

        /// <summary>
        /// Files older than HOLO_VelletraHoloSplit need the full upgrade pass.
        /// </summary>
        public static bool RequiresFullHoloUpgrading(Version filever)
        {
            return filever < HoloIO.HOLO_VelletraHoloSplit;
        }

        public static void ExecuteUpgrade(HoloRoot root)
        {
            if (root.RootMetadata.ReadHoloVersion < HoloIO.HOLO_VelletraHoloSplit)
            {
                root.RootMetadata.OverallBounds = Velletra.Holo.TransformNodeBoundsWriteHelper.CalculateAbsoluteBoundingBox(root);

                // FirstOrDefault yields null when no entry has this key, and the null-conditional
                // check below then treats the content as not recentered.
                var recenter = root.RootMetadata.Metadata.FirstOrDefault(m => m.Key == "Recentered");
                if (recenter?.Value == "true")
                {
                    Velletra.Holo.HoloPreprocessing.RecenterAllGivenBounds(root, root.RootMetadata.OverallBounds);
                    root.RootMetadata.OverallBounds = Velletra.Holo.TransformNodeBoundsWriteHelper.CalculateAbsoluteBoundingBox(root);
                }
            }
        }
    }
}
