/*
 * Starts the indicator for the session of the process whose id is the first argument. It waits
 * until the taskbar notification area exists, applies the user's display language, then runs
 * GfxStatusIndicatorForm. The session id is stored in a static field that other code reads later,
 * such as the hot-key policy and language lookups, so it must be set before they run.
 */
using GfxStatusIndicator.CdfModules;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    static class Program
    {
        /// <summary>
        /// Session of the process named on the command line; 0 is treated as failure below.
        /// </summary>
        public static int               sessionID;
        public static Process ctxgfxProcess;
        private static CCtxExceptionHandlerLibrary ctxEHLib = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("Program::Main : Entry");
            // A missing or one-character argument skips straight to the exit trace, and a
            // non-numeric argument makes Int32.Parse throw.
            if (args.Length > 0 && args[0].Length > 1)
            {
                int ctxgfxpid = Int32.Parse(args[0]);
                ctxgfxProcess = Process.GetProcessById(ctxgfxpid);
                sessionID = ctxgfxProcess.SessionId;

                ctxEHLib = new CCtxExceptionHandlerLibrary();

                if (sessionID == 0)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("Failed to get session ID.");
                }
                else
                {
                    DllImportHelper dllImportHelper = new DllImportHelper();
                    NotifyArea notifyArea = new NotifyArea(dllImportHelper);
                    IntPtr homeHandle = notifyArea.GetNotifyAreaTrayHandle();
                    // The event name includes the session, so a stop request reaches only this
                    // session's indicator; OpenExisting throws if the event does not exist yet.
                    string eventName = string.Format("Global\\CTX_PICA_STOP_LLINDICATOR_{0}", sessionID);
                    EventWaitHandle stopEvent = EventWaitHandle.OpenExisting(eventName);

                    // Polls for the tray handle every two seconds, using the wait on the stop
                    // event as the sleep, so a stop signal during the wait ends the program.
                    while (homeHandle == IntPtr.Zero)
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceMsg("Sleeping for 2seconds. Waiting for notification area handle");
                        if (stopEvent.WaitOne(2000))
                        {
                            GfxStatusIndicatorTracer.Cdf.TraceMsg("Stop event called. Exit application.");
                            stopEvent.Dispose();
                            return;
                        }
                        homeHandle = notifyArea.GetNotifyAreaTrayHandle();
                    }

                    string uiLanguage = GetUserPreferredLanguage();
                    if (uiLanguage == null)
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceErr("Failed to get Preferred language string. Setting to en-US");
                        uiLanguage = "en-US";
                    }

                    // An unknown locale name is traced and leaves the current UI culture
                    // unchanged.
                    try
                    {
                        System.Globalization.CultureInfo.CurrentUICulture =
                                new System.Globalization.CultureInfo(uiLanguage, false);
                    }
                    catch (System.Globalization.CultureNotFoundException e)
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceErr(e.Message, e.StackTrace);
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new GfxStatusIndicatorForm());
                }
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("Program::Main : Exit");
        }

        /// <summary>
        /// Reads LocaleName from the session user's SID key under HKEY_USERS, Control
        /// Panel\International. Returns null when the subkey is absent or any step throws, and Main
        /// then uses en-US.
        /// </summary>
        private static string GetUserPreferredLanguage()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("Program::GetUserPreferredLanguage : Entry");
            string defaultLanguage = null;
            try
            {
                Obrotro.Ica.SessionParametersAccessors sessionParameter = new Obrotro.Ica.SessionParametersAccessors(Program.sessionID);
                string sid = sessionParameter.UserSid.ToString() + "\\Control Panel\\International\\";
                Microsoft.Win32.RegistryKey acctHive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users,
                     Microsoft.Win32.RegistryView.Default);
                Microsoft.Win32.RegistryKey subLoc = acctHive.OpenSubKey(sid);
                if (subLoc != null)
                {
                    defaultLanguage = (string)subLoc.GetValue("LocaleName");
                }
            }
            catch (Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("Program::GetUserPreferredLanguage::Exception occurred open subkey {0}",
                    ex.ToString());
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("Program::GetUserPreferredLanguage : Exit");
            return defaultLanguage;
        }
    }
}
