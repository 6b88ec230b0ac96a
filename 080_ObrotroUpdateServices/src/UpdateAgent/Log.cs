using Obrotro.Diagnostics.Tracing;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>Provides named trace modules to simply consumption of tracing services.</summary>
    sealed class Log : TraceModule<VdaUpdateServiceTraceModuleInstaller>
    {
        /// <summary>
        /// Single named module through which all CustomLogger output is written.
        /// </summary>
        public static readonly TraceModule UpgradeAgent = new TraceModule("VdaUpgradeAgent");
    }

    /// <summary>
    /// The name must match the module created above.
    /// </summary>
    [TraceModule("VdaUpgradeAgent", null)]
    sealed class VdaUpdateServiceTraceModuleInstaller : TraceModuleInstaller
    {
    }
}
