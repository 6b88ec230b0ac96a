namespace ShareFile.Client.Windows.Models.Types.ServiceCommands
{
    /// <summary>
    /// A command sent by the client; commands that carry data derive from it.
    /// </summary>
    public class CommandRequest
    {
        public CommandType CommandType { get; set; }

        public CommandRequest()
        {
        }

        public CommandRequest(CommandType commandType)
        {
            CommandType = commandType;
        }
    }
}
