namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Instance access to ShellNotification, telling the shell that associations changed.
    /// </summary>
    public class ShellNotifier
    {
        public void NotifyOfChange()
        {
            ShellNotification.NotifyOfChange();
        }
    }
}
