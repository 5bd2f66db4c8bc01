// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections.Generic;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Extension methods over items, sequences, lists, dictionaries and byte arrays.
    /// </summary>
    public static class CollectionHelpers
    {
        /// <summary>The item followed by the sequence; a null sequence counts as empty.</summary>
        public static IEnumerable<T> And<T>(this T first, IEnumerable<T> rest)
        {
            yield return first;
            if (rest != null)
            {
                foreach (T item in rest)
                {
                    yield return item;
                }
            }
        }

        /// <summary>The sequence followed by the item; a null sequence counts as empty.</summary>
        public static IEnumerable<T> And<T>(this IEnumerable<T> first, T last)
        {
            if (first != null)
            {
                foreach (T item in first)
                {
                    yield return item;
                }
            }
            yield return last;
        }

        /// <summary>One sequence after the other; a null sequence counts as empty.</summary>
        public static IEnumerable<T> And<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first != null)
            {
                foreach (T item in first)
                {
                    yield return item;
                }
            }
            if (second != null)
            {
                foreach (T item in second)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The tree under the root in pre-order, root first. A node's children are read only after
        /// the node has been yielded, so children added to it by the caller are visited.
        /// </summary>
        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this T root, Func<T, IEnumerable<T>> children)
        {
            return AsDepthFirstEnumerable(new[] { root }, children);
        }

        /// <summary>
        /// Each root's tree in turn, in pre-order. A node's children are read only after the node has
        /// been yielded; a null child sequence counts as empty.
        /// </summary>
        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this IEnumerable<T> roots, Func<T, IEnumerable<T>> children)
        {
            var pending = new Stack<IEnumerator<T>>();
            pending.Push(roots.GetEnumerator());
            try
            {
                while (pending.Count > 0)
                {
                    IEnumerator<T> level = pending.Peek();
                    if (!level.MoveNext())
                    {
                        pending.Pop().Dispose();
                        continue;
                    }
                    T node = level.Current;
                    yield return node;
                    IEnumerable<T> below = children(node);
                    if (below != null)
                    {
                        pending.Push(below.GetEnumerator());
                    }
                }
            }
            finally
            {
                while (pending.Count > 0)
                {
                    pending.Pop().Dispose();
                }
            }
        }

        /// <summary>The list's items from last to first.</summary>
        public static IEnumerable<T> ReverseEnumerate<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                yield return list[i];
            }
        }

        /// <summary>The items before the first one that meets the condition; that item is not included.</summary>
        public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> items, Func<T, bool> stop)
        {
            foreach (T item in items)
            {
                if (stop(item))
                {
                    yield break;
                }
                yield return item;
            }
        }

        /// <summary>The value stored under the key, or null when the key is missing.</summary>
        public static TValue? Lookup<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : struct
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : null;
        }

        /// <summary>A 64-bit FNV-1a hash of the bytes' content: equal bytes give equal hashes.</summary>
        public static long ComputeBytesHash(this byte[] bytes)
        {
            ulong hash = 14695981039346656037UL;
            foreach (byte b in bytes)
            {
                hash = (hash ^ b) * 1099511628211UL;
            }
            return (long)hash;
        }
    }
}
