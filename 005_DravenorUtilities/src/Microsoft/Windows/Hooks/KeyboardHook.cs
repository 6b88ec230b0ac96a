/*
 * Installs a low-level keyboard hook that swallows Windows key presses and Ctrl+Esc, and Alt+Tab
 * when that option is set, while passing every other key on to the next hook. Set installs the
 * hook once; later calls only update the Alt+Tab option. Release or Dispose removes it. hookedLock
 * guards the hooked flag so installing and removing do not race. The delegate stored in kbh lives
 * as long as this object, which keeps the native callback pointer valid while the hook is
 * installed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Hooks
{
    public class KeyboardHook : System.IDisposable
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;

        private IntPtr hhook = System.IntPtr.Zero;
        /// <summary>
        /// Written under the lock but read by the callback without it.
        /// </summary>
        private bool bLockAltTab = false;

        private bool hooked = false;
        private readonly object hookedLock = new object();

        private HookProcedure kbh;

        public KeyboardHook()
        {
            this.kbh = new HookProcedure(this.KeyboardHookCallback);
        }


        public void Dispose()
        {
            this.Release();
        }

        public void Release()
        {
            lock (hookedLock)
            {
                if (!hooked)
                    return;

                this.ReleaseInternal();
            }
        }

        public void Set(bool lockAltTab)
        {
            lock (hookedLock)
            {
                bLockAltTab = lockAltTab;

                if (hooked)
                    return;
                this.HookInternal();
            }
        }


        private void ReleaseInternal()
        {
            // The result of unhooking is ignored; the flag is cleared either way, so Set can
            // install the hook again.
            NativeMethods.UnhookWindowsHookEx(hhook);
            hooked = false;
        }

        private void HookInternal()
        {
            using (var curProcess = Process.GetCurrentProcess())
            using (var curModule = curProcess.MainModule)
            {
                // Gets a module handle for this process's main module to pass to SetWindowsHookEx.
                // Thread id 0 makes the hook apply to all threads on the desktop.
                var moduleHandle = NativeMethods.LoadLibrary(curModule.ModuleName);
                hhook = NativeMethods.SetWindowsHookEx(
                    HookType.WH_KEYBOARD_LL,
                    kbh,
                    moduleHandle,
                    0);
                hooked = true;
            }
        }



        /// <summary>
        /// Only calls with nCode of 0 or more are inspected; negative codes go straight to the next
        /// hook.
        /// </summary>
        private IntPtr KeyboardHookCallback(
            int nCode, IntPtr wParam, IntPtr lParam)
        {
            var kbData = (KBDLLHOOKSTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(
                lParam, typeof(KBDLLHOOKSTRUCT));

            if (!IsIgnored(nCode))
                return NativeMethods.CallNextHookEx(hhook, nCode, wParam, lParam);

            //winkey
            var ignore = true;
            // nCode must be 0 and the message must be a key-down, so Win key releases still pass
            // through.
            if (IsNormalKeyDown(nCode) &&
                IsNormalKeyDown(wParam) &&
                IsWin(kbData))
            {
                ignore = false;
            }

            //ctrl + esc
            if (IsCtrlEscape(kbData))
            {
                ignore = false;
            }

            //ctrl + alt + tab
            if (bLockAltTab && IsCtrlAltTab(kbData))
            {
                ignore = false;
            }

            // Returning a non-zero value stops the key from reaching later hooks and the target
            // window.
            if (!ignore)
                return new IntPtr(-1);

            return NativeMethods.CallNextHookEx(hhook, nCode, wParam, lParam);
        }


        private static bool IsNormalKeyDown(int kbFlags)
        {
            return kbFlags == 0;
        }

        private static bool IsCtrlAltTab(KeyboardHook.KBDLLHOOKSTRUCT kbData)
        {
            return
                kbData.flags == KBDLLHOOKSTRUCTFlags.LLKHF_ALTDOWN &&
                kbData.vkCode == (int)System.Windows.Forms.Keys.Tab;
        }

        private static bool IsCtrlEscape(KeyboardHook.KBDLLHOOKSTRUCT kbData)
        {
            return
                (uint)kbData.flags == 0 &&
                kbData.vkCode == (int)System.Windows.Forms.Keys.Escape &&
                (GetAsyncKeyState((int)System.Windows.Forms.Keys.ControlKey) & 0x8000) != 0;
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        private static bool IsWin(KeyboardHook.KBDLLHOOKSTRUCT kbData)
        {
            return
                kbData.vkCode == (int)System.Windows.Forms.Keys.LWin ||
                kbData.vkCode == (int)System.Windows.Forms.Keys.RWin;
        }

        private static bool IsNormalKeyDown(IntPtr wParam)
        {
            return
                wParam == (IntPtr)WM_KEYDOWN ||
                wParam == (IntPtr)WM_SYSKEYDOWN;
        }

        private static bool IsNormalKeyUp(IntPtr wParam)
        {
            return
                wParam == (IntPtr)WM_KEYUP ||
                wParam == (IntPtr)WM_SYSKEYUP;
        }

        private static bool IsIgnored(int nCode)
        {
            return nCode >= 0;
        }

        #region structs


        /// <summary>
        /// Sequential layout matches the field order of the native structure that PtrToStructure
        /// reads from lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public KBDLLHOOKSTRUCTFlags flags;
            public uint time;
            public System.UIntPtr dwExtraInfo;
        }

        /// <summary>
        /// These bit values are compared with whole flag words in the checks above, so extra bits
        /// prevent a match.
        /// </summary>
        [System.Flags]
        public enum KBDLLHOOKSTRUCTFlags : uint
        {
            LLKHF_EXTENDED = 0x01,
            LLKHF_INJECTED = 0x00000010,
            LLKHF_ALTDOWN = 0x20,
            LLKHF_UP = 0x80,
        }


        #endregion structs
    }
}
