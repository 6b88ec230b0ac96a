/*
 * Finds the window handle of the taskbar notification area by walking the shell's tray window
 * tree. NotifyArea does the walk through the IDllImport interface it receives in its constructor,
 * and DllImportHelper is the implementation that forwards each lookup to the user32 FindWindow and
 * FindWindowEx calls.
 */
using System;
using System.Runtime.InteropServices;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    class DllImportHelper: IDllImport
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Explicit interface implementation: inside the body, the simple name FindWindow binds to
        /// the static extern and not back to this method, so there is no recursion.
        /// </summary>
        IntPtr IDllImport.FindWindow(string className, string windowName)
        {
            IntPtr hWnd = FindWindow(className, windowName);
            return hWnd;
        }

        IntPtr IDllImport.FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpClassName, string lpWindowName)
        {
            IntPtr hWnd = FindWindowEx(hWndParent, hWndChildAfter, lpClassName, lpWindowName);
            return hWnd;
        }
    }

    class NotifyArea
    {
        private IDllImport _dllImport = null;

        /// <summary>
        /// The IDllImport is kept as given; every lookup in GetNotifyAreaTrayHandle goes through
        /// it.
        /// </summary>
        public NotifyArea(IDllImport dllImport)
        {
            _dllImport = dllImport;
        }

        /// <summary>
        /// Gfx DC uses interop services to return the Notify area tray handle from explorer.exe 
        /// and then add itself as child window to show gfx mode icon indicator.  
        /// </summary>
        /// <returns> 
        /// Returns notify are tray handle if its found,  else returns Zero. 
        /// </returns>
        public IntPtr GetNotifyAreaTrayHandle()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("NotifyArea::GetNotifyAreaTrayHandle : Entry");
            // Each step takes the first child of the named class under the previous handle:
            // Shell_TrayWnd, then TrayNotifyWnd, then SysPager, then ToolbarWindow32. A zero at
            // any step ends the walk and the method returns zero.
            IntPtr systemTrayHandle = _dllImport.FindWindow("Shell_TrayWnd", null);

            if (systemTrayHandle != IntPtr.Zero)
            {
                
                var systrayTrayNotifyWnd = _dllImport.FindWindowEx(systemTrayHandle, IntPtr.Zero, "TrayNotifyWnd", null);
                if (systrayTrayNotifyWnd != IntPtr.Zero)
                {

				    var systrayPager = _dllImport.FindWindowEx(systrayTrayNotifyWnd, IntPtr.Zero, "SysPager", null);
                    if (systrayPager != IntPtr.Zero)
                    {

					    var systrayNotifyArea = _dllImport.FindWindowEx(systrayPager, IntPtr.Zero, "ToolbarWindow32", null);
                        // The last lookup is returned as it is, so it can itself be zero.
                        return systrayNotifyArea;
                    }
                }
            }
            
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("NotifyArea::GetNotifyAreaTrayHandle : Exit");
            return IntPtr.Zero;
        }
    }    
}
