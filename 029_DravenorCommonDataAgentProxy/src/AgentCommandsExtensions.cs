using Dravenor.Common.Data.Contracts;
using System;
using System.Threading.Tasks;

namespace Dravenor.Common.Data.Agent.Proxy
{
    internal static class AgentCommandsExtensions
    {
        /// <summary>
        /// Sends a user process event to a session agent without waiting on the caller's thread.
        /// The task yields false when the callback channel has failed or closed.
        /// </summary>
        public static Task<bool> TryInvokeCallbackAsync(this IAgentCommands channel, string userProcessEvent)
        {
            return Task.Run(() =>
            {
                try
                {
                    channel.NotifyUserProcessEvent(userProcessEvent);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }
    }
}
