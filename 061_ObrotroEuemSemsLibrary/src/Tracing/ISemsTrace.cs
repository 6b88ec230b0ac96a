/*
 * Each trace line is tagged with the component writing it and the metric it concerns, and is
 * passed as a message or a format with arguments. The interface also exposes the external trace
 * sink that sits beneath it.
 */
using System;

namespace Obrotro.Euem.Sems.Library.Tracing
{
    /// <summary>
    /// NotMetricRelated is the zero value, so it is what default(SemsTraceMetric) yields.
    /// </summary>
    internal enum SemsTraceMetric
    {
        #region values
        NotMetricRelated,
        IcaRoundtrip,
        NetworkPerformance,
        Autoreconnects,
        Startup,
        MetricAgnostic,
        UnresponsiveApplication
        #endregion
    };

    /// <summary>
    /// Infrastructure is the zero value and the enum's default.
    /// </summary>
    internal enum SemsTraceComponent
    {
        #region values
        Infrastructure,
        SemsController,
        ComInterface,
        MethodRedirection,
        MethodCallQueueProcessing,
        MetricCollation,
        MetricProcessing,
        MetricPublication,
        PluginManagement,
        Service,
        ProcessNotification
        #endregion
    }

    internal interface ISemsTrace
    {
        void WriteLine( SemsTraceComponent component, SemsTraceMetric metric, String msg );
        void WriteLine( SemsTraceComponent component, SemsTraceMetric metric, String msg, params Object[] args );
        ISemsExternalTrace SemsExternalTrace { get; }
    }
}
