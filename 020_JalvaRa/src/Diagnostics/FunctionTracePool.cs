/*
 * Pools FunctionTrace objects in a hash set, and every method locks that set. GetPooledTrace
 * removes and returns whichever trace the set yields first, or null when the pool is empty.
 * RecycleTraceToPool adds a trace back, and recycling the same object twice stores it once.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalvaRa.Diagnostics
{
    public class FunctionTracePool
    {
        public FunctionTracePool() { }

        public FunctionTrace GetPooledTrace()
        {
            lock (_lockedCollection)
            {
                if (_lockedCollection.Count > 0)
                {
                    var collectionItem = _lockedCollection.First();
                    _lockedCollection.Remove(collectionItem);
                    return collectionItem;
                }
                else
                {
                    return null;
                }
            }
        }

        public void RecycleTraceToPool(FunctionTrace trace)
        {
            lock (_lockedCollection)
            {
                _lockedCollection.Add(trace);
            }
        }

        public int GetPoolCount()
        {
            lock (_lockedCollection)
            {
                return _lockedCollection.Count;
            }
        }

        readonly HashSet<FunctionTrace> _lockedCollection = new HashSet<FunctionTrace>();
    }
}
