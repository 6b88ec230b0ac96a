/*
 * Thread-safe store from names to values. Keys match case-insensitively under the invariant
 * culture, so Color and COLOR name the same entry.
 */
using System;
using System.Collections.Concurrent;

namespace Obrotro.GroupPolicy.Utilities
{
    public sealed class PlainPropertyBag
    {
        public ConcurrentDictionary<string, object> Properties { get; }

        public PlainPropertyBag()
        {
            this.Properties = new ConcurrentDictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
        }

        public void Set<T>(string name, T value)
        {
            this.Properties.AddOrUpdate(name, value, (s, o) => value);
        }

        /// <summary>
        /// Returns default(T) for a missing name. A stored value of another type throws
        /// InvalidCastException, for example a boxed int read as long.
        /// </summary>
        public T Get<T>(string name)
        {
            object value;

            if (!this.Properties.TryGetValue(name, out value))
            {
                return default(T);
            }

            return (T) value;
        }

        public void Clear()
        {
            this.Properties.Clear();
        }
    }
}
