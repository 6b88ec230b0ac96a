using System;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.Misc_Helpers
{
    /// <summary>
    /// Level-2 printer information as GetPrinterA returns it. ReservedPointer is the printer's
    /// DEVMODE and ReservedPointerTwo its security descriptor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeStartupInfo
    {
        public string pServerName;
        public string pPrinterName;
        public string pShareName;
        public string pPortName;
        public string pDriverName;
        public string pComment;
        public string pLocation;
        public IntPtr ReservedPointer;
        public string pSepFile;
        public string pPrintProcessor;
        public string pDatatype;
        public string pParameters;
        public IntPtr ReservedPointerTwo;
        public int Attributes;
        public int Priority;
        public int DefaultPriority;
        public int StartTime;
        public int UntilTime;
        public int Status;
        public int cJobs;
        public int AveragePPM;
    }
}
