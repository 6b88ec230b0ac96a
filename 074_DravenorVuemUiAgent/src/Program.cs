using System;
using System.Windows.Forms;

namespace Dravenor.Vuem.UiAgent
{
    internal static class Program
    {
        /// <summary>
        /// Runs the tray agent of the current session until it exits.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UiAgentApplicationContext(false));
        }

        /// <summary>
        /// Ends the process once the application context has been disposed.
        /// </summary>
        public static void Exit()
        {
            Environment.Exit(0);
        }
    }
}
