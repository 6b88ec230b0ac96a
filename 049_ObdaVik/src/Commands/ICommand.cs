/*
 * Runs one command for a caller session, writing output to a text writer and returning a response.
 */
using System.IO;
using System.Threading.Tasks;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;

namespace ObdaVik.Commands
{
    public interface ICommand
    {
        Task<CommandResponse> Execute(uint callerSessionId, TextWriter writer);
    }
}
