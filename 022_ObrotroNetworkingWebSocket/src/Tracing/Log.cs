using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Networking.WebSocket.Tracing
{
    /// <summary>Provides the named trace modules of the WebSocket library.</summary>
    sealed class Log : TraceModule<WebSocketTraceModuleInstaller>
    {
        /// <summary>Listener, timers and schedulers.</summary>
        public static readonly TraceModule Core = new TraceModule("WebSocketCore");

        /// <summary>RPC layer.</summary>
        public static readonly TraceModule Rpc = new TraceModule("WebSocketRpc");
    }

    /// <summary>
    /// The names must match the modules created above.
    /// </summary>
    [TraceModule("WebSocketCore", null)]
    [TraceModule("WebSocketRpc", null)]
    sealed class WebSocketTraceModuleInstaller : TraceModuleInstaller
    {
    }
}
