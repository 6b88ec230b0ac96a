using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JalvaRa.SyncEngine.DeltaCollections
{
    /// <summary>
    /// A collection that tracks changes.
    /// 
    /// Some additional points about the tracking:
    ///   * If elements are removed, they are no longer tracked
    ///   * If elements are added back again after they are removed, they are tracked again
    ///   * If the same element is removed and added multiple times, it will still only be tracked once
    ///   * The same element can be both tracked in the added and the removed collection at the same time
    ///     This is not a bug but intented behaviour. Although it is a bit confusing it makes sure that
    ///     An element keeps beeing tracked if it is added/removed several times. If its reference is
    ///     stored by some earlier state, removing and adding it back would otherwise cause the element
    ///     to bounce between both collection during calls to Checkpoint
    /// </summary>
    public abstract class DeltaCollection<TCollection, T> : ICollection<T> where TCollection : ICollection<T>, new()
    {
        /// <summary>
        /// All changes go through the lock on dirtyElements; reads through Contains, Count and
        /// enumeration take no lock.
        /// </summary>
        protected TCollection innerCollection;
        protected HashSet<T> dirtyElements;

        public DeltaCollection()
        {
            innerCollection = new TCollection();
            dirtyElements = new HashSet<T>();
        }

        /// <summary>
        /// An element counts as added if it is in the collection at checkpoint time and removed
        /// otherwise, whatever the order of operations in between; adding then removing an unseen
        /// element reports it as removed.
        /// </summary>
        protected void Checkpoint(out IEnumerable<T> addedElements, out IEnumerable<T> removedElements)
        {
            var added = new List<T>();
            var removed = new List<T>();

            lock(dirtyElements)
            {
                foreach (var elem in dirtyElements)
                {
                    if (innerCollection.Contains(elem))
                    {
                        added.Add(elem);
                    }
                    else
                    {
                        removed.Add(elem);
                    }
                }
                dirtyElements.Clear();
            }

            addedElements = added;
            removedElements = removed;
        }

        #region ICollection overrides

        public int Count
        {
            get { return innerCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return (innerCollection as ICollection<T>).IsReadOnly; }
        }

        public void Add(T item)
        {
            lock(dirtyElements)
            {
                innerCollection.Add(item);
                // Dirty tracking relies on T's equality, so equal values are tracked as one
                // element.
                dirtyElements.Add(item);
            }
        }

        public void Clear()
        {
            lock(dirtyElements)
            {
                var copy = new List<T>(innerCollection);
                innerCollection.Clear();
                // Every former element is marked dirty so the next checkpoint reports it as
                // removed.
                dirtyElements.UnionWith(copy);
            }
        }

        public bool Contains(T item)
        {
            return innerCollection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            innerCollection.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return innerCollection.GetEnumerator();
        }

        public bool Remove(T item)
        {
            lock(dirtyElements)
            {
                var result = innerCollection.Remove(item);
                if (result)
                {
                    // Only elements actually removed are marked, so removing an absent item leaves
                    // no trace.
                    dirtyElements.Add(item);
                }
                return result;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (innerCollection as IEnumerable<T>).GetEnumerator();
        }

        #endregion ICollection overrides
    }

    public class DeltaDictionary<TKey, TValue> : DeltaCollection<Dictionary<TKey, TValue>, KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
    {
        public DeltaDictionary() : base()
        {
        }

        public new void Add(TKey key, TValue value)
        {
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public void Checkpoint(out Dictionary<TKey, TValue> addedElements, out Dictionary<TKey, TValue> removedElements)
        {
            IEnumerable<KeyValuePair<TKey, TValue>> added;
            IEnumerable<KeyValuePair<TKey, TValue>> removed;
            base.Checkpoint(out added, out removed);

            // ToDictionary throws on duplicate keys; a key whose old and new pairs were both
            // touched since the last checkpoint and remain present cannot occur in added, but
            // removed may hold several pairs under one key, of which the last one is kept, and
            // replaced values land in both dictionaries under the same key.
            addedElements   = added.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            removedElements = new Dictionary<TKey, TValue>();
            foreach (var kvp in removed)
            {
                removedElements[kvp.Key] = kvp.Value;
            }
        }

        #region IDictionary overrides

        public TValue this[TKey key]
        {
            get
            {
                return innerCollection[key];
            }
            set
            {
                lock(dirtyElements)
                {
                    innerCollection[key] = value;
                    // Replacing a value marks only the new pair; the old pair is not marked, so it
                    // is never reported as removed and the database write must handle a path
                    // already present.
                    dirtyElements.Add(new KeyValuePair<TKey, TValue>(key, innerCollection[key]));
                }
            }
        }

        public ICollection<TKey> Keys
        {
            get { return innerCollection.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return innerCollection.Values; }
        }

        public bool ContainsKey(TKey key)
        {
            return innerCollection.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            // Looks up the current value first because pairs compare by key and value; a missing
            // key returns false.
            TValue value;
            if (!innerCollection.TryGetValue(key, out value))
            {
                return false;
            }
            return Remove(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return innerCollection.TryGetValue(key, out value);
        }

        #endregion IDictionary overrides
    }

    class DeltaLinkedList<T> : DeltaCollection<LinkedList<T>, T>
    {
        public LinkedListNode<T> First
        {
            get
            {
                return innerCollection.First;
            }
        }

        public LinkedListNode<T> Last
        {
            get
            {
                return innerCollection.Last;
            }
        }

        public DeltaLinkedList() : base()
        {

        }

        public void Checkpoint(out IEnumerable<T> addedElements, out IEnumerable<T> removedElements)
        {
            base.Checkpoint(out addedElements, out removedElements);
        }

        public LinkedListNode<T> AddAfter(LinkedListNode<T> node, T value)
        {
            lock(dirtyElements)
            {
                var node_ = innerCollection.AddAfter(node, value);
                dirtyElements.Add(value);
                return node_;
            }
        }

        public void AddAfter(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            lock(dirtyElements)
            {
                innerCollection.AddAfter(node, newNode);
                dirtyElements.Add(newNode.Value);
            }
        }

        public LinkedListNode<T> AddBefore(LinkedListNode<T> node, T value)
        {
            lock(dirtyElements)
            {
                var newNode = innerCollection.AddBefore(node, value);
                dirtyElements.Add(value);
                return newNode;
            }
        }

        public void AddBefore(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            lock(dirtyElements)
            {
                innerCollection.AddBefore(node, newNode);
                dirtyElements.Add(newNode.Value);
            }
        }

        public LinkedListNode<T> AddFirst(T value)
        {
            lock(dirtyElements)
            {
                var newNode = innerCollection.AddFirst(value);
                dirtyElements.Add(value);
                return newNode;
            }
        }

        public void AddFirst(LinkedListNode<T> node)
        {
            lock(dirtyElements)
            {
                innerCollection.AddFirst(node);
                dirtyElements.Add(node.Value);
            }
        }

        public LinkedListNode<T> AddLast(T value)
        {
            lock(dirtyElements)
            {
                var newNode = innerCollection.AddLast(value);
                dirtyElements.Add(value);
                return newNode;
            }
        }

        public void AddLast(LinkedListNode<T> node)
        {
            lock(dirtyElements)
            {
                innerCollection.AddLast(node);
                dirtyElements.Add(node.Value);
            }
        }

        public void Remove(LinkedListNode<T> node)
        {
            lock(dirtyElements)
            {
                // Removing a node not in this list throws before the value is marked.
                innerCollection.Remove(node);
                dirtyElements.Add(node.Value);
            }
        }

        public void RemoveFirst()
        {
            lock(dirtyElements)
            {
                // First is read before removal because the node is detached afterwards; on an
                // empty list RemoveFirst throws first.
                var value = innerCollection.First;
                innerCollection.RemoveFirst();
                dirtyElements.Add(value.Value);
            }
        }

        public void RemoveLast()
        {
            lock(dirtyElements)
            {
                var value = innerCollection.Last;
                innerCollection.RemoveLast();
                dirtyElements.Add(value.Value);
            }
        }
    }
}
