/*
 * Opens a named printer, reads its level-2 info and its driver settings as a DEVMODE, and
 * overwrites paper source, orientation, paper size and duplex from a PrinterData value. It then
 * writes the result back with SetPrinter. Instance fields carry the printer handle and the
 * unmanaged buffers from GetPrinterSetting into ChangePrinterSetting, so the two must run in that
 * order within one call. ChangePrinterSetting frees pData and phPrinter once SetPrinter returns.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;


namespace Dravenor.Utilities.Microsoft.Windows.Helpers.Misc_Helpers
{
    public class PrinterSettings
    {
	    // printer handle
	    private IntPtr mHPrinter;


        /// <summary>
        /// Access request for OpenPrinter; only DesiredAccess gets a value, and the datatype and
        /// DEVMODE pointers stay zero.
        /// </summary>
        private PRINTER_DEFAULTS pDefaults;
        // holds extended printer information
        private PRINTER_INFO_2 mInfo2;


        // driver settings of the printer
        private DEVMODE pDevMode;

        // pointer to DEVMODE
        private IntPtr hDevModeData;

        // pointer to print info buffer
        private IntPtr phPrinter;

        /// <summary>
        /// Size returned by the first DocumentProperties call, used to allocate hDevModeData when
        /// the printer info carries no DEVMODE.
        /// </summary>
        private int cbData;

        // variables for error handling
        private int iLastError;

        /// <summary>
        /// Byte count the sizing GetPrinter call reports for the level-2 structure; phPrinter is
        /// allocated to exactly this size.
        /// </summary>
        private int iNeeded;

        // flags
        private Int64 iSuccess;

        /// <summary>
        /// First holds the DEVMODE size reported for pData, then the result of the call that fills
        /// it.
        /// </summary>
        private int dwReturned;

        private int dwNeeded;

        /// <summary>
        /// Unmanaged DEVMODE buffer allocated in GetPrinterSetting; ChangePrinterSetting writes the
        /// edited settings into it and then frees it.
        /// </summary>
        private IntPtr pData;

        [DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = false, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetLastError();

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr phPrinter);

        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesA", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPStr)] string pDeviceName, IntPtr pDevModeOutput, ref IntPtr pDevModeInput, int fMode);

        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int dwBuf, out int pdwNeeded);

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern Boolean SetPrinter(IntPtr hPrinter, Int32 level, IntPtr pPrinter, Int32 command);

        public PrinterSettings()
        { }

        /// <summary>
        /// Duplex is accepted only from 1 to 3, so 0 or 4 throws before any printer is opened.
        /// GetPrinterSetting must run first because it fills mHPrinter, mInfo2, pData and
        /// phPrinter, which the rest of the method uses.
        /// </summary>
        public bool ChangePrinterSetting(string PrinterName, PrinterData PS)
        {
            if ((int)PS.Duplex < 1 || (int)PS.Duplex > 3)
            {
                throw new ArgumentOutOfRangeException("Invalid value for Duplex.", "PS.Duplex");
            }
            // open the printer.

            pDevMode = GetPrinterSetting(PrinterName);
            pDevMode.dmDefaultSource = (short)PS.source;
            pDevMode.dmOrientation = (short)PS.Orientation;
            pDevMode.dmPaperSize = (short)PS.Size;
            pDevMode.dmDuplex = (short)PS.Duplex;
            // Copies the edited DEVMODE into pData, which DocumentProperties sized; the true flag
            // releases what the old structure there referenced before it is overwritten.
            Marshal.StructureToPtr<DEVMODE>(pDevMode, pData, true);
            // Points the level-2 info at the edited settings and clears the security descriptor,
            // so SetPrinter leaves printer security as it is.
            mInfo2.pDevMode = pData;
            mInfo2.pSecurityDescriptor = IntPtr.Zero;
            // Writes the structure back into the GetPrinter buffer, which is then passed to
            // SetPrinter at level 2 with command 0.
            Marshal.StructureToPtr<PRINTER_INFO_2>(mInfo2, phPrinter, true);
            iLastError = Marshal.GetLastWin32Error();
            // The bool becomes 1 or 0. On 0, the Win32 error is read before the buffers are freed,
            // and the exception carries that code.
            iSuccess = Convert.ToInt16(SetPrinter(mHPrinter, 2, phPrinter, 0));
            if (iSuccess == 0L)
            {
                iLastError = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(pData);
                Marshal.FreeHGlobal(phPrinter);
                throw new Win32Exception(iLastError);
            }
            Marshal.FreeHGlobal(pData);
            Marshal.FreeHGlobal(phPrinter);
            if (mHPrinter != IntPtr.Zero)
            {
                ClosePrinter(mHPrinter);
            }
            return Convert.ToBoolean(iSuccess);
        }

        /// <summary>
        /// Opens the printer into mHPrinter and reads its level-2 info into mInfo2. Returns a copy
        /// of the DEVMODE held in pData and leaves both unmanaged buffers allocated for the caller.
        /// </summary>
        private DEVMODE GetPrinterSetting(string printerName)
        {
            pDefaults.pDatatype = IntPtr.Zero;
            pDefaults.pDevMode = IntPtr.Zero;
            pDefaults.DesiredAccess = 0xF000C; //Standard rights required to change the printer setting
            iSuccess = Convert.ToInt32(OpenPrinter(printerName, out mHPrinter, ref pDefaults));
            if (iSuccess == 0L)
            {
                iLastError = Marshal.GetLastWin32Error();
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // Called with a null buffer and size 0 only to learn the needed size in iNeeded; its
            // return value is ignored.
            GetPrinter(mHPrinter, 2, IntPtr.Zero, 0, out iNeeded);
            if (iNeeded <= 0)
            {
                throw new Exception("Unable to get # of bytes needed for structure, GetPrinter");
            }
            // This buffer stays alive after the method returns; ChangePrinterSetting writes into
            // it again and frees it.
            phPrinter = Marshal.AllocHGlobal(iNeeded);
            iSuccess = Convert.ToInt32(GetPrinter(mHPrinter, 2, phPrinter, iNeeded, out dwNeeded));
            if (iSuccess == 0L)
            {
                iLastError = Marshal.GetLastWin32Error();
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            mInfo2 = (PRINTER_INFO_2)Marshal.PtrToStructure(phPrinter, typeof(PRINTER_INFO_2));
            var ptrZero = new IntPtr();
            // When the info has no DEVMODE, one is built: a first DocumentProperties call with
            // mode 0 returns the size, and a second with mode 2 fills the buffer.
            if (mInfo2.pDevMode == IntPtr.Zero)
            {
                var devModeInput = IntPtr.Zero;
                cbData = DocumentProperties(IntPtr.Zero, mHPrinter, printerName, devModeInput, ref devModeInput, 0);
                hDevModeData = Marshal.AllocCoTaskMem(cbData);
                var devModeResult = DocumentProperties(IntPtr.Zero, mHPrinter, printerName, hDevModeData, ref devModeInput, 2);
                if (devModeResult < 0 || hDevModeData == IntPtr.Zero)
                {
                    throw new Exception("Cannot allocate memory");
                }
                mInfo2.pDevMode = hDevModeData;
            }
            // The same two-step sizing and filling produces pData, the DEVMODE that is returned
            // and later edited; this happens whatever mInfo2.pDevMode holds.
            dwReturned = DocumentProperties(IntPtr.Zero, mHPrinter, printerName, IntPtr.Zero, ref ptrZero, 0);
            pData = Marshal.AllocHGlobal(dwReturned);
            dwReturned = DocumentProperties(IntPtr.Zero, mHPrinter, printerName, pData, ref ptrZero, 2);
            var structure = (DEVMODE)Marshal.PtrToStructure(pData, typeof(DEVMODE));
            // iSuccess still holds the second GetPrinter result at this point.
            if (iSuccess == 0L || mHPrinter == IntPtr.Zero)
            {
                iLastError = Marshal.GetLastWin32Error();
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return structure;
        }
    }
}
