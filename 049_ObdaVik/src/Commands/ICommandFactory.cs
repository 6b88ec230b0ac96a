/*
 * Maps an incoming command request to the command that will execute it.
 */
using ShareFile.Client.Windows.Models.Types.ServiceCommands;

namespace ObdaVik.Commands
{
    public interface ICommandFactory
    {
        ICommand GetCommand(CommandRequest request);
    }
}
