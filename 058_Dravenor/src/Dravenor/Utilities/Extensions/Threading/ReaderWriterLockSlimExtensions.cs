/*
 * Enters a read or write lock on a ReaderWriterLockSlim and returns a Releaser whose Dispose exits
 * it, so a using block releases the lock even when an exception is thrown.
 */
using System;
using System.Threading;

namespace Dravenor.Utilities.Extensions.Threading
{
    /// <summary>
    /// Takes a lock that is released when the returned object is disposed.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static IDisposable GetReadLock(this ReaderWriterLockSlim slimLock)
        {
            slimLock.EnterReadLock();
            return new Releaser(slimLock.ExitReadLock);
        }

        public static IDisposable GetWriteLock(this ReaderWriterLockSlim slimLock)
        {
            slimLock.EnterWriteLock();
            return new Releaser(slimLock.ExitWriteLock);
        }

        private sealed class Releaser : IDisposable
        {
            private Action _release;

            public Releaser(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                // Exchange clears the action before running it, so a second Dispose does nothing
                // instead of exiting the lock twice.
                Interlocked.Exchange(ref _release, null)?.Invoke();
            }
        }
    }
}
