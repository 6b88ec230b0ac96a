/*
 * Closes processes gracefully by posting a close message to their main windows rather than killing
 * them. Main reads the switches held in CmdLine and sends control down the by-name or by-id path,
 * and both paths end in CloseOpenProcess. Each failure increments the shared static ExitCode, and
 * Main's finally block copies that count into Environment.ExitCode.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Utils.CmdLineHelper;

namespace ProcessExitUtility
{
    public class ProgramActions
    {
        #region DLLImports

        /// <summary>
        /// Window message number for WM_CLOSE, which asks a window to close as if its close button
        /// were clicked.
        /// </summary>
        private const uint WmClose = 0x0010;

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        #endregion

        public Arguments CmdLine { get; set; }

        /// <summary>
        /// Failure counter shared by all the static helpers, where zero means success. For example,
        /// a name lookup that finds no matching process leaves it at 1.
        /// </summary>
        private static int ExitCode { get; set; }

        public void Main()
        {
            try
            {
                // Switches are tested in a fixed order, so Help wins over ProcessName, which wins
                // over ProcessID, and only the first one present runs.
                if (!string.IsNullOrEmpty(CmdLine["Help"]))
                {
                    ShowHelp();
                    return;
                }

                if (!string.IsNullOrEmpty(CmdLine["ProcessName"]))
                {
                    CloseSpecificProcessByName(CmdLine["ProcessName"]);
                    return;
                }

                if (!string.IsNullOrEmpty(CmdLine["ProcessID"]))
                {
                    CloseSpecificProcessById(CmdLine["ProcessID"]);
                    return;
                }
                
                ShowHelp();
                
                return;

            }
            catch (Exception)
            {
                // Reached only by exceptions that the helpers do not catch themselves.
                ExitCode++;
            }
            finally
            {
                Environment.ExitCode = ExitCode;
            }
        }

        public static void ShowHelp()
        {
            Console.WriteLine("ProcessExitUtility.exe [ Switch ]");
            Console.WriteLine("");
            Console.WriteLine("Available Switches :{0}{0}-Help{0}-ProcessName:[pname]{0}-ProcessID:[pid]",
                Environment.NewLine);
        }

        private static void CloseSpecificProcessByName(string pName)
        {
            try
            {
                var currentSessionId = RdsHelper.GetCurrentRdsSessionId();
                // Keeps only matches whose SessionId equals the current session, so same-named
                // processes in other sessions are left alone.
                var processes = Process.GetProcessesByName(pName).Where(proc => proc.SessionId == currentSessionId).ToList();
                
                if (processes.Count == 0)
                {
                    Console.WriteLine("");
                    Console.WriteLine("No {0} process found in the session : Exiting", pName);
                    Console.WriteLine("");
                    ExitCode++;
                    return;
                }
                
                foreach (Process process in processes)
                {
                    CloseOpenProcess(process);
                }

            }
            catch (Exception ex)
            {
                ExitCode++;
                Console.WriteLine("Exception : " + ex.Message);

            }
        }

        private static void CloseOpenProcess(Process process)
        {
            Console.WriteLine("");
            Console.WriteLine("Sending Closing Message to : " + process.ProcessName);
            Console.WriteLine("");

            try
            {
                // PostMessage returns without waiting for the target to close, and the window may
                // prompt or refuse, so the process is not confirmed to have exited.
                PostMessage(process.MainWindowHandle, WmClose, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                ExitCode++;
                Console.WriteLine("Exception : " + ex.Message);
            }
        }

        private static void CloseSpecificProcessById(string pId)
        {
            try
            {
                // A non-numeric id makes int.Parse throw, and an id with no running process makes
                // GetProcessById throw. Both are caught below and counted, so -ProcessID:abc ends
                // with exit code 1.
                Process pr = Process.GetProcessById(int.Parse(pId));

                CloseOpenProcess(pr);

            }
            catch (Exception ex)
            {
                ExitCode++;
                Console.WriteLine("Exception : " + ex.Message);
            }
        }
    }
}
