/*
 * Runs the maintenance messenger's message loop, driven by MaintenanceMsgApplicationContext
 * instead of a main form.
 */
using System;
using System.Windows.Forms;

namespace Dravenor.Vuem.MaintenanceMessenger
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MaintenanceMsgApplicationContext());
        }
    }
}
