using System;
using System.Threading;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// A worker that runs InternalRun once on its own thread, until the work returns or Stop
    /// cancels its token (and, after five seconds, aborts the thread).
    /// </summary>
    public abstract class BaseWorker : IBaseWorker, IDisposable
    {
        private readonly object _sync = new object();
        private CancellationTokenSource _cancellation;
        private Thread _thread;

        protected BaseWorker(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }

        public event Action<object> OnStopped;

        public bool Stopped
        {
            get
            {
                lock (_sync) return _thread == null || !_thread.IsAlive;
            }
        }

        protected abstract void InternalRun(CancellationToken token);

        public void Start()
        {
            lock (_sync)
            {
                if (_thread != null && _thread.IsAlive) return;
                var cancellation = _cancellation = new CancellationTokenSource();
                _thread = new Thread(() => Run(cancellation.Token)) { IsBackground = true, Name = GetType().Name };
                _thread.Start();
            }
        }

        public void Stop()
        {
            Thread thread;
            lock (_sync)
            {
                _cancellation?.Cancel();
                thread = _thread;
            }

            // A run still blocked after the wait (on a queue nothing fills any more) is aborted;
            // the workers catch ThreadAbortException for that.
            if (thread != null && thread != Thread.CurrentThread && !thread.Join(TimeSpan.FromSeconds(5))) thread.Abort();
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        private void Run(CancellationToken token)
        {
            try
            {
                InternalRun(token);
            }
            catch (ThreadAbortException)
            {
                // Stop aborted the run.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                Logger?.AddException(MiscUtils.GetCodePath(), ex.ToString());
            }
            finally
            {
                OnStopped?.Invoke(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                _cancellation?.Dispose();
            }
        }
    }
}
