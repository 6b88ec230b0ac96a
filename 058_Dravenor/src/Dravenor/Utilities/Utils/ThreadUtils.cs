using System;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// Utility class for thread synchronization
    /// </summary>
    public static class ThreadUtils
    {
        /// <summary>
        /// These are the Win32 message numbers used with PostThreadMessage.
        /// </summary>
        public const uint WM_QUIT = 0x0012;
        public const uint WM_CLOSE = 0x0010;

        /// <summary>
        /// Post a message to the thread message queue
        /// </summary>
        /// <param name="idThread">The thread ID</param>
        /// <param name="Msg">The message</param>
        /// <param name="wParam">First parameter</param>
        /// <param name="lParam">Second parameter</param>
        /// <returns>True if success</returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostThreadMessage(int idThread, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends a close message to the thread
        /// </summary>
        /// <param name="nExitCode">The exit code</param>        
        [DllImport("user32.dll")]
        public static extern void PostQuitMessage(int nExitCode);
    }
}
