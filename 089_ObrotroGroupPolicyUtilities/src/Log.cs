/*
 * One static trace module that the utility code writes its traces to.
 */
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.GroupPolicy.Utilities
{
    public static class Log
    {
        public static TraceModule Tracer = new TraceModule("GroupPolicy_Utilities");
    }
}
