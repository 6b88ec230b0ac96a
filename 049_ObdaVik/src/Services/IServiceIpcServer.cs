using System.Threading;
using System.Threading.Tasks;

namespace ObdaVik.Services
{
    /// <summary>
    /// Service that handles Client Service Inter-Process Communication
    /// </summary>
    public interface IServiceIpcServer
    {
        /// <summary>
        /// Executes the command sent by the client service and returns its result.
        /// </summary>
        /// <param name="ct"><see cref="CancellationToken"/> for the server thread to cancel execution.</param>
        Task Run(CancellationToken ct);
    }
}
