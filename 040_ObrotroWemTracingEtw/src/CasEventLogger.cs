/*
 * Exposes one lazily created, process-wide logger that turns a CvadSessionLaunchEvent into a call
 * on a single CasEtwEvent source. Callers go through Instance and then WriteLaunchEvent. Four
 * identifier fields are first normalised by CorrectGuid, so an id written in different GUID
 * formats reaches the trace in one form.
 */
using System;

namespace Obrotro.Wem.Tracing.Etw
{
    public class CasEventLogger
    {
        /// <summary>
        /// Volatile lets other threads see the fully built instance after the unlocked null check
        /// below.
        /// </summary>
        private static volatile CasEventLogger _inst = null;
        private static readonly object _instLock = new object();

        public static CasEventLogger Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each creating a logger, and so a second
                // event source with the same Guid.
                if (_inst == null)
                {
                    lock (_instLock)
                    {
                        if (_inst == null)
                        {
                            _inst = new CasEventLogger();
                        }
                    }
                }
                return _inst;
            }
        }

        /// <summary>
        /// There is only one logger, so the process holds a single instance of this provider.
        /// </summary>
        private readonly CasEtwEvent _eventSource = new CasEtwEvent();
        /// <summary>
        /// Being private, the constructor leaves Instance as the only way to obtain a logger.
        /// </summary>
        private CasEventLogger()
        {
        }

        /// <summary>
        /// The mapping to the event's parameters is positional. A null launchEvent throws on its
        /// first property read.
        /// </summary>
        public void WriteLaunchEvent(CvadSessionLaunchEvent launchEvent) {
            _eventSource.ObrotroCvadLaunchEvent(launchEvent.Version, launchEvent.ProductHeader, CorrectGuid(launchEvent.TransactionId),
                launchEvent.Component, launchEvent.Time, launchEvent.EventName, launchEvent.Code, launchEvent.Message, launchEvent.Type,
                launchEvent.DestinationComponent, CorrectGuid(launchEvent.ChildTransactionID), launchEvent.SenderName, launchEvent.SenderId,
                launchEvent.SenderVersion, launchEvent.SenderPlatform, launchEvent.SenderPublicIP, launchEvent.SenderPrivateIP, launchEvent.UserID,
                launchEvent.UserName, launchEvent.App, launchEvent.VdaIP, launchEvent.VdaMachineSID, launchEvent.VdaMachineName,
                CorrectGuid(launchEvent.ResourceLocationID), CorrectGuid(launchEvent.VdaSessionId), launchEvent.ClientNetworkName
            );
        }

        /// <summary>
        /// Return properly formatted Guid or original input if unsuccessful.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string CorrectGuid(string input)
        {
            try
            {
                // A braced, uppercase or unhyphenated GUID string comes back lowercase, hyphenated
                // and without braces. Null, empty or unparsable strings fall through unchanged.
                if (!string.IsNullOrEmpty(input) && Guid.TryParse(input, out Guid guid))
                {
                    return guid.ToString();
                }
            }
            catch { }
            return input;
        }
    }
}
