using Obrotro.Diagnostics.Tracing;

namespace GfxStatusIndicator.CdfModules
{
    /// <summary>
    /// Trace module of the graphics status tool. Cdf is the one instance every class writes to.
    /// </summary>
    internal class GfxStatusIndicatorTracer : TraceModule
    {
        public static readonly GfxStatusIndicatorTracer Cdf = new GfxStatusIndicatorTracer();

        private GfxStatusIndicatorTracer()
            : base("GfxStatusIndicator")
        {
        }

        /// <summary>
        /// The callers name the method and say "Entry" or "Exit" in the message, one record a call.
        /// </summary>
        public void TraceEntryExit(string message)
        {
            TraceVerbose(message);
        }

        public void TraceErr(string format, params object[] args)
        {
            TraceError(format, args);
        }

        public void TraceMsg(string format, params object[] args)
        {
            TraceInformation(format, args);
        }
    }
}
