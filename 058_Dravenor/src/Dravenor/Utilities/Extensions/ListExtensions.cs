using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravenor.Utilities.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// A new list holding a clone of each item, in order.
        /// </summary>
        /// <summary>
        /// Sorts the list in place with the comparison given; equal items keep their order.
        /// </summary>
        public static void Sort<T>(this IList<T> items, Comparison<T> comparison)
        {
            var sorted = items.OrderBy(item => item, new ComparisonComparer<T>(comparison)).ToList();

            for (var i = 0; i < sorted.Count; i++)
            {
                items[i] = sorted[i];
            }
        }

        public static IList<T> Clone<T>(this IList<T> items) where T : ICloneable
        {
            return items.Select(item => (T)item.Clone()).ToList();
        }
    }
}
