using System;

namespace Obrotro.Diagnostics.Recorder.Cdf
{
    /// <summary>
    /// Records under a module given by name and Guid; category and level are Trace.Category and
    /// Trace.SeverityLevel numbers.
    /// </summary>
    public sealed class TraceRecorder : IDisposable
    {
        private Trace _trace;

        public void Initialize(string moduleName, Guid moduleGuid)
        {
            _trace = new Trace(new TraceModule(moduleName, moduleGuid.ToString(), null));
        }

        public bool IsEnabled(int category, int level)
        {
            return _trace != null && _trace.IsEnabled((Trace.Category)category, (Trace.SeverityLevel)level);
        }

        public void RecordTrace(int category, int level, string message)
        {
            _trace?.LogTrace((Trace.Category)category, (Trace.SeverityLevel)level, message);
        }

        public void Dispose()
        {
            _trace = null;
        }
    }
}
