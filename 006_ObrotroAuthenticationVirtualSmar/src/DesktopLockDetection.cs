/*
 * Reports session lock, unlock, remote connect and remote disconnect events to a callback, and can
 * disconnect a session through a native library. Start stores the callback and starts a background
 * STA thread. That thread creates a hidden message window, registers it for WTS notifications on
 * this session, and pumps messages until Stop calls Application.Exit. WinProc runs on that thread,
 * drops consecutive repeats of the same notification, and maps four notification codes to
 * SessionEvent. DisconnectSession is independent of the window: it finds Wfapi64.dll or Wfapi.dll
 * in the install folders named in the registry and calls WFDisconnectSession.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Threading;

namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    public class DesktopLockDetection
    {
        /// <summary>
        /// Assigned in Start before the thread begins, and invoked only from WinProc on the window
        /// thread.
        /// </summary>
        private SessionChangeDelegate _callback;

        public delegate void SessionChangeDelegate(uint sessionId, SessionEvent sessionEvent);

        /// <summary>
        /// These values are this class's own event numbers, not the WTS notification codes that
        /// WinProc receives.
        /// </summary>
        public enum SessionEvent
        {
            Unlock = 0,
            Lock = 1,
            Connect = 2,
            Disconnect = 3
        };

        /// <summary>
        /// Static, so it is shared by every instance. It starts at 0, which WinProc never receives
        /// from the documented codes, so the first notification is always handled.
        /// </summary>
        private static UInt64 _previousMessageParam = 0;

        private const string InstallHiveLocation = @"Software\Obrotro\Install\HDX";
        private const string InstallHiveLocation32 = @"Software\Wow6432Node\Obrotro\Install\HDX";
        private const string InstallValue = "BinFolder";

        /// <summary>
        /// Hook for the hidden window. It always reports handled = false and returns zero, so
        /// default window processing still runs. Exceptions, including those thrown by the
        /// callback, are logged and swallowed so the message loop keeps running.
        /// </summary>
        IntPtr WinProc(IntPtr hwnd, Int32 message, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            try
            {
                if (message == NativeMethods.WM_WTSSESSION_CHANGE)
                {
                    // The same notification may be delivered more than once in a row, so a
                    // wParam equal to the previous one is ignored. The documented values are 1 through to 8.
                    UInt64 messageParam = (UInt64)wParam;
                    if (messageParam != _previousMessageParam)
                    {
                        // Every code, even one with no case below, becomes the new previous value.
                        // So lock, lock fires once, but lock, logon, lock fires twice.
                        _previousMessageParam = messageParam;

                        Logging.TraceInformation("DesktopLockDetection::WinProc() received WM_WTSSESSION_CHANGE messageParam {0}",messageParam);

                        UInt64 ulParam = (UInt64)lParam;
                        // The session id is the low 32 bits of lParam.
                        uint sessionId = (uint)ulParam;

                        switch (messageParam)
                        {
                            case NativeMethods.WTS_SESSION_UNLOCK:
                                _callback(sessionId, SessionEvent.Unlock);
                                break;
                            case NativeMethods.WTS_REMOTE_CONNECT:
                                _callback(sessionId, SessionEvent.Connect);
                                break;
                            case NativeMethods.WTS_SESSION_LOCK:
                                _callback(sessionId, SessionEvent.Lock);
                                break;
                            case NativeMethods.WTS_REMOTE_DISCONNECT:
                                _callback(sessionId, SessionEvent.Disconnect);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.TraceError("DesktopLockDetection::WinProc() exception [{0}{1}]", e.Message, e.StackTrace);
            }
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// The window has no style bits, so it is never shown. Application.Run blocks until
        /// Application.Exit, and leaving the using block then destroys the window.
        /// </summary>
        private void WindowEventLoop()
        {
            try
            {
                Logging.TraceInformation("DesktopLockDetection::WindowEventLoop() registering for session events");

                var parameters = new HwndSourceParameters("Obrotro.Authentication.VirtualSmartcard.Agent")
                {
                    HwndSourceHook = WinProc,
                    WindowStyle = 0
                };

                using (var source = new HwndSource(parameters))
                {
                    // NOTIFY_FOR_THIS_SESSION limits notifications to the session the agent runs
                    // in.
                    NativeMethods.WTSRegisterSessionNotification(source.Handle, NativeMethods.NOTIFY_FOR_THIS_SESSION);
                    Application.Run();
                    Logging.TraceInformation("DesktopLockDetection::WindowEventLoop() exiting");
                }
            }
            catch (Exception e)
            {
                Logging.TraceError("DesktopLockDetection::WindowEventLoop() exception [{0}{1}]", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// HwndSource requires an STA thread, and making it a background thread lets the process
        /// exit without calling Stop first.
        /// </summary>
        public void Start(SessionChangeDelegate callback)
        {
            this._callback = callback;
            var thread = new Thread(WindowEventLoop)
            {
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void Stop()
        {
            // Application.Exit tells all message loops in the process to end, which lets
            // WindowEventLoop return.
            Application.Exit();
        }

        /// <summary>
        /// Returns true only when WFDisconnectSession returns 1. It returns false when neither
        /// library or the export can be found. Registry errors are swallowed and leave the folder
        /// unset.
        /// </summary>
        public bool DisconnectSession(uint sessionId)
        {
            IntPtr pLibrary = IntPtr.Zero;
            Logging.TraceInformation("DesktopLockDetection::DisconnectSession called [SessionId: {0}]", sessionId);

            try
            {
                string hx32BinFolder = null;
                string hx64BinFolder = null;
                try
                {
                    using (var k = Registry.LocalMachine.OpenSubKey(InstallHiveLocation))
                    {
                        if (k != null)
                        {
                            hx64BinFolder = (String)k.GetValue(InstallValue);
                        }
                    }
                    using (var k = Registry.LocalMachine.OpenSubKey(InstallHiveLocation32))
                    {
                        if (k != null)
                        {
                            hx32BinFolder = (String)k.GetValue(InstallValue);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Tries each file name in turn, first in the 64-bit install folder and then in the
                // 32-bit one. The order is Wfapi64.dll in the 64-bit folder, Wfapi64.dll in the
                // 32-bit folder, Wfapi.dll in the 64-bit folder, then Wfapi.dll in the 32-bit
                // folder, and the first successful load wins.
                foreach(string wfapiPath in _wfapiPaths)
                {
                    if (hx64BinFolder != null)
                    {
                        pLibrary = NativeMethods.LoadLibraryEx(hx64BinFolder + wfapiPath, IntPtr.Zero, 0);
                        if (pLibrary != IntPtr.Zero)
                        {
                            break;
                        }
                    }
                    if (hx32BinFolder != null)
                    {
                        pLibrary = NativeMethods.LoadLibraryEx(hx32BinFolder + wfapiPath, IntPtr.Zero, 0);
                        if (pLibrary != IntPtr.Zero)
                        {
                            break;
                        }
                    }
                }

                if (pLibrary == IntPtr.Zero)
                {
                    Logging.TraceError("DesktopLockDetection::DisconnectSession Could not find wfapi.dll");
                    return false;
                }
                IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pLibrary, "WFDisconnectSession");
                if (pAddressOfFunctionToCall == IntPtr.Zero)
                {
                    Logging.TraceError("DesktopLockDetection::DisconnectSession Could not find wfapi.dll::WFDisconnectSession");
                    return false;
                }

                // Binds the export to WfDisconnectSessionDelegate, so the native signature must
                // match that delegate.
                var wfDisconnectSession = (NativeMethods.WfDisconnectSessionDelegate)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(NativeMethods.WfDisconnectSessionDelegate));
                // Called with a zero handle, the target session id and 0 as its arguments.
                var result = wfDisconnectSession(IntPtr.Zero, sessionId, 0);
                Logging.TraceInformation("DesktopLockDetection::DisconnectSession WFDisconnectSessionCall returned {0}", result);
                return result == 1;
            }
            finally
            {
                // only closing the module if it is loaded.
                if (pLibrary != IntPtr.Zero)
                {
                    NativeMethods.FreeLibrary(pLibrary);
                }
            }
        }

        /// <summary>
        /// Order matters: the 64-bit library name is tried before the plain one, and each starts
        /// with a backslash because it is appended directly to the folder path.
        /// </summary>
        readonly string[] _wfapiPaths = new string[] {  @"\Wfapi64.dll" , @"\Wfapi.dll" };
    }
}
