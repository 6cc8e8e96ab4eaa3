// Stand-in for Unity.Interception (not served by the registry): the sequence helper the parts call.
using System;
using System.Collections.Generic;

namespace Unity.Interception.Utilities
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action for each item in turn.</summary>
        public static void ForEach<TItem>(this IEnumerable<TItem> enumeration, Action<TItem> action)
        {
            foreach (var item in enumeration)
            {
                action(item);
            }
        }
    }
}
