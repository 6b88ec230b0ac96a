using System;
using System.Threading.Tasks;

namespace Obrotro.Workspace.Client.SDK
{
    /// <summary>
    /// Interface containing the signature of method to be implemented by SDK.
    /// </summary>
    public interface ICWAWorkspaceApp
    {
        /// <summary>
        /// Listening event notification from CWA
        /// </summary>
        void ListenNotification();

        /// <summary>
        /// remote wipe
        /// </summary>
        Task NotifyRemoteWipe();

        /// <summary>
        /// logoff
        /// </summary>
        Task NotifyLogOff();

        /// <summary>
        /// Get token form AIM
        /// </summary>
        Task<SFMessage> GetToken();

        /// <summary>
        /// Get loggedin user from AIM
        /// </summary>
        Task<SFMessage> GetLoggedInUser();

        /// <summary>
        /// Fired when Receiver logoff is triggered in AIM
        /// </summary>
        event EventHandler ReceiverLoggedOff;

        /// <summary>
        /// Fired when receiver exited in AIM
        /// </summary>
        event EventHandler ReceiverAppExited;

        /// <summary>
        /// Fired when primary account is changed in AIM
        /// </summary>
        event EventHandler PrimaryAccountChanged;

        /// <summary>
        /// Fired when unable to listen to AIM notifications
        /// </summary>
        event EventHandler<ListenerEventArgs> ListenerError;
    }
}
