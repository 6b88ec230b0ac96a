/*
 * Collects items of type T from producer threads and hands them in batches to a derived class's
 * ProcessData on one long-running background task. AddToQueue appends under _queueLock, drops
 * items past MaxQueueItems and signals DataReadyEvent. ProcessDataLoop waits on that event for up
 * to CheckPeriod. It passes on a batch when a signal finds at least MaxQueueItemsBeforeProcessing
 * items, or when a timeout finds any. Dispose cancels the token and sets the event so the loop
 * exits.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Monitor.Common.Extensions;

namespace Obrotro.Monitor.Common
{
    public abstract class MultithreadedCollectionQueueBase<T> : IDisposable, ILogger
    {
        #region Private data

        /// <summary>
        /// Swapped out by GetQueuedData rather than cleared, so the batch given to ProcessData is
        /// not touched by later adds; every access happens under _queueLock.
        /// </summary>
        private Collection<T>           _queue;
        private readonly object         _queueLock = new object();
        /// <summary>
        /// Records that items are being dropped, so the overflow error and the recovery message are
        /// each logged once per transition, not once per item.
        /// </summary>
        private bool                    maxQueueSizeExceeded;
        #endregion Private data

        #region Constructors

        protected MultithreadedCollectionQueueBase()
        {
            int maxItems;
            // A missing or non-integer MaxQueueItemsBeforeProcessing app setting falls back to
            // 1000.
            if (int.TryParse(ConfigurationManager.AppSettings["MaxQueueItemsBeforeProcessing"], out maxItems))
            {
                MaxQueueItemsBeforeProcessing = maxItems;
            }
            else
            {
                MaxQueueItemsBeforeProcessing = 1000;
            }
            
            this.CheckPeriod = new TimeSpan(0, 0, 1);
            _queue           = new Collection<T>();
            StopTokenSource  = new CancellationTokenSource();

            // The event and token source must exist before the task starts, because
            // ProcessDataLoop uses both from its first pass.
            DataReadyEvent   = new ManualResetEventSlim();
            // kick off the data processing on an independent thread (as long as stop is not called)
            Task.Factory.StartNew(() => ProcessDataLoop(StopTokenSource.Token), StopTokenSource.Token,
                                  TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        #endregion Constructors

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Public Properties

        public TimeSpan CheckPeriod { get; set; }
        public int MaxQueueItemsBeforeProcessing { get; set; }
        /// <summary>
        /// Hard cap on queued items, derived from the processing threshold: 50 gives 50 * 1000 =
        /// 50000, while anything above 100, such as the default 1000, gives 100000.
        /// </summary>
        public int MaxQueueItems { get { return MaxQueueItemsBeforeProcessing <= 100 ? MaxQueueItemsBeforeProcessing * 1000 : 100000;} }

        #endregion Public Properties

        #region Abstract Methods

        /// <summary>
        /// Process the data from the queue.  The queue will be cleared post the function call.
        /// </summary>
        protected abstract void ProcessData(Collection<T> data);

        #endregion Abstract Methods

        #region Protected methods

        /// <summary>
        /// Virtual methdod called before data processing loop will start.
        /// </summary>
        protected virtual void BeforeDataLoopStart()
        {
        }

        /// <summary>
        /// Runs on the background task until cancelled; exceptions from ProcessData are logged and
        /// the loop continues, so one failing batch does not stop processing.
        /// </summary>
        protected void ProcessDataLoop(CancellationToken stopToken)
        {
            bool      isWait             = false;
            var       operationCanceled  = false;

            // do the necessary work so that we can do the processing 
            BeforeDataLoopStart();

            while (true)
            {
                try
                {
                    // True means AddToQueue or Dispose set the event; false means CheckPeriod
                    // elapsed with no signal. Cancellation throws instead of returning.
                    isWait = DataReadyEvent.Wait(CheckPeriod, stopToken);
                }
                catch (OperationCanceledException)
                {
                    operationCanceled = true;
                }

                // Checking the token as well catches a cancel that arrives after Wait returned
                // normally.
                if (stopToken.IsCancellationRequested || operationCanceled)
                {
                    LogInfo("Queue data processing cancellation has been requested.");
                    break;
                }

                // Only the count is read under the lock; items added after this point are still
                // included when GetQueuedData swaps the collection.
                var counter = 0;
                lock (_queueLock)
                {
                    counter = _queue.Count;
                }

                try
                {
                    //Check if max count of record is exceeding or wait time has elapsed since last processing
                    if ((isWait && counter >= MaxQueueItemsBeforeProcessing) || 
                        (!isWait && counter > 0))
                    {
                        // This branch only chooses the logged reason; on a timeout the batch is
                        // processed even when it is below the threshold.
                        if (isWait && counter >= MaxQueueItemsBeforeProcessing)
                        {
                            LogInfo("Processing Data in queue. Reason: {0}, Count:{1}, Limit:{2}, Type:{3}", "Max queued items threshold was reached", counter, MaxQueueItemsBeforeProcessing, typeof(T).ToString());
                        }
                        else
                        {
                            LogInfo("Processing Data in queue. Reason: {0}, Count:{1}, Type:{2}", "Max time threshold has been reached", counter, typeof(T).ToString());
                        }
                        // there is data to process so do the processing (clears the queue)
                        this.ProcessData(GetQueuedData());
                    }
                    else
                    {
                        // A signal with fewer items than the threshold is ignored; resetting makes
                        // the next Wait block until another add or the CheckPeriod timeout.
                        DataReadyEvent.Reset();
                    }
                }
                catch (Exception ex)
                {
                    LogError(" Exception while processing items in Queue. Exception: {0}, {1}, Count: {2}, Type: {3} ", ex.DetailedMessage(), ex.StackTrace, counter, typeof(T).ToString());
                }
            }

            StopTokenSource.Dispose();
        }

        /// <summary>
        /// Adds data to the queue if the queue is not full.
        /// </summary>
        /// <param name="payload">Data to add.</param>
        protected void AddToQueue(T payload)
        {
            lock (_queueLock)
            {
                if (_queue.Count < MaxQueueItems)
                {
                    if (maxQueueSizeExceeded)
                    {
                        LogInfo("Max queue items of {0} not exceeded anymore. Adding events to queue", MaxQueueItems);
                        maxQueueSizeExceeded = false;
                    }
                    _queue.Add(payload);
                }
                else
                {
                    if (!maxQueueSizeExceeded)
                    {
                        LogError("Max queue items in {0} with limit {1} has been exceeded. Dropping events until the queue is reduced.", typeof(T).FullName, MaxQueueItems);
                        maxQueueSizeExceeded =  true;
                    }
                }
            }

            // Set on every call, including for dropped items, to wake the loop so it can check the
            // threshold.
            DataReadyEvent.Set();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling and then setting the event wakes a waiting loop promptly so it sees
                // the cancellation and exits.
                this.StopTokenSource.Cancel();
                this.DataReadyEvent.Set();
                this.DataReadyEvent.Dispose();
            }
        }

        #endregion Protected methods

        private Collection<T> GetQueuedData()
        {
            // atomically replace the old data collection with a new one.
            Collection<T> data;
            lock (_queueLock)
            {
                // The exchange inside the lock hands back the filled collection and leaves an
                // empty one for later adds.
                data = Interlocked.Exchange(ref _queue, new Collection<T>());
            }
            // Clears the signal for the items just taken; an add after the swap sets it again.
            this.DataReadyEvent.Reset();
            return data;
        }

        private void LogError(string format, params object[] args)
        {
            if (ErrorLogger != null)
            {
                ErrorLogger(format, args);
            }
        }

        private void LogInfo(string format, params object[] args)
        {
            if (MessageLogger != null)
            {
                MessageLogger(format, args);
            }
        }

        private void LogSplunk(string format, params object[] args)
        {
            if (SplunkLogger != null)
            {
                SplunkLogger(format, args);
            }
        }

        #region Private Properties

        private ManualResetEventSlim DataReadyEvent { get; set; }

        private CancellationTokenSource StopTokenSource { get; set; }

        #endregion Private Properties

        #region ILogger

        public Logger MessageLogger { get; set; }
        public Logger ErrorLogger { get; set; }
        public Logger SplunkLogger { get; set; }

        #endregion ILogger
    }
}
