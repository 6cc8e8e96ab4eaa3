using System.Collections.Generic;

namespace QUAVABEX.Collections
{
    public static class CollectionTools
    {
        /// <summary>
        ///     Adds all of the items in the source collection in the destination collection.
        /// </summary>
        /// <param name="destination">The collection where the items will be added in.</param>
        /// <param name="source">The collection that contains the items that will be copied.</param>
        /// <typeparam name="T">The inner type of the ranges.</typeparam>
        public static void AddRange<T>(this ICollection<T> destination, IEnumerable<T> source)
        {
            // Items are added one by one in source order. If Add throws partway through, the items
            // added before it stay in destination.
            foreach (var item in source)
            {
                destination.Add(item);
            }
        }
    }
}
