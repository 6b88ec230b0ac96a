/*
 * Holds one named verb of a program: its name, the command string paired with it, and whether it
 * is the default. The constructor sets all three once, and properties expose them read-only.
 */
namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    public class ProgramVerb
    {
        private string mCommand;
        private string mName;
        private bool mIsDefault;
        public ProgramVerb(string name, string command, bool isdefault)
        {
            mName = name;
            mCommand = command;
            mIsDefault = isdefault;
        }

        public string Command
        {
            get { return mCommand; }
        }
        public string Name
        {
            get { return mName; }
        }

        public bool isDefault
        {
            get { return mIsDefault; }
        }
    }
}
