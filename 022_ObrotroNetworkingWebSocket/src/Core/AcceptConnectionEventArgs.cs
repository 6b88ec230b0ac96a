using System;
using System.Net;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>
    /// An incoming WebSocket request that handlers may reject. It stays accepted unless Reject is
    /// called; Reject completes the HTTP response with the given status.
    /// </summary>
    public class AcceptConnectionEventArgs : EventArgs
    {
        protected AcceptConnectionEventArgs(HttpListenerContext httpListenerContext)
        {
            Context = httpListenerContext;
        }

        public HttpListenerContext Context { get; }

        public bool IsAccepted { get; private set; } = true;

        /// <summary>The subprotocol passed to the WebSocket handshake; null for none.</summary>
        public string SelectedSubProtocol { get; set; }

        public void Reject(int statusCode, string statusDescription)
        {
            IsAccepted = false;
            var response = Context.Response;
            response.StatusCode = statusCode;
            if (statusDescription != null) response.StatusDescription = statusDescription;
            response.Close();
        }

        public override string ToString()
        {
            return "[RemoteEndPoint=\"" + Context.Request.RemoteEndPoint + "\", Url=\"" + Context.Request.Url +
                "\", SubProtocol=\"" + SelectedSubProtocol + "\", IsAccepted=" + IsAccepted + "]";
        }
    }
}
