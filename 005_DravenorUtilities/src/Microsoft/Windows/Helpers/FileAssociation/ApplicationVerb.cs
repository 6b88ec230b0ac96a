namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Represents an application verb. A verb defines an action associated with an application. Executable files,
    /// for example, generally have the 'open' verb associated with them.
    /// </summary>
    public class ApplicationVerb
    {
        /// <summary>
        /// Both values are fixed at construction and are not checked for null; SetVerbs calls
        /// Name.ToLower, so a null name fails there.
        /// </summary>
        private string command;

        private string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationVerb"/> class with the specified name
        /// and command to execute on the shell.
        /// </summary>
        /// <param name="name">The name of the verb, such as 'open'.</param>
        /// <param name="command">The command to execute on the shell, such as 'c:\windows\notepad.exe %1'</param>
        public ApplicationVerb(string name, string command)
        {
            this.name = name;
            // Command is kept exactly as passed; the registry writers store it with environment
            // tokens unexpanded.
            this.command = command;
        }

        /// <summary>
        /// Gets the command to execute on the shell.
        /// </summary>
        /// <value>The command that is executed on the shell.</value>
        public string Command
        {
            get
            {
                return command;
            }
        }

        /// <summary>
        /// Gets the name of the verb.
        /// </summary>
        /// <value>The name of the verb.</value>
        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}
