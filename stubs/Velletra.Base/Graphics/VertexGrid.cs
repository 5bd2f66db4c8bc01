// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections.Generic;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Finds earlier vertices near a position: a hash of cubic cells no smaller than the search
    /// tolerance, so a match within tolerance lies in the same or a neighbouring cell.
    /// </summary>
    internal sealed class VertexGrid
    {
        private readonly float cellSize;
        private readonly Dictionary<(long, long, long), List<int>> cells = new Dictionary<(long, long, long), List<int>>();

        public VertexGrid(float cellSize)
        {
            this.cellSize = cellSize;
        }

        /// <summary>
        /// The tolerance under which two positions of these vertices count as one: a millionth of the
        /// largest coordinate, so float rounding in generated rings and seams is absorbed.
        /// </summary>
        public static float PositionTolerance(List<Float3> vertices)
        {
            float largest = 0f;
            foreach (var v in vertices)
                largest = MathF.Max(largest, MathF.Max(MathF.Abs(v.X), MathF.Max(MathF.Abs(v.Y), MathF.Abs(v.Z))));
            return largest > 0f ? largest * 1e-6f : 1e-6f;
        }

        /// <summary>The first added index near position for which matches holds, or -1.</summary>
        public int Find(Float3 position, Func<int, bool> matches)
        {
            var (cx, cy, cz) = Cell(position);
            for (long x = cx - 1; x <= cx + 1; x++)
                for (long y = cy - 1; y <= cy + 1; y++)
                    for (long z = cz - 1; z <= cz + 1; z++)
                    {
                        if (!cells.TryGetValue((x, y, z), out var indices))
                            continue;
                        foreach (int index in indices)
                        {
                            if (matches(index))
                                return index;
                        }
                    }
            return -1;
        }

        public void Add(Float3 position, int index)
        {
            var key = Cell(position);
            if (!cells.TryGetValue(key, out var indices))
            {
                indices = new List<int>();
                cells.Add(key, indices);
            }
            indices.Add(index);
        }

        /// <summary>Maps each vertex to the first vertex within tolerance of its position.</summary>
        public static int[] GroupByPosition(List<Float3> vertices, float tolerance)
        {
            var grid = new VertexGrid(tolerance);
            var group = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                var p = vertices[i];
                int found = grid.Find(p, j => Near(vertices[j], p, tolerance));
                if (found < 0)
                {
                    grid.Add(p, i);
                    found = i;
                }
                group[i] = found;
            }
            return group;
        }

        public static bool Near(Float3 p, Float3 q, float tolerance)
        {
            return MathF.Abs(p.X - q.X) <= tolerance && MathF.Abs(p.Y - q.Y) <= tolerance && MathF.Abs(p.Z - q.Z) <= tolerance;
        }

        private (long, long, long) Cell(Float3 p)
        {
            return ((long)MathF.Floor(p.X / cellSize), (long)MathF.Floor(p.Y / cellSize), (long)MathF.Floor(p.Z / cellSize));
        }
    }
}
