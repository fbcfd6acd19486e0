/*
 * Copies any LINQ grouping into a concrete, serializable object. The constructor captures the key
 * and a list of the elements once, and both enumerators then replay that list.
 */
#region //Namespaces
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace AdminStudio.Utilities.Helpers
{
    // Serializable, fully-implemented grouping class
    [Serializable]
    public class SerializableGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        /// <summary>
        /// Filled once from grouping.ToList(). A lazily built source is enumerated at that point,
        /// and later changes to it are not seen.
        /// </summary>
        private readonly List<TElement> _elements;

        public SerializableGrouping(IGrouping<TKey, TElement> grouping)
        {
            if (grouping == null) throw new ArgumentNullException("null grouping not allowed.");

            Key = grouping.Key;
            // Just enumerate elements and store
            _elements = grouping.ToList();
        }

        public TKey Key { get; private set; }

        // Standard IEnumerable<T> methods
        public IEnumerator<TElement> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
