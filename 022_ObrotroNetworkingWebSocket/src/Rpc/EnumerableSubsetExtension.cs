/*
 * Splits a sequence into consecutive chunks of up to maxItemsCount items, keeping source order, so
 * only the last chunk can be shorter. It reads the source once through one enumerator and yields
 * each chunk lazily as a new list.
 */
using System;
using System.Collections.Generic;

namespace Obrotro.Networking.WebSocket.Rpc
{
    internal static class EnumerableSubsetExtension
    {
        public static IEnumerable<List<T>> SubsetsOf<T>(
            this IEnumerable<T> set,
            int maxItemsCount)
        {
            if (set == null)
                throw new ArgumentNullException("set");

            if (maxItemsCount <= 0)
                throw new ArgumentOutOfRangeException("maxItemsCount");

            using (IEnumerator<T> enumerator = set.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    List<T> subsetItems = new List<T>(maxItemsCount);

                    // The counter is decremented before MoveNext, so a full chunk stops without
                    // consuming the next item; e.g. 5 items with max 2 give [a,b], [c,d], [e].
                    int itemCounter = maxItemsCount;
                    do
                    {
                        subsetItems.Add(enumerator.Current);
                    } while (--itemCounter > 0 && enumerator.MoveNext());

                    yield return subsetItems;
                }
            }
        }
    }
}
