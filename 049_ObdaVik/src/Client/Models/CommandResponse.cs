using System;

namespace ShareFile.Client.Windows.Models.Types.ServiceCommands
{
    /// <summary>
    /// Final answer of the service to a command: success, or the error that stopped it.
    /// </summary>
    public class CommandResponse
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public CommandResponse()
        {
            Success = true;
        }

        public CommandResponse(string errorMessage)
        {
            Success = false;
            ErrorMessage = errorMessage;
        }

        public CommandResponse(Exception exception) : this(exception?.Message ?? "Unknown error")
        {
        }
    }
}
