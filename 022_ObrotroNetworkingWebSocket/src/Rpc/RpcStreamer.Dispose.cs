/*
 * Implements the dispose pattern for RpcStreamer. Dispose(bool) only traces entry and exit here,
 * and it is virtual so subclasses can add their own release logic.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;
using System;

namespace Obrotro.Networking.WebSocket.Rpc
{
    public partial class RpcStreamer : IDisposable
    {
        #region public methods

        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                // In finally, so the finalizer, which calls Dispose(false), is skipped even when
                // Dispose(true) throws.
                GC.SuppressFinalize(this);
            }
        }

        #endregion public methods

        #region protected methods

        protected virtual void Dispose(bool disposing)
        {
            using (Log.RpcDebug.TraceEntryExit("RpcStreamer.Dispose({0})", disposing))
            {
            }
        }

        #endregion protected methods
    }
}
