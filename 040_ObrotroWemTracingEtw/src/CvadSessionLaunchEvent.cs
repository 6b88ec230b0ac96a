/*
 * Holds one session launch trace record as twenty-six settable string properties, plus constant
 * codes and messages for logon policy processing. Callers fill an instance and pass it to
 * CasEventLogger.WriteLaunchEvent, which copies every property to the event in a fixed order.
 * Version, ProductHeader and Component have preset values, and TransactionId, Time, EventName,
 * Code, Message and Type start null. Every other property starts as an empty string.
 */
namespace Obrotro.Wem.Tracing.Etw
{
    /// <summary>
    /// A collection of recommended constants useable in the applicable properties.
    /// </summary>
    public class CvadSessionLaunchEvent
    {
        /// <summary>
        /// Nothing here ties these three values to a property. Type and EventName accept any
        /// string.
        /// </summary>
        public const string StartEvent = "start";
        public const string EndEvent = "end";
        public const string ErrorEvent = "error";
        public string Version { get; set; } = "1";
        public string ProductHeader { get; set; } = "WEM.Agent";
        /// <summary>
        /// The logger reformats TransactionId, ChildTransactionID, ResourceLocationID and
        /// VdaSessionId as GUIDs when they parse. All other values are passed on exactly as set.
        /// </summary>
        public string TransactionId { get; set; }
        public string Component { get; set; } = "WemAgent";
        public string Time { get; set; }
        public string EventName { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// From here on, defaults are empty strings rather than null, so unset fields are written
        /// as empty.
        /// </summary>
        public string DestinationComponent { get; set; } = string.Empty;
        public string ChildTransactionID { get; set; } = string.Empty;
        public string SenderName { get; set; } = string.Empty;
        public string SenderId { get; set; } = string.Empty;
        public string SenderVersion { get; set; } = string.Empty;
        public string SenderPlatform { get; set; } = string.Empty;
        public string SenderPublicIP { get; set; } = string.Empty;
        public string SenderPrivateIP { get; set; } = string.Empty;
        public string UserID { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string App { get; set; } = string.Empty;
        public string VdaIP { get; set; } = string.Empty;
        public string VdaMachineSID { get; set; } = string.Empty;
        public string VdaMachineName { get; set; } = string.Empty;
        public string ResourceLocationID { get; set; } = string.Empty;
        public string VdaSessionId { get; set; } = string.Empty;
        public string ClientNetworkName { get; set; } = string.Empty;
        #region LogonPerformanceData
        /// <summary>
        /// Used as the event name for all four logon code and message pairs below.
        /// </summary>
        public const string LogonEventName = "ProcessUserPolicies";

        /// <summary>
        /// Each Code constant pairs with the Message constant of the same prefix. All four codes
        /// share the "wem.agent.userpolicy" stem.
        /// </summary>
        public const string LogonStartCode = "wem.agent.userpolicy.start";
        public const string LogonStartMessage = "The WEM agent has started processing group policies for the user.";

        public const string LogonSuccessCode = "wem.agent.userpolicy.end";
        public const string LogonSuccessMessage = "The WEM agent processed group policies for the user successfully. The user logon continues.";

        public const string LogonErrorCode = "wem.agent.userpolicy.error.failure";
        public const string LogonErrorMessage = "The WEM agent failed to process group policies for the user. The user logon continues.";

        /// <summary>
        /// Timeout has its own code, separate from the general failure code, so the two outcomes
        /// can be told apart.
        /// </summary>
        public const string LogonTimeoutCode = "wem.agent.userpolicy.error.timeout";
        public const string LogonTimeoutMessage = "The WEM agent failed to process group policies for the user within the specified time. The user logon continues.";
        #endregion
    }

    
}
