namespace Dravenor.Vuem.MaintenanceMessenger
{
    using System.Windows.Forms;

    /// <summary>
    /// Provides a generic application context
    /// for Windows Forms applications.
    /// </summary>
    public class MaintenanceMsgApplicationContext : ApplicationContext
    {
        #region Members

        /// <summary>
        /// Reading the singleton runs the manager's private constructor, which shows the dialog and
        /// exits the process; the context never reaches a message loop of its own.
        /// </summary>
        private readonly MaintenanceMsgApplicationManager manager = MaintenanceMsgApplicationManager.GetDesktopInitMsgApplicationManagerObject();

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="MaintenanceMsgApplicationContext"/> class.</summary>
        public MaintenanceMsgApplicationContext()
        {
        }

        #endregion
    }
}
