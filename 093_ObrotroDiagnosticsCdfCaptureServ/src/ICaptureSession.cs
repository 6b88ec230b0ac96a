using System;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService
{
    /// <summary>A capture the service runs: CsvSession or EtlSession.</summary>
    internal interface ICaptureSession : IDisposable
    {
        bool CanFlush { get; }
        bool CanRotate { get; }
        bool CanApplyConfig { get; }
        bool CanStop { get; }

        /// <param name="action">Run once the capture is started.</param>
        void OnStart(Action action);
        void Flush();
        void Rotate();
        void ApplyConfig();
        void Stop();
        void OnStop();
        void CountErrors(ICdfTraceRecord cdfTraceRecord);
    }
}
