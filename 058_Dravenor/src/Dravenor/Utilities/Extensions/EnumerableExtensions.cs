using System;
using System.Linq;
using System.Collections.Generic;

namespace Dravenor.Utilities.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence is not null and has at least one item.
        /// </summary>
        public static bool AnyOrEmpty<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>
        /// The items ordered by the comparison given; equal items keep their order.
        /// </summary>
        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> items, Comparison<T> comparison)
        {
            return items.OrderBy(item => item, new ComparisonComparer<T>(comparison));
        }

        /// <summary>
        /// True when the sequence is null or has no item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// Splits the items, in order, into lists of at most size items.
        /// </summary>
        public static IEnumerable<List<T>> Partition<T>(this IEnumerable<T> items, int size)
        {
            var partition = new List<T>(size);
            foreach (var item in items)
            {
                partition.Add(item);
                if (partition.Count < size) continue;
                yield return partition;
                partition = new List<T>(size);
            }

            if (partition.Count > 0) yield return partition;
        }

    }
}
