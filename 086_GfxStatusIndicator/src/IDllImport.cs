using System;

namespace GfxStatusIndicator
{
    /// <summary>
    /// The window lookups NotifyArea needs; DllImportHelper answers them with user32.
    /// </summary>
    interface IDllImport
    {
        IntPtr FindWindow(string className, string windowName);

        IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpClassName, string lpWindowName);
    }
}
