/*
 * Declares an event source that publishes one kind of event, id 100, carrying twenty-six string
 * fields in a fixed order. CasEventLogger calls it, passing one property of a launch event for
 * each parameter.
 */
using System.Diagnostics.Tracing;

namespace Obrotro.Wem.Tracing.Etw
{
    /// <summary>
    /// The fixed Guid is the provider identity that trace sessions subscribe to. Changing it means
    /// listeners enabled for this identity stop receiving these events.
    /// </summary>
    [EventSource(Guid = "{38FD07B8-E23D-46E8-AB84-153047ABE4E9}")]
    class CasEtwEvent : EventSource
    {
        /// <summary>
        /// EventSource requires the id passed to WriteEvent to equal the id in the Event attribute,
        /// so both uses read this one constant.
        /// </summary>
        const int LaunchEventId = 100;
        /// <summary>
        /// Writes an event using the "event source" identity of the event source 
        /// while specifying metadata from CvadSessionLaunchEvent.
        /// </summary>
        [Event(LaunchEventId)]
        public void ObrotroCvadLaunchEvent(string Version, string ProductHeader, string TransactionId, string Component, string Time, string EventName, string Code, string Message, string Type, string DestinationComponent,
        string ChildTransactionID, string SenderName, string SenderId, string SenderVersion, string SenderPlatform, string SenderPublicIP, string SenderPrivateIP, string UserID, string UserName, string App,
        string VdaIP, string VdaMachineSID, string VdaMachineName, string ResourceLocationID, string VdaSessionId, string ClientNetworkName)
        {
            // Keep the arguments in the same order as the method's parameters. EventSource names
            // the payload fields after the parameters by position, so a swap would file values
            // under the wrong field names.
            WriteEvent(LaunchEventId,
            Version, ProductHeader, TransactionId, Component, Time, EventName, Code, Message, Type, DestinationComponent,
            ChildTransactionID, SenderName, SenderId, SenderVersion, SenderPlatform, SenderPublicIP, SenderPrivateIP, UserID, UserName, App,
            VdaIP, VdaMachineSID, VdaMachineName, ResourceLocationID, VdaSessionId, ClientNetworkName);
        }
    }
}
