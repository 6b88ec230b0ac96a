using System;
using System.Diagnostics;
using System.Threading;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService.Tracing
{
    /// <summary>
    /// The service's trace modules. Default is the service's own module, written to its private
    /// log until UseCdf hands it to the capture alone; Csv writes the captured records.
    /// </summary>
    sealed class Log : TraceModule<CdfCaptureServiceTraceModuleInstaller>
    {
        public const string CdfModuleName = "CdfCaptureService";

        public static readonly TraceModule Default = new TraceModule(CdfModuleName);

        public static readonly TraceModule Csv = new TraceModule("Csv");

        public static readonly string CdfModuleGuid = Default.Guid.ToString("D");

        private static readonly ITraceProvider s_privateLog = Default.TraceProvider;

        /// <summary>The service's own records go only to the capture sessions that enabled its module.</summary>
        public static void UseCdf()
        {
            FlushPrivateLog();
            Default.TraceProvider = null;
        }

        public static void UsePrivateLog()
        {
            Default.TraceProvider = s_privateLog;
        }

        public static void FlushPrivateLog()
        {
            s_privateLog?.Flush();
        }

        /// <summary>Waits up to ten seconds for a capture session to enable the service's module.</summary>
        public static void WaitForCaptureToStart()
        {
            var stopwatch = Stopwatch.StartNew();
            while (!CdfCapture.IsEnabled(Default.Guid, CdfClass.Information, (int)TraceLevel.Info) && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(100);
            }
        }
    }
}
