/*
 * Takes a named system-wide mutex when constructed, waiting up to the given milliseconds. Locked
 * reports whether ownership was gained. Dispose releases the mutex only when it is held, so a
 * using block can serialize work across processes.
 */
using System;
using System.Threading;

namespace Obrotro.Wem.AgentUtility.GroupPolicy.Helpers
{
    public class GlobalLock : IDisposable
    {
        /// <summary>
        /// The Global\ prefix puts the mutex in the kernel namespace that all sessions share.
        /// </summary>
        private const string GlobalName = @"Global\WEMGPUTIL-57A4DBCC-9E8F-4C7B-B094-A24DA11207E6";

        private Mutex _mutex = null;

        private bool _locked = false;

        private string LockName { get; set; }

        private int Timeout { get; set; }

        public GlobalLock(int timeout = 0)
        {
            LockName = GlobalName;
            Timeout = timeout;

            AcquireLock();
        }

        public GlobalLock(string name,int timeout=0)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Invalid lock name.");
            }

            LockName = name;
            Timeout = timeout;

            AcquireLock();
        }

        private void AcquireLock()
        {
            bool reuslt;
            _mutex = new Mutex(false, LockName,out reuslt);
            // A timeout of 0 checks once and returns at once without blocking.
            _locked = _mutex.WaitOne(Timeout);
        }

        public void Dispose()
        {
            if (_locked)
            {
                _mutex.ReleaseMutex();
                _locked = false;
            }
            _mutex = null;
        }

        public bool Locked { get { return _locked; } }
    }
}
