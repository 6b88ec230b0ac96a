/*
 * Static factory methods that build ordered partitioners over an enumerable source. Each overload
 * passes its arguments unchanged to a constructor of the generic ChunkPartitioner<TSource> in the
 * global namespace and returns the result as an OrderablePartitioner<TSource>, so all chunk sizing
 * and argument checks are done by that type.
 */
using System.Collections.Generic;

namespace System.Collections.Concurrent.Partitioners
{
    public static class ChunkPartitioner
    {
        public static OrderablePartitioner<TSource> Create<TSource>(
            IEnumerable<TSource> source,
            Func<int, int> nextChunkSizeFunc
        )
        {
            // The global:: prefix makes the name resolve to the generic type in the global
            // namespace, not to a type in this namespace.
            return new global::ChunkPartitioner<TSource>(source, nextChunkSizeFunc);
        }

        public static OrderablePartitioner<TSource> Create<TSource>(
            IEnumerable<TSource> source,
            int chunkSize
        )
        {
            return new global::ChunkPartitioner<TSource>(source, chunkSize);
        }

        public static OrderablePartitioner<TSource> Create<TSource>(
            IEnumerable<TSource> source,
            int minChunkSize,
            int maxChunkSize
        )
        {
            return new global::ChunkPartitioner<TSource>(source, minChunkSize, maxChunkSize);
        }
    }
}
