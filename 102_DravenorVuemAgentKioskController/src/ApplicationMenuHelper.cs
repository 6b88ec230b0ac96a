/*
 * Removes the Close command from a window's system menu via user32, fetching the current menu with
 * bRevert false.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravenor.Vuem.Agent.Kiosk.Controller {
    public static class ApplicationMenuHelper {
        public const int SC_CLOSE = 0xF060;
        [DllImport("user32.dll")]
        public static extern int DeleteMenu(IntPtr hMenu, int nPosition, int wFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        public static void RemoveCloseMenuItem(IntPtr hWnd) {
            // With wFlags 0 (by command), SC_CLOSE is treated as a command ID; the result is
            // ignored.
            _ = DeleteMenu(GetSystemMenu(hWnd, false), SC_CLOSE, 0);
        }
    }
}
