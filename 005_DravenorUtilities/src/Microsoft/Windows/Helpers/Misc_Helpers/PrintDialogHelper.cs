namespace Dravenor.Utilities.Microsoft.Windows.Helpers.Misc_Helpers
{
    /// <summary>
    /// The pointer fields are declared as IntPtr, so they match the native pointer width.
    /// </summary>
    public struct PRINTER_DEFAULTS
    {
        public System.IntPtr pDatatype;
        public System.IntPtr pDevMode;
        public int DesiredAccess;
    }

    /// <summary>
    /// The values start at 1, so a zeroed PrinterData has no valid orientation or duplex.
    /// </summary>
    public enum PageOrientation
    {
        DMORIENT_PORTRAIT = 1,
        DMORIENT_LANDSCAPE = 2,
    }

    public enum PageDuplex
    {
        DMDUP_SIMPLEX = 1,
        DMDUP_VERTICAL = 2,
        DMDUP_HORIZONTAL = 3,
    }

    public struct PrinterData
    {
        public PageOrientation Orientation;
        public PaperSize Size;
        public PaperSource source;
        public PageDuplex Duplex;
    }
}
