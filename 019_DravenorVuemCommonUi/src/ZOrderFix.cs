using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Common.Ui
{
    /// <summary>
    /// Mirrors the Win32 SWP_ flags for SetWindowPos; members share values where the native
    /// constants do, such as DrawFrame and FrameChanged, or DoNotChangeOwnerZOrder and
    /// DoNotReposition.
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags : uint
    {
        // ReSharper disable InconsistentNaming
        /// <summary>
        /// If the calling thread and the thread that owns the window are attached to different input queues, 
        /// the system posts the request to the thread that owns the window. This prevents the calling thread from 
        /// blocking its execution while other threads process the request.
        /// </summary>
        SynchronousWindowPosition = 0x4000, // ASYNCWINDOWPOS

        /// <summary>
        /// Prevents generation of the WM_SYNCPAINT message.
        /// </summary>
        DeferErase = 0x2000, // DEFERERASE

        /// <summary>
        /// Draws a frame (defined in the window's class description) around the window.
        /// </summary>
        DrawFrame = 0x0020, // DRAWFRAME

        /// <summary>
        /// Applies new frame styles set using the SetWindowLong function. Sends a WM_NCCALCSIZE message to 
        /// the window, even if the window's size is not being changed. If this flag is not specified, 
        /// WM_NCCALCSIZE is sent only when the window's size is being changed.
        /// </summary>
        FrameChanged = 0x0020, // FRAMECHANGED

        /// <summary>
        /// Hides the window.
        /// </summary>
        HideWindow = 0x0080, // HIDEWINDOW

        /// <summary>
        /// Does not activate the window. If this flag is not set, the window is activated and moved to the 
        /// top of either the topmost or non-topmost group (depending on the setting of the hWndInsertAfter 
        /// parameter).
        /// </summary>
        DoNotActivate = 0x0010, // NOACTIVATE

        /// <summary>
        /// Discards the entire contents of the client area. If this flag is not specified, the valid 
        /// contents of the client area are saved and copied back into the client area after the window is sized or 
        /// positioned.
        /// </summary>
        DoNotCopyBits = 0x0100, // NOCOPYBITS

        /// <summary>
        /// Retains the current position (ignores X and Y parameters).
        /// </summary>
        IgnoreMove = 0x0002, // NOMOVE

        /// <summary>
        /// Does not change the owner window's position in the Z order.
        /// </summary>
        DoNotChangeOwnerZOrder = 0x0200, // NOOWNERZORDER

        /// <summary>
        /// Does not redraw changes. If this flag is set, no repainting of any  kind occurs. This applies to 
        /// the client area, the nonclient area (including the title bar and scroll bars), and any part of the parent 
        /// window uncovered as a result of the window being moved. When this flag is set, the application must 
        /// explicitly invalidate or redraw any parts of the window and parent window that need redrawing.
        /// </summary>
        DoNotRedraw = 0x0008, // NOREDRAW

        /// <summary>
        /// Same as the SWP_NOOWNERZORDER flag.
        /// </summary>
        DoNotReposition = 0x0200, // NOREPOSITION

        /// <summary>
        /// Prevents the window from receiving the WM_WINDOWPOSCHANGING message.
        /// </summary>
        DoNotSendChangingEvent = 0x0400, // NOSENDCHANGING

        /// <summary>
        /// Retains the current size (ignores the cx and cy parameters).
        /// </summary>
        IgnoreResize = 0x0001, // NOSIZE
        /// <summary>
        /// Keeps the current Z order, ignoring the insert-after handle.
        /// </summary>
        IgnoreZOrder = 0x0004, // NOZORDER
        /// <summary>
        /// Makes the window visible as part of the call.
        /// </summary>
        ShowWindow = 0x0040, // SHOWWINDOW
    }

    /// <summary>
    /// Supplies function wrappers for changing a window's Z-Order.
    /// </summary>
    public class ZOrderFix
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Special insert-after handles for SetWindowPos: 1 bottom, -2 non-topmost, 0 top, -1
        /// topmost.
        /// </summary>
        private readonly IntPtr HWND_BOTTOM = new IntPtr( 1);
        private readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private readonly IntPtr HWND_TOP = new IntPtr(0);
        private readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        /// <param name="hWnd">The window to reposition.</param>
        /// <param name="childPosition">Constant to indicate the position of the 
        /// window in the Z-Order. 0 for absolute top, 1 for absolute bottom, 
        /// -1 for topmost, and -2 for no-topmost.</param>
        /// <remarks> For more information see the SetWindowPos function in the SDK.</remarks>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr childPosition, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        public ZOrderFix(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Moves the main window of process p to the bottom of the Z order without activating it.
        /// </summary>
        public void SendToBack(Process p, Form currentWindow)
        {
            // Position and size are passed, but IgnoreMove and IgnoreResize make SetWindowPos
            // ignore them, so only the Z order changes.
            var left = currentWindow.Location.X;
            var top = currentWindow.Location.Y;
            var height = currentWindow.Height;
            var width = currentWindow.Width;
            try
            {
                // A process with no main window has a zero handle. The false return from
                // SetWindowPos is not checked, so only managed exceptions, for example from
                // reading MainWindowHandle, reach the catch.
                SetWindowPos(p.MainWindowHandle, HWND_BOTTOM, left, top, 400, width,
                    SetWindowPosFlags.DoNotActivate | SetWindowPosFlags.IgnoreMove | SetWindowPosFlags.IgnoreResize);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so a failed reorder never breaks the caller.
                _logger.AddException(MiscUtils.GetCodePath(),
                    "VUEM: Error Bring window to Topmost: " + ex);
            }
        }

        /// <summary>
        /// Makes the form topmost and shown, keeping its current bounds. Reading Handle creates the
        /// native window if it does not exist yet. The return value is not checked and nothing is
        /// caught here.
        /// </summary>
        public void SendToFront(Form window)
        {
            SetWindowPos(window.Handle, HWND_TOPMOST, window.Left, window.Top, window.Width, window.Height, SetWindowPosFlags.ShowWindow);
        }
    }
}
