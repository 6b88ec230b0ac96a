using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dravenor.Vuem.SelfServices
{
    /// <summary>
    /// Opens a printer driver's settings dialog (winspool) owned by a window.
    /// </summary>
    public class PrinterSettingsManagement
    {
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool PrinterProperties(IntPtr hWnd, IntPtr hPrinter);

        /// <summary>
        /// Shows the dialog modally; a printer that cannot be opened throws.
        /// </summary>
        public void EditPrinterSettings(IWin32Window owner, string printerName)
        {
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                PrinterProperties(owner.Handle, hPrinter);
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }
    }
}
