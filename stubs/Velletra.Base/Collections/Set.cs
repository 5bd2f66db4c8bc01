// Part of the stand-in for the absent Velletra.Base library.
using System.Collections.Generic;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// A set of distinct items; membership follows the items' Equals and GetHashCode.
    /// </summary>
    public class Set<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        public bool Contains(T item) => items.Contains(item);

        /// <summary>Adds the item; an item already present is left as it is.</summary>
        public void Insert(T item) => items.Add(item);
    }
}
