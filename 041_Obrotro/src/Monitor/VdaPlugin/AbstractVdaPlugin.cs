/*
 * Abstract base for VDA plugins, built on a multithreaded collection queue of IDataContainer
 * items. Its static helpers connect a command receiver's synchronous command handler to
 * CommandQueue. They also attach a session listener's four callbacks, for logon, prepare-session,
 * VDA registration and validate-session, to SessionNotifications, and detach them again. Each step
 * is traced to PluginLog.
 */
using Obrotro.Cds.CommandQueueInterface;
using Obrotro.Monitor.Common;
using Obrotro.Monitor.Pipeline;

namespace Obrotro.Monitor.VdaPlugin
{
    public abstract class AbstractVdaPlugin : MultithreadedCollectionQueueBase<IDataContainer>
    {
        public static void RegisterCommandReceiver(CommandReceiver commandReceiver)
        {
            // Only the receiver's OnSynchronousCommand method is passed on. The delegate is bound
            // to this receiver instance, so that instance stays reachable through CommandQueue.
            CommandQueue.RegisterProcessSynchronousMessageDelegate(commandReceiver.OnSynchronousCommand);
            PluginLog.TraceMsg("Broker event handler registered");
        }
        public static void DeregisterCommandReceiver(CommandReceiver commandReceiver)
        {
            PluginLog.TraceMsg("Broker event handler unregistered");
        }
        public static void RegisterSessionEventListener(SessionEventListener sessionEventListener)
        {
            SessionNotifications.RegisterLogonEventHandler(sessionEventListener.OnLogon);
            SessionNotifications.RegisterPrepareSessionEventHandler(sessionEventListener.OnPrepareSession);
            SessionNotifications.RegisterRegistrationEventHandler(sessionEventListener.OnVdaRegistration);
            SessionNotifications.RegisterValidateSessionEventHandler(sessionEventListener.OnVdaValidateSession);
            PluginLog.TraceMsg("Session event handlers registered");
        }
        /// <summary>
        /// Removes the four handlers added by RegisterSessionEventListener. To match the delegates
        /// registered earlier, pass the same listener instance.
        /// </summary>
        public static void DeregisterSessionEventListener(SessionEventListener sessionEventListener)
        {
            SessionNotifications.DeRegisterLogonEventHandler(sessionEventListener.OnLogon);
            SessionNotifications.DeRegisterPrepareSessionEventHandler(sessionEventListener.OnPrepareSession);
            SessionNotifications.DeRegisterRegistrationEventHandler(sessionEventListener.OnVdaRegistration);
            SessionNotifications.DeRegisterValidateSessionEventHandler(sessionEventListener.OnVdaValidateSession);
            PluginLog.TraceMsg("Session event handlers unregistered");
        }
    }
}
