using System;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>An event handler that is awaited.</summary>
    public delegate Task AsyncEventHandler<TEventArgs>(object sender, TEventArgs e);

    public static class AsyncEventHandlerExtensions
    {
        /// <summary>
        /// Awaits each handler of the invocation list in turn; the first exception stops the rest
        /// and reaches the caller. The event arguments carry the source, so the sender is null.
        /// </summary>
        public static async Task InvokeAsync<TEventArgs>(this AsyncEventHandler<TEventArgs> handler, TEventArgs e)
        {
            foreach (AsyncEventHandler<TEventArgs> item in handler.GetInvocationList())
            {
                await item(null, e).ConfigureAwait(false);
            }
        }
    }
}
