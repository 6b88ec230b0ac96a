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
        public static IList<T> Clone<T>(this IList<T> items) where T : ICloneable
        {
            return items.Select(item => (T)item.Clone()).ToList();
        }
    }
}
