/*
 * Splits any enumerable into chunks handed out to parallel consumers, pairing each item with its
 * position in the source as an orderable key. Every partition enumerator pulls from one shared
 * source enumerator under a lock, so items are claimed exactly once and keys are assigned in
 * source order. Chunk sizes come from a caller-supplied function fed the previous chunk size, with
 * a built-in doubling policy between a minimum and maximum. Static partitions count their live
 * enumerators so the shared source enumerator is disposed when the last one is disposed, while the
 * dynamic partition enumerable leaves that to its own Dispose.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

internal sealed class ChunkPartitioner<TSource> : OrderablePartitioner<TSource>
{
  private readonly IEnumerable<TSource> source;
  /// <summary>
  /// Maps the size of a partition's previous chunk (0 before the first chunk) to the size of its
  /// next one; any result of zero or less makes MoveNext throw.
  /// </summary>
  private readonly Func<int, int> nextChunkSize;

  public ChunkPartitioner(IEnumerable<TSource> source, Func<int, int> nextChunkSize)
    : base(true, true, true)
  {
    if (source == null)
    {
        var exststr1 = ResourceStringDecoder.DecodeString(-325519079);
        throw new ArgumentNullException(exststr1);
    }
    if (nextChunkSize == null)
    {
        var exststr2 = ResourceStringDecoder.DecodeString(-325519058);
        throw new ArgumentNullException(exststr2);
    }
    this.source = source;
    this.nextChunkSize = nextChunkSize;
  }

  public ChunkPartitioner(IEnumerable<TSource> source, int chunkSize)
    : this(source, chunkSize, chunkSize)
  {
  }

  /// <summary>
  /// The bounds check runs after the chained constructor has already built the size function, so
  /// bad bounds still throw but only once that work is done.
  /// </summary>
  public ChunkPartitioner(IEnumerable<TSource> source, int minChunkSize, int maxChunkSize)
    : this(source, ChunkPartitioner<TSource>.CreateChunkSizeFunction(minChunkSize, maxChunkSize))
  {
    if (minChunkSize <= 0 || minChunkSize > maxChunkSize)
    {
        var exststr3 = ResourceStringDecoder.DecodeString(-325519048);
        throw new ArgumentOutOfRangeException(exststr3);
    }
  }

  /// <summary>
  /// With minimum 4 and maximum 64, successive chunks are 4, 8, 16, 32, 64, 64 and so on.
  /// </summary>
  private static Func<int, int> CreateChunkSizeFunction(int minChunkSize, int maxChunkSize)
  {
    return new Func<int, int>(new ChunkPartitioner<TSource>.ChunkSizeBounds()
    {
      minChunkSize = minChunkSize,
      maxChunkSize = maxChunkSize
    }.ComputeChunkSize);
  }

  /// <summary>
  /// Each of the partitionCount enumerators draws from the same reference-counted enumerable, so
  /// they compete for chunks rather than splitting the source up front.
  /// </summary>
  public override IList<IEnumerator<KeyValuePair<long, TSource>>> GetOrderablePartitions(int partitionCount)
  {
    if (partitionCount <= 0)
    {
        var exststr4 = ResourceStringDecoder.DecodeString(-325518643);
      throw new ArgumentOutOfRangeException(exststr4);
    }
    IEnumerator<KeyValuePair<long, TSource>>[] enumeratorArray = new IEnumerator<KeyValuePair<long, TSource>>[partitionCount];
    IEnumerable<KeyValuePair<long, TSource>> partitionsInternal = this.CreateDynamicPartitions(true);
    for (int index = 0; index < partitionCount; ++index)
      enumeratorArray[index] = partitionsInternal.GetEnumerator();
    return enumeratorArray;
  }

  public override bool SupportsDynamicPartitions
  {
    get
    {
      return true;
    }
  }

  public override IEnumerable<KeyValuePair<long, TSource>> GetOrderableDynamicPartitions()
  {
    return new ChunkPartitioner<TSource>.DynamicPartitionEnumerable(this, false);
  }

  private IEnumerable<KeyValuePair<long, TSource>> CreateDynamicPartitions(bool referenceCounted)
  {
    return new ChunkPartitioner<TSource>.DynamicPartitionEnumerable(this, referenceCounted);
  }

  private sealed class ValueHolder
  {
    public int capturedValue;

    internal int GetCapturedValue(int ignored)
    {
      return this.capturedValue;
    }
  }

  private sealed class ChunkSizeBounds
  {
    public int minChunkSize;
    public int maxChunkSize;

    /// <summary>
    /// previousSize 0 on a partition's first call falls below the minimum and yields the minimum;
    /// doubling that wraps to a negative value is treated as reaching the maximum.
    /// </summary>
    internal int ComputeChunkSize(int previousSize)
    {
      if (previousSize < this.minChunkSize)
        return this.minChunkSize;
      if (previousSize >= this.maxChunkSize)
        return this.maxChunkSize;
      int doubled = previousSize * 2;
      if (doubled >= this.maxChunkSize || doubled < 0)
        return this.maxChunkSize;
      return doubled;
    }
  }

  private sealed class DynamicPartitionEnumerable : IEnumerable<KeyValuePair<long, TSource>>, System.Collections.IEnumerable, IDisposable
  {
    private readonly object syncRoot = new object();
    private readonly ChunkPartitioner<TSource> owner;
    /// <summary>
    /// One enumerator over the source, shared by every partition enumerator and only advanced while
    /// locked.
    /// </summary>
    private readonly IEnumerator<TSource> sharedEnumerator;
    /// <summary>
    /// Starts at -1 so the first item claimed gets key 0, giving contiguous zero-based keys across
    /// all partitions.
    /// </summary>
    private long lastIndex;
    private int activeCount;
    /// <summary>
    /// Set by whichever partition first finds the source at its end, so the others stop without
    /// calling MoveNext on it again.
    /// </summary>
    private bool exhausted;
    private bool disposed;
    private bool referenceCounted;

    public DynamicPartitionEnumerable(ChunkPartitioner<TSource> owner, bool referenceCounted)
    {
      if (owner == null)
      {
          var exststr5 = ResourceStringDecoder.DecodeString(-325519100);
        throw new ArgumentNullException(exststr5);
      }
      this.owner = owner;
      this.sharedEnumerator = owner.source.GetEnumerator();
      this.lastIndex = -1L;
      this.referenceCounted = referenceCounted;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    public IEnumerator<KeyValuePair<long, TSource>> GetEnumerator()
    {
      if (this.referenceCounted)
        Interlocked.Increment(ref this.activeCount);
      return new ChunkPartitioner<TSource>.DynamicPartitionEnumerable.PartitionEnumerator(this);
    }

    private void UnregisterEnumerator(ChunkPartitioner<TSource>.DynamicPartitionEnumerable.PartitionEnumerator enumerator)
    {
      // Only the decrement that reaches zero disposes the shared enumerator, so an earlier
      // finisher cannot cut off partitions still reading.
      if (!this.referenceCounted || Interlocked.Decrement(ref this.activeCount) != 0)
        return;
      this.sharedEnumerator.Dispose();
    }

    public void Dispose()
    {
      if (this.disposed)
        return;
      if (!this.referenceCounted)
        this.sharedEnumerator.Dispose();
      this.disposed = true;
    }

    internal sealed class PartitionEnumerator : IEnumerator<KeyValuePair<long, TSource>>, System.Collections.IEnumerator, IDisposable
    {
      /// <summary>
      /// Holds the current chunk locally so the lock is taken once per chunk, not once per item.
      /// </summary>
      private List<KeyValuePair<long, TSource>> buffer = new List<KeyValuePair<long, TSource>>();
      private ChunkPartitioner<TSource>.DynamicPartitionEnumerable owner;
      /// <summary>
      /// Starts at 0 with an empty buffer, so Current throws before the first MoveNext and the
      /// first MoveNext always fetches a chunk.
      /// </summary>
      private int position;
      private int lastChunkSize;
      private bool disposed;

      public PartitionEnumerator(ChunkPartitioner<TSource>.DynamicPartitionEnumerable owner)
      {
        if (owner == null)
        {
            var exststr6 = ResourceStringDecoder.DecodeString(-325518959);
          throw new ArgumentNullException(exststr6);
        }
        this.owner = owner;
      }

      public bool MoveNext()
      {
          if (this.disposed)
          {
              throw new ObjectDisposedException(this.GetType().Name);
          }
        // Serves from the buffer while items remain; e.g. with 4 buffered, calls 2 to 4 return
        // true here without locking.
        ++this.position;
        if (this.position >= 0 && this.position < this.buffer.Count)
          return true;
        int chunkSize = this.owner.owner.nextChunkSize(this.lastChunkSize);
        if (chunkSize <= 0)
        {
            var exststr8 = ResourceStringDecoder.DecodeString(-325518938);
          throw new InvalidOperationException(exststr8);
        }
        this.lastChunkSize = chunkSize;
        // The buffer is cleared before the exhausted check, so after a false return Current throws
        // instead of repeating stale items.
        this.buffer.Clear();
        this.position = 0;
        if (chunkSize > this.buffer.Capacity)
          this.buffer.Capacity = chunkSize;
        lock (this.owner.sharedEnumerator)
        {
          if (this.owner.exhausted)
            return false;
          for (int index = 0; index < chunkSize; ++index)
          {
            if (!this.owner.sharedEnumerator.MoveNext())
            {
              this.owner.exhausted = true;
              // A short final chunk still counts as success; only a chunk that gets no items
              // reports the end.
              return this.buffer.Count > 0;
            }
            // Key assignment and the source read happen under the same lock, so each key matches
            // the item's position in the source.
            this.owner.lastIndex = this.owner.lastIndex + 1L;
            this.buffer.Add(new KeyValuePair<long, TSource>(this.owner.lastIndex, this.owner.sharedEnumerator.Current));
          }
        }
        return true;
      }

      public KeyValuePair<long, TSource> Current
      {
        get
        {
          if (this.position >= this.buffer.Count)
              {
                var exststr9 = ResourceStringDecoder.DecodeString(-325519004);
              throw new InvalidOperationException(exststr9);
          }
          return this.buffer[this.position];
        }
      }

      public void Dispose()
      {
        if (this.disposed)
          return;
        this.owner.UnregisterEnumerator(this);
        this.disposed = true;
      }

      object System.Collections.IEnumerator.Current
      {
        get
        {
          return this.Current;
        }
      }

      public void Reset()
      {
        throw new NotSupportedException();
      }
    }
  }
}
