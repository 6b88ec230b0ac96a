namespace Dravenor.Common.Data
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;

    /// <summary>
    /// Represents wrapper class for working with WCF ServiceHost class.
    /// </summary>
    public abstract class WcfServiceHost : IWcfServiceHost
    {
        private readonly ILogger _logger;
        private readonly string _managerName;

        /// <summary>
        /// Write lock serializes Start and Stop so that neither runs while the other does.
        /// </summary>
        private readonly ReaderWriterLockSlim _sideDoorLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Set once the host is open or once the task has faulted, so Start never blocks forever.
        /// </summary>
        private readonly ManualResetEventSlim _taskStarted = new ManualResetEventSlim();
        /// <summary>
        /// Holds the manager task alive until Stop or a fault sets it.
        /// </summary>
        private readonly ManualResetEventSlim _wakeUp = new ManualResetEventSlim();
        /// <summary>
        /// Set only by the fault handler, so it signals that the task ended with an exception.
        /// </summary>
        private readonly ManualResetEventSlim _taskCompleted = new ManualResetEventSlim();
        private readonly PortChecker _portChecker;

        private volatile Task _managerTask;

        /// <summary>
        /// Represents WCF ServiceHost instance.
        /// </summary>
        protected readonly IServiceHostWrapper ServiceHost;

        /// <summary>
        /// Represents current port that is occupied by wrapped ServiceHost.
        /// </summary>
        protected int CurrentPort;


        /// <summary>
        /// Initializes a new instance of <see cref="WcfServiceHost"/> class
        /// with service host that is opened on specified port.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="serviceHost">WCF service host wrapper.</param>
        /// <param name="portChecker">Port checker.</param>
        /// <param name="port">Initial port to open service host.</param>
        protected WcfServiceHost(ILogger logger, IServiceHostWrapper serviceHost, PortChecker portChecker, int port)
        {
            if (serviceHost == null) throw new ArgumentNullException("serviceHost");
            if (portChecker == null) throw new ArgumentNullException("portChecker");

            this._logger = logger;
            this._managerName = this.GetType().Name;

            this.ServiceHost = serviceHost;
            this._portChecker = portChecker;
            this.CurrentPort = port;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="WcfServiceHost"/> class
        /// with service host that is opened on unspecified port(-1).
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="serviceHost">WCF service host wrapper.</param>
        /// <param name="portChecker">Port checker.</param>
        protected WcfServiceHost(ILogger logger, IServiceHostWrapper serviceHost, PortChecker portChecker)
        {
            // CurrentPort stays 0 here; the port check still runs against it.
            if (serviceHost == null) throw new ArgumentNullException("serviceHost");
            if (portChecker == null) throw new ArgumentNullException("portChecker");

            this._logger = logger;
            this._managerName = this.GetType().Name;

            this.ServiceHost = serviceHost;
            this._portChecker = portChecker;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="WcfServiceHost"/> class
        /// with service host that is opened on unspecified port(-1).
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="serviceHost">WCF service host wrapper.</param>
        protected WcfServiceHost(ILogger logger, IServiceHostWrapper serviceHost)
        {
            // No port checker, so the port is never checked before opening.
            if (serviceHost == null) throw new ArgumentNullException("serviceHost");

            this._logger = logger;
            this._managerName = this.GetType().Name;

            this.ServiceHost = serviceHost;
        }

        /// <summary>
        /// Sets up ServiceHost properties, specific for the service that is being initialized.
        /// </summary>
        protected abstract void SetServiceHostProperties();

        /// <summary>
        /// Starts wrapped ServiceHost.
        /// </summary>
        public virtual void Start()
        {
            // Unlocked fast path; the check is repeated under the lock before creating a task.
            if (this._managerTask != null) return;

            try
            {
                this._sideDoorLock.EnterWriteLock();

                if (this._managerTask != null) return;

                this.CreateManagerTask();
                // Rethrows the first startup failure so the caller of Start sees why the host did
                // not open.
                try
                {
                    this.EnsurenNoException();
                }
                catch
                {
                    this._managerTask = null;
                    throw;
                }
            }
            finally
            {
                this._sideDoorLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Stops wrapped ServiceHost.
        /// </summary>
        public virtual void Stop()
        {
            // Start must have run first, otherwise the null manager task makes Wait throw.
            this._sideDoorLock.EnterWriteLock();

            try
            {
                this._wakeUp.Set();
                // If the task faulted, Wait throws an AggregateException after the host is
                // disposed in finally.
                this._managerTask.Wait();
            }
            finally
            {
                if (this.ServiceHost != null)
                {
                    this.ServiceHost.Dispose();
                }

                // Cleared so a later Start creates a new task, though the disposed wrapper leaves
                // its host null.
                this._managerTask = null;
                this._sideDoorLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets port that is occupied by service host.
        /// </summary>
        public int HostingPort => this.CurrentPort;

        private void EnsurenNoException()
        {
            // The completed flag is only set on a fault, so a healthy start returns here.
            if (!this._taskCompleted.IsSet) return;

            var exception = this._managerTask.Exception;

            if (exception == null) return;

            var flattenedException = exception.Flatten();
            if (flattenedException.InnerExceptions.Count > 0)
            {
                throw flattenedException.InnerExceptions[0];
            }
        }

        private void CreateManagerTask()
        {
            this._taskCompleted.Reset();
            this._taskStarted.Reset();
            this._wakeUp.Reset();
            this._managerTask = new Task(this.ManageProc, TaskCreationOptions.LongRunning);
            // The continuation runs only on faults and releases every waiter, including the Wait
            // in CreateManagerTask.
            this._managerTask.ContinueWith(this.HandleException, TaskContinuationOptions.OnlyOnFaulted);
            this._managerTask.Start();
            // Blocks until the host opens or startup faults.
            this._taskStarted.Wait();
        }

        private void HandleException(Task faultedTask)
        {
            try
            {
                var exception = faultedTask.Exception;
                if (exception == null)
                {
                    this._logger.AddWarning(MiscUtils.GetCodePath(), this._managerName + " Request for authentication was not successfully delivered.");
                    return;
                }

                foreach (var innerException in exception.Flatten().InnerExceptions)
                {
                    this._logger.AddException(MiscUtils.GetCodePath(), this._managerName + " WCF service host error:" + innerException.Message);
                }
            }
            finally
            {
                // Setting all three events unblocks both Start and a later Stop after a fault.
                this._taskCompleted.Set();
                this._taskStarted.Set();
                this._wakeUp.Set();
            }
        }

        private void ManageProc()
        {
            // The subclass configures endpoints and behaviors before the port check and Open.
            this.SetServiceHostProperties();
            this.OpenHost(this.CurrentPort);

            this.ServiceHost.Open();

            // Signalled only after Open succeeds, so Start returns with the host already
            // listening.
            this._taskStarted.Set();
            this._wakeUp.Wait();
        }

        private void OpenHost(int port)
        {
            // Without a checker the port is not checked and Open reports any conflict itself.
            if (this._portChecker == null) return;

            if (!this._portChecker.IsPortFree(port))
            {
                throw new PortAlreadyInUseException(port, null);
            }
        }
    }
}
