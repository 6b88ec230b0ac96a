/*
 * Runs a Windows Forms message loop, owned by HiddenLauncherApplicationContext, until that context
 * exits.
 */
using System;
using System.Windows.Forms;

namespace Dravenor.Vuem.HiddenLauncher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new HiddenLauncherApplicationContext());
        }
    }
}
