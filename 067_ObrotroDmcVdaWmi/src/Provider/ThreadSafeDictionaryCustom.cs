/*
 * Wraps a Dictionary in a ReaderWriterLock so lookups share a reader lock and changes take an
 * exclusive writer lock. Both the dictionary and the lock are static, so every instance of one
 * closed generic type, such as ThreadSafeDictionaryCustom<string, int>, reads and edits the same
 * store. A Clear on any one instance empties it for all of them.
 */
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    public class ThreadSafeDictionaryCustom<TKey, TValue>
    {
        private static readonly IDictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
        private static readonly ReaderWriterLock readerWriterLock = new ReaderWriterLock();

        public bool ContainsKey(TKey key)
        {
            // A timeout of -1 waits for the lock without limit.
            readerWriterLock.AcquireReaderLock(-1);

            bool returnValue = dictionary.ContainsKey(key);

            readerWriterLock.ReleaseReaderLock();

            return returnValue;
        }

        public TValue this[TKey key]
        {
            get
            {
                readerWriterLock.AcquireReaderLock(-1);

                // A missing key throws KeyNotFoundException; the reader lock is released in the finally.
                TValue returnValue;
                try
                {
                    returnValue = dictionary[key];
                }
                finally
                {
                    readerWriterLock.ReleaseReaderLock();
                }

                return returnValue;
            }
            set
            {
                readerWriterLock.AcquireWriterLock(-1);

                dictionary[key] = value;

                readerWriterLock.ReleaseWriterLock();
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            readerWriterLock.AcquireReaderLock(-1);

            // The check and the read below run under one reader lock, so no writer can remove the
            // key between them. A missing key leaves value at default(TValue) and returns false.
            bool keyExists = dictionary.ContainsKey(key);

            value = default(TValue);

            if (keyExists)
            {
                value = dictionary[key];
            }

            readerWriterLock.ReleaseReaderLock();

            return keyExists;
        }

        public void TryAdd(TKey key, TValue value)
        {
            readerWriterLock.AcquireWriterLock(-1);
            // Unlike Add, an existing key gets its value replaced, so this inserts or overwrites
            // and never fails on a duplicate.
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
            else
            {
                dictionary[key] = value;
            }
            readerWriterLock.ReleaseWriterLock();
        }
        public void Add(TKey key, TValue value)
        {
            readerWriterLock.AcquireWriterLock(-1);
            // A duplicate key is ignored and the value already stored is kept.
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }

            readerWriterLock.ReleaseWriterLock();
        }

        public void Clear()
        {
            readerWriterLock.AcquireWriterLock(-1);

            dictionary.Clear();

            readerWriterLock.ReleaseWriterLock();
        }
    }

}
