using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Obrotro.Workspace.Client.SDK
{
    internal static class Communication
    {
        private const int ConnectTimeout = 5000;
        private const string PipeName = "\\\\.\\pipe\\CtxSharefilepipe";

        internal static async Task<SFMessage> SendMessageAndAwaitResponse(string message)
        {
            // The pipe name ends with the session ID as eight uppercase hex digits, so session 1
            // gives the suffix "00000001". This keeps each desktop session on its own pipe.
            using (var clientStream = new NamedPipeClientStream(".", PipeName + Process.GetCurrentProcess().SessionId.ToString("X8"), PipeDirection.InOut))
            {
                // ConnectAsync throws TimeoutException if no server accepts within five seconds.
                // Callers see that as a failed task.
                await clientStream.ConnectAsync(ConnectTimeout);
                // ReadMode can only be set once the pipe is connected, so this must stay after
                // ConnectAsync.
                clientStream.ReadMode = PipeTransmissionMode.Message;
                var sWriter = new StreamWriter(clientStream);
                await sWriter.WriteLineAsync(message);
                // Flush before reading, since the server only answers after it has the whole line.
                await sWriter.FlushAsync();
                var sReader = new StreamReader(clientStream);
                // This returns null if the server closes without replying. ToSFMessage then throws
                // instead of returning an empty message.
                var response = await sReader.ReadLineAsync();
                // Closing the writer also closes the pipe stream, so the reader is only used
                // before this point.
                sWriter.Close();
                sReader.Close();
                return SFMessage.ToSFMessage(response);
            }
        }

        /// <summary>
        /// Fire-and-forget send. It expects no reply and returns once the line has been flushed.
        /// </summary>
        internal static async Task SendMessage(string message)
        {
            var sessionID = Process.GetCurrentProcess().SessionId;
            using (var clientStream = new NamedPipeClientStream(".", PipeName + sessionID.ToString("X8"), PipeDirection.InOut))
            {
                await clientStream.ConnectAsync(ConnectTimeout);
                // ReadMode is set here only after ConnectAsync, for the same reason as in
                // SendMessageAndAwaitResponse.
                clientStream.ReadMode = PipeTransmissionMode.Message;
                using (var sWriter = new StreamWriter(clientStream))
                {
                    await sWriter.WriteLineAsync(message);
                    await sWriter.FlushAsync();
                }
            }
        }
    }

    public class CWAWorkspaceApp : ICWAWorkspaceApp
    {
        /// <summary>
        /// Fired when receiver is logged off
        /// </summary>
        public event EventHandler ReceiverLoggedOff;

        /// <summary>
        /// Fired when receiver app exited
        /// </summary>
        public event EventHandler ReceiverAppExited;

        /// <summary>
        /// Fired once primary account is changed
        /// </summary>
        public event EventHandler PrimaryAccountChanged;

        /// <summary>
        /// Fire when Listener encounters errors
        /// </summary>
        public event EventHandler<ListenerEventArgs> ListenerError;

        /// <summary>
        /// API invokes AIM to listen to notifications
        /// </summary>
        public void ListenNotification()
        {
            // This is not awaited, so the caller returns at once. It receives one notification per
            // call and then ends; call again to keep listening.
            Task.Run(async () =>
            {
                try
                {
                    // This awaits the next notification the server sends after registering, which
                    // can take as long as the server waits.
                    var sfMsgObj = await Communication.SendMessageAndAwaitResponse(Messages.SF2SSP_OBROTRO_RECEIVER_REGISTER_NOTIFICATION);

                    // Handlers run on a thread-pool thread. Any other message type is dropped
                    // without raising an event.
                    if (sfMsgObj.Type == Messages.SSP2SF_LOGOFF_RECEIVER)
                    {
                        ReceiverLoggedOff?.Invoke(this, EventArgs.Empty);
                    }
                    else if (sfMsgObj.Type == Messages.SSP2SF_EXIT_RECEIVER)
                    {
                        ReceiverAppExited?.Invoke(this, EventArgs.Empty);
                    }
                    else if (sfMsgObj.Type == Messages.SSP2SF_PRIMARY_STORE_CHANGED)
                    {
                        PrimaryAccountChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception exp)
                {
                    ListenerEventArgs e = new ListenerEventArgs(exp);
                    ListenerError?.Invoke(this, e);
                }
            });
        }

        /// <summary>
        /// API invokes AIM to handle remote wipeout process
        /// </summary>
        public async Task NotifyRemoteWipe()
        {
            await Task.Run(() =>
            {
                return Communication.SendMessage(Messages.SF2SSP_REMOTEWIPE);

            });
        }

        /// <summary>
        /// API invokes AIM to handle remote logoff process
        /// </summary>
        public async Task NotifyLogOff()
        {
            await Task.Run(() =>
            {
                return Communication.SendMessage(Messages.SF2SSP_REMOTELOGOFF);
            });
        }

        /// <summary>
        /// API invokes AIM to get SSO token
        /// </summary>
        /// <returns>SFMessage</returns>
        /// <exception cref="Exception"></exception>
        public async Task<SFMessage> GetToken()
        {
            // This may start the client and wait up to five seconds for it. It returns null when
            // the client is not installed or cannot be started.
            if (CheckCWAStatus.StartObrotroWorkspaceApp())
            {
                var sfMsgObj = await Task.Run(() =>
                {
                    return Communication.SendMessageAndAwaitResponse(Messages.SF2SSP_OBROTRO_RECEIVER_GET_TOKEN);
                });

                // A non-zero code, such as PrimaryAccountNotConfigured (1), becomes a plain
                // Exception that carries the server's message.
                if (sfMsgObj.ErrorCode != ErrorMessageCode.Success)
                {
                    throw new Exception(sfMsgObj.ErrorMessage);
                }

                return sfMsgObj;  
            }
            return null;
        }

        /// <summary>
        /// API invokes AIM to get signed in ShareFile account details.
        /// </summary>
        /// <returns>SFMessage</returns>
        public async Task<SFMessage> GetLoggedInUser()
        {
            // Unlike GetToken, this never starts the client. It returns null when the client is
            // not running.
            if (CheckCWAStatus.ISCWARunning())
            {
                var sfMsgObj = await Task.Run(() =>
                {
                    return Communication.SendMessageAndAwaitResponse(Messages.SF2SSP_LOGGEDIN_USER);
                });
                // ErrorCode is not checked here, so callers must inspect it themselves.
                return sfMsgObj;
            }
            return null;
        }
    }

    public class ListenerEventArgs : EventArgs
    {
        /// <summary>
        /// Get or set error message
        /// </summary>
        public Exception CustomException { get; set; }

        /// <summary>
        /// Constructor with error message 
        /// </summary>
        /// <param name="customExceptionmsg">error message</param>
        public ListenerEventArgs(Exception customExceptionmsg)
        {
            CustomException = customExceptionmsg;
        }
    }

    public class Messages
    {
        /// <summary>
        /// Message has SSO token
        /// </summary>
        public const String SSP2SF_OBROTRO_RECEIVER_SEND_TOKEN = "SSP2SF_OBROTRO_RECEIVER_SEND_TOKEN";

        /// <summary>
        /// Message is logoff notification 
        /// </summary>
        public const String SSP2SF_LOGOFF_RECEIVER = "SSP2SF_LOGOFF_RECEIVER";

        /// <summary>
        /// Message is receiver exit notification
        /// </summary>
        public const String SSP2SF_EXIT_RECEIVER = "SSP2SF_EXIT_RECEIVER";

        /// <summary>
        /// Message has signed in ShareFile account
        /// </summary>
        public const String SSP2SF_LOGGEDIN_USER = "SSP2SF_LOGGED_USER";

        /// <summary>
        /// Message is primary account changed notification
        /// </summary>
        public const String SSP2SF_PRIMARY_STORE_CHANGED = "SSP2SF_PRIMARY_STORE_CHANGED";

        /// <summary>
        /// HOST sends the message to AIM to request SSO token
        /// </summary>
        public const String SF2SSP_OBROTRO_RECEIVER_GET_TOKEN = "SF2SSP_OBROTRO_RECEIVER_GET_TOKEN";

        /// <summary>
        /// HOST sends the message to AIM to register for notification
        /// </summary>
        public const String SF2SSP_OBROTRO_RECEIVER_REGISTER_NOTIFICATION = "SF2SSP_OBROTRO_RECEIVER_REGISTER_NOTIFICATION";

        /// <summary>
        /// Host sends the message to AIM to notify remote wipe
        /// </summary>
        public const String SF2SSP_REMOTEWIPE = "SF2SSP_REMOTEWIPE";

        /// <summary>
        /// Host sends the message to AIM to notify remote logoff 
        /// </summary>
        public const String SF2SSP_REMOTELOGOFF = "SF2SSP_REMOTELOGOFF";

        /// <summary>
        /// HOSt sends the message to AIM to request signed in ShareFile account details
        /// </summary>
        public const String SF2SSP_LOGGEDIN_USER = "SF2SSP_LOGGEDIN_USER";
    }
}
