/*
 * Wraps the winspool printer calls for the current user. EnumPrinters lists printers of the chosen
 * kinds by asking Windows for the buffer size first and then filling the buffer.
 * GetWin32NetworkPrintersList reduces that list to connection names. AddPrinterConn and
 * RemovePrinterConn add and delete connections. GetDftPrinter and SetDftPrinter read and change
 * the default printer: the getter uses the same two-call size probe, and the setter can broadcast
 * a settings change so running programs see the new default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>The user's printer connections and default printer (winspool).</summary>
    public static class NetworkPrinterUtils
    {
        /// <summary>
        /// Broadcast target, message and flag used by SetDftPrinter; SMTO_ABORTIFHUNG keeps a hung
        /// window from holding the broadcast past its timeout.
        /// </summary>
        private const int HWND_BROADCAST = 0xFFFF;
        private const int WM_SETTINGCHANGE = 0x001A;
        private const int SMTO_ABORTIFHUNG = 0x0002;

        [Flags]
        public enum PrinterEnumFlags
        {
            PRINTER_ENUM_LOCAL = 0x00000002,
            PRINTER_ENUM_CONNECTIONS = 0x00000004
        }

        /// <summary>
        /// Sequential Unicode layout so Marshal.PtrToStructure can read each entry of the level 2
        /// buffer; the field order must follow the native PRINTER_INFO_2 exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_2
        {
            public string pServerName;
            public string pPrinterName;
            public string pShareName;
            public string pPortName;
            public string pDriverName;
            public string pComment;
            public string pLocation;
            public IntPtr pDevMode;
            public string pSepFile;
            public string pPrintProcessor;
            public string pDatatype;
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        }

        /// <summary>
        /// Native export; the managed EnumPrinters overload below calls it twice, the first time
        /// with no buffer.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool EnumPrinters(PrinterEnumFlags flags, string name, int level, IntPtr printerEnum, int bufferSize, out int needed, out int returned);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool AddPrinterConnection(string name);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeletePrinterConnection(string name);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDefaultPrinter(StringBuilder buffer, ref int size);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDefaultPrinter(string name);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, string lParam, int flags, int timeout, out IntPtr result);

        /// <summary>The printers of the given kinds (level 2 information).</summary>
        public static PRINTER_INFO_2[] EnumPrinters(PrinterEnumFlags flags)
        {
            int needed, returned;
            // This first call, with a zero-size buffer, is expected to fail; it only reports in
            // needed the bytes required for the entries plus the strings they point to, so its
            // return value is ignored.
            EnumPrinters(flags, null, 2, IntPtr.Zero, 0, out needed, out returned);
            // Zero bytes needed means there is no printer of the requested kinds, so an empty
            // array is returned without allocating.
            if (needed == 0) return new PRINTER_INFO_2[0];
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                // The second call fills the buffer; a failure here becomes a Win32Exception
                // carrying the last Win32 error, and finally still frees the buffer.
                if (!EnumPrinters(flags, null, 2, buffer, needed, out needed, out returned))
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                var printers = new PRINTER_INFO_2[returned];
                // The entries lie back to back at the start of the buffer, so entry i begins at
                // buffer + i * size; in a 64-bit process the struct takes 136 bytes, so entry 2
                // begins 272 bytes in.
                int size = Marshal.SizeOf(typeof(PRINTER_INFO_2));
                for (int i = 0; i < returned; i++)
                    printers[i] = (PRINTER_INFO_2)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(PRINTER_INFO_2));
                return printers;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>The names ("\\srv\printer") of the user's network printer connections.</summary>
        public static bool GetWin32NetworkPrintersList(out List<string> printers)
        {
            try
            {
                // PRINTER_ENUM_CONNECTIONS limits the list to printers the user has connected to;
                // any exception from EnumPrinters ends in an empty list and false.
                printers = EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS).Select(p => p.pPrinterName).ToList();
                return true;
            }
            catch (Exception)
            {
                printers = new List<string>();
                return false;
            }
        }

        /// <summary>
        /// Returns the raw winspool result; because SetLastError is set on the import, the caller
        /// can read the reason with Marshal.GetLastWin32Error.
        /// </summary>
        public static bool AddPrinterConn(string printerName)
        {
            return AddPrinterConnection(printerName);
        }

        public static bool RemovePrinterConn(string printerName, ref int errorCode)
        {
            // errorCode is written only on failure and keeps the caller's value on success.
            if (DeletePrinterConnection(printerName)) return true;
            errorCode = Marshal.GetLastWin32Error();
            return false;
        }

        /// <summary>The default printer's name; empty when there is none.</summary>
        public static string GetDftPrinter()
        {
            int size = 0;
            // Probe call with no buffer: it fails and sets size to the characters needed,
            // terminating null included; a size of zero means no default printer is set.
            GetDefaultPrinter(null, ref size);
            if (size == 0) return string.Empty;
            var name = new StringBuilder(size);
            // If the second call fails, an empty string is returned, the same as when there is no
            // default printer.
            return GetDefaultPrinter(name, ref size) ? name.ToString() : string.Empty;
        }

        /// <summary>
        /// Makes printerName the default printer (null picks the first one available); notify
        /// tells running programs that the default changed.
        /// </summary>
        public static bool SetDftPrinter(string printerName, bool notify)
        {
            // When setting the default fails, nothing is broadcast.
            if (!SetDefaultPrinter(printerName)) return false;
            IntPtr ignored;
            // SendMessageTimeout waits at most 1000 ms for each window and its result is ignored,
            // so the method returns true as soon as the default is set.
            if (notify) SendMessageTimeout(new IntPtr(HWND_BROADCAST), WM_SETTINGCHANGE, IntPtr.Zero, "windows", SMTO_ABORTIFHUNG, 1000, out ignored);
            return true;
        }
    }
}
