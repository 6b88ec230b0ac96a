/*
 * Holds a named mutex, built from a string-table entry plus SessionId, for as long as this worker
 * runs, and releases it once the cancellation token is signalled.
 */
using System;
using System.Threading;

using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Controllers
{
    public class Interop : BaseWorker
    {
        #region Properties

        private int id;

        public Interop(ILogger logger) : base(logger) { }

        public int SessionId
        {
            get { return id; }
            set { id = value; }
        }
        #endregion

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // SessionId is read only here, so it must be set before the worker starts.
                string mutexname = StringTable.GetString(-1811736263) + SessionId;
                var myMutex = new Mutex(false, mutexname);
                try
                {
                    // Tries to take the mutex without waiting; if another owner holds it, the
                    // later release fails and is logged.
                    myMutex.WaitOne(0, true);
                    // Blocks this thread until cancellation.
                    token.WaitHandle.WaitOne();
                }
                finally
                {
                    ReleaseMutex(myMutex);
                }
            }
            catch (ThreadAbortException)
            {
                // do nothing
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                // Unexpected errors are logged and then rethrown to the caller.
                throw;
            }
        }

        public void ReleaseMutex(Mutex myMutex)
        {
            try
            {
                // Release errors are logged, not thrown, so the finally block does not replace an
                // exception already in flight.
                myMutex?.ReleaseMutex();
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
        }
    }
}
