/*
 * Declares an installer class tagged with the TraceModule attribute "CdfCaptureService"; it adds
 * nothing to TraceModuleInstaller beyond a default constructor.
 */
using Obrotro.Diagnostics.Tracing;


namespace Obrotro.Diagnostics.CdfCaptureService.Tracing
{  
    [TraceModule("CdfCaptureService")]
    class CdfCaptureServiceTraceModuleInstaller : TraceModuleInstaller
    {
        public CdfCaptureServiceTraceModuleInstaller() : base() { } // place for clarity
    }
}
