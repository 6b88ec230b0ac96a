using System;
using System.Threading;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// A worker whose timer runs InternalRun after TimerDueTime and then every TimerPeriod
    /// milliseconds, one run at a time, until Stop.
    /// </summary>
    public abstract class BaseScheduledWorker : IBaseWorker, IDisposable
    {
        private readonly object _sync = new object();
        private readonly object _runLock = new object();
        private Timer _timer;

        protected BaseScheduledWorker(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }

        /// <summary>
        /// A randomized worker waits up to one more period before its first run, so that many
        /// agents do not run together.
        /// </summary>
        public bool Randomized { get; set; }

        public event Action<object> OnStopped;

        public bool Stopped
        {
            get
            {
                lock (_sync) return _timer == null;
            }
        }

        protected abstract void InternalRun();

        /// <summary>
        /// Milliseconds between two runs.
        /// </summary>
        protected abstract int TimerPeriod();

        /// <summary>
        /// Milliseconds before the first run.
        /// </summary>
        protected virtual int TimerDueTime()
        {
            return 0;
        }

        protected virtual void OnStop()
        {
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_timer != null) return;
                var period = Math.Max(TimerPeriod(), 1);
                var dueTime = Math.Max(TimerDueTime(), 0);
                if (Randomized) dueTime += MiscUtils.RandomNumber(0, period);
                _timer = new Timer(Tick, null, dueTime, period);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_timer == null) return;
                _timer.Dispose();
                _timer = null;
            }

            // Waits for a run in progress to end.
            lock (_runLock)
            {
                OnStop();
            }

            OnStopped?.Invoke(this);
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        private void Tick(object state)
        {
            if (!Monitor.TryEnter(_runLock)) return;
            try
            {
                if (Stopped) return;
                InternalRun();
            }
            catch (Exception ex)
            {
                Logger?.AddException(MiscUtils.GetCodePath(), ex.ToString());
            }
            finally
            {
                Monitor.Exit(_runLock);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) Stop();
        }
    }
}
