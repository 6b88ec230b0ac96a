using Microsoft.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    /// <summary>Receives the events of an EtwCapture.</summary>
    internal interface IEtwTraceEventHandler
    {
        void OnHandleTraceEvent(TraceEvent traceEvent);
    }
}
