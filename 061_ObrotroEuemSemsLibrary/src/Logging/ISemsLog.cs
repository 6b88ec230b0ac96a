/*
 * Defines the message identifiers and a logging interface. Each call takes one identifier plus
 * optional format arguments at error, warning or info level, and a separate call clears the
 * logger's suppression state.
 */
using System;
using Obrotro.Euem.Sems.Library.Tracing;

namespace Obrotro.Euem.Sems.Library.Logging
{
    internal enum LogId
    {
        MethodProcessingQueueLengthLimitExceeded,
        MethodProcessingQueueLengthLimitRecovered,
        PluginLoaderFailed,
        PluginLoaderDuplicate,
        PluginLoaderUnloadFailed,
        SemsStartedSuccessfully,
        SemsStoppedSuccessfully,
        SemsFailedToStart,
        SemsStoppedAsThereAreNoPlugins,
    };

    internal interface ISemsLog
    {
        void LogError(LogId errorCode, params Object[] args);
        void LogWarning(LogId errorCode, params Object[] args);
        void LogInfo(LogId errorCode, params Object[] args);
        void ClearSuppression();
    }
}
