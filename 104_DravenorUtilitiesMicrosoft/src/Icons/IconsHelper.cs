/*
 * Finds the desktop's list view window and changes it through window styles and list view
 * messages: auto-arrange on or off, snap to grid on or off, and moving a named icon to a point.
 * Each public method first calls GetDesktopListView and returns false when no list view is found.
 * To move an icon the code needs its index. FindItem gets that index by writing a search record
 * into the shell's own process, because the list view reads the message's pointer in its owner's
 * address space. SetDesktopIconPositionLoop repeats the move on a timer. Nothing is cached, so
 * every call searches the windows again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.Microsoft.Windows.Icons_Helpers
{
    /// <summary>
    /// Arranges the desktop's icons through the shell's desktop list view (SysListView32 under
    /// SHELLDLL_DefView). A logger, when given, receives the steps and failures.
    /// </summary>
    public static class IconsHelper
    {
        private const int GWL_STYLE = -16;
        private const int LVS_AUTOARRANGE = 0x0100;
        private const int LVS_EX_SNAPTOGRID = 0x00080000;
        private const uint LVM_SETITEMPOSITION = 0x100F;
        private const uint LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1036;
        private const uint LVM_FINDITEMW = 0x1053;
        private const uint LVFI_STRING = 0x0002;
        /// <summary>
        /// These are the rights that VirtualAllocEx, VirtualFreeEx and WriteProcessMemory need on
        /// the shell process.
        /// </summary>
        private const uint PROCESS_VM_ACCESS = 0x0008 | 0x0010 | 0x0020;
        /// <summary>
        /// MEM_COMMIT_RESERVE reserves and commits in one call. MEM_RELEASE frees the whole region
        /// and requires a size of zero, which is what FindItem passes.
        /// </summary>
        private const uint MEM_COMMIT_RESERVE = 0x3000, MEM_RELEASE = 0x8000, PAGE_READWRITE = 0x04;
        /// <summary>
        /// Together with the delay below, a fully failed retry loop sleeps 20 × 500 ms, about 10
        /// seconds, before it gives up.
        /// </summary>
        private const int PositionLoopAttempts = 20;
        private const int PositionLoopDelay = 500;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inherit, uint processId);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr VirtualAllocEx(IntPtr process, IntPtr address, UIntPtr size, uint type, uint protect);

        [DllImport("kernel32.dll")]
        private static extern bool VirtualFreeEx(IntPtr process, IntPtr address, UIntPtr size, uint type);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteProcessMemory(IntPtr process, IntPtr address, byte[] buffer, UIntPtr size, out UIntPtr written);

        public static bool SetDesktopAutoArrange(bool enable, ILogger logger = null)
        {
            IntPtr listView = GetDesktopListView(logger);
            if (listView == IntPtr.Zero) return false;
            // Only the auto-arrange bit is set or cleared; the other style bits are kept. The
            // style is written back only when that bit actually changes.
            int style = GetWindowLong(listView, GWL_STYLE);
            int newStyle = enable ? style | LVS_AUTOARRANGE : style & ~LVS_AUTOARRANGE;
            if (newStyle != style) SetWindowLong(listView, GWL_STYLE, newStyle);
            logger?.AddEvent(MiscUtils.GetCodePath(), $"Desktop auto-arrange set to {enable}");
            return true;
        }

        public static bool SetDesktopSnapToGrid(bool enable, ILogger logger = null)
        {
            IntPtr listView = GetDesktopListView(logger);
            if (listView == IntPtr.Zero) return false;
            // wParam is the mask of bits to change and lParam holds their new values. So only snap
            // to grid is touched, and 0 in lParam clears it.
            SendMessage(listView, LVM_SETEXTENDEDLISTVIEWSTYLE, (IntPtr)LVS_EX_SNAPTOGRID, (IntPtr)(enable ? LVS_EX_SNAPTOGRID : 0));
            logger?.AddEvent(MiscUtils.GetCodePath(), $"Desktop snap to grid set to {enable}");
            return true;
        }

        /// <summary>Moves the desktop icon labelled iconName to (x, y); false if it isn't there.</summary>
        public static bool SetDesktopIconPosition(string iconName, int x, int y, ILogger logger = null)
        {
            IntPtr listView = GetDesktopListView(logger);
            if (listView == IntPtr.Zero) return false;
            int index = FindItem(listView, iconName, logger);
            if (index < 0)
            {
                logger?.AddWarning(MiscUtils.GetCodePath(), $"Desktop icon '{iconName}' not found");
                return false;
            }
            // Packs the point the way LVM_SETITEMPOSITION expects: y in the high word, x in the
            // low 16 bits. For x = 100 and y = 200 this gives (200 << 16) | 100 = 13107300. A
            // negative x is cut to its low 16 bits by the mask.
            IntPtr position = (IntPtr)((y << 16) | (x & 0xFFFF));
            // The message returns nonzero on success, so a zero result is reported as not moved.
            bool moved = SendMessage(listView, LVM_SETITEMPOSITION, (IntPtr)index, position) != IntPtr.Zero;
            logger?.AddEvent(MiscUtils.GetCodePath(), $"Desktop icon '{iconName}' moved to {x},{y}: {moved}");
            return moved;
        }

        /// <summary>
        /// As SetDesktopIconPosition, retried for a while: a shortcut just saved takes a moment to
        /// appear on the desktop.
        /// </summary>
        public static bool SetDesktopIconPositionLoop(string iconName, int x, int y, ILogger logger = null)
        {
            for (int attempt = 0; attempt < PositionLoopAttempts; attempt++)
            {
                // Returns at the first success. A failed attempt, whether the icon or the list
                // view was missing, waits PositionLoopDelay and tries again. It also sleeps once
                // more after the last miss.
                if (SetDesktopIconPosition(iconName, x, y, logger)) return true;
                Thread.Sleep(PositionLoopDelay);
            }
            return false;
        }

        private static IntPtr GetDesktopListView(ILogger logger)
        {
            // The desktop view is a child of Progman, or of a WorkerW window once a wallpaper
            // slideshow has started.
            IntPtr defView = FindWindowEx(FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
            // This loop runs only when Progman had no view. Each FindWindowEx call continues after
            // the previous top-level WorkerW, until one of them holds SHELLDLL_DefView or none are
            // left.
            for (IntPtr worker = IntPtr.Zero; defView == IntPtr.Zero;)
            {
                worker = FindWindowEx(IntPtr.Zero, worker, "WorkerW", null);
                if (worker == IntPtr.Zero) break;
                defView = FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
            }
            IntPtr listView = defView == IntPtr.Zero ? IntPtr.Zero : FindWindowEx(defView, IntPtr.Zero, "SysListView32", null);
            if (listView == IntPtr.Zero) logger?.AddWarning(MiscUtils.GetCodePath(), "Desktop list view not found");
            return listView;
        }

        /// <summary>
        /// LVM_FINDITEM by label. The list view belongs to the shell's process, so the LVFINDINFO
        /// and its string are written into that process's memory.
        /// </summary>
        private static int FindItem(IntPtr listView, string label, ILogger logger)
        {
            uint processId;
            GetWindowThreadProcessId(listView, out processId);
            // Opening the shell process can fail for lack of rights. That failure is reported to
            // the caller as -1, which it treats as not found.
            IntPtr process = OpenProcess(PROCESS_VM_ACCESS, false, processId);
            if (process == IntPtr.Zero)
            {
                logger?.AddWarning(MiscUtils.GetCodePath(), $"Cannot open the shell process: {Marshal.GetLastWin32Error()}");
                return -1;
            }
            // LVFINDINFOW: flags, psz, lParam, pt, vkDirection, laid out for this process's pointer size.
            int infoSize = IntPtr.Size == 8 ? 40 : 24;
            // The label is sent as UTF-16 with its terminator, placed directly after the record.
            // On 64-bit the record takes 40 bytes: flags, 4 bytes of padding, psz, lParam, the
            // point, vkDirection and 4 more bytes of padding. On 32-bit it takes 24.
            byte[] text = Encoding.Unicode.GetBytes(label + "\0");
            var size = (UIntPtr)(uint)(infoSize + text.Length);
            IntPtr remote = VirtualAllocEx(process, IntPtr.Zero, size, MEM_COMMIT_RESERVE, PAGE_READWRITE);
            try
            {
                // Returning inside the try still runs the finally, so the process handle is
                // closed.
                if (remote == IntPtr.Zero) return -1;
                var buffer = new byte[infoSize + text.Length];
                BitConverter.GetBytes(LVFI_STRING).CopyTo(buffer, 0);
                // psz must hold the text's address as the shell process sees it, remote +
                // infoSize, not a local address. It goes at offset IntPtr.Size: 8 after the
                // padding on 64-bit, 4 on 32-bit. lParam, pt and vkDirection stay zero.
                long textAddress = remote.ToInt64() + infoSize;
                (IntPtr.Size == 8 ? BitConverter.GetBytes(textAddress) : BitConverter.GetBytes((int)textAddress)).CopyTo(buffer, IntPtr.Size);
                text.CopyTo(buffer, infoSize);
                UIntPtr written;
                if (!WriteProcessMemory(process, remote, buffer, size, out written)) return -1;
                // wParam -1 searches from the first item. The result is the matching index, or -1,
                // which SetDesktopIconPosition treats as not found. SendMessage waits for the
                // reply, so the remote buffer is still valid while the list view reads it.
                return SendMessage(listView, LVM_FINDITEMW, (IntPtr)(-1), remote).ToInt32();
            }
            finally
            {
                // The remote block is freed before the handle it was allocated through is closed.
                // MEM_RELEASE with size zero releases the whole allocation.
                if (remote != IntPtr.Zero) VirtualFreeEx(process, remote, UIntPtr.Zero, MEM_RELEASE);
                CloseHandle(process);
            }
        }
    }
}
