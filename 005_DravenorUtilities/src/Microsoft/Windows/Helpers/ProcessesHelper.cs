/*
 * Starts external programs through System.Diagnostics.Process in several ways: fire-and-forget or
 * blocking, with stdout captured, with one line fed to stdin, or with the exit code returned as a
 * bool or an int. Each call builds its own Process, maps the hidden flag to both WindowStyle and
 * CreateNoWindow, starts the program and closes the handle, so no state is shared between calls.
 * StartExtProcess and LaunchExtProcess let failures reach the caller. The other methods catch
 * every exception and turn it into a default result: "" for output, and false or 1 for exit codes.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    public static class ProcessesHelper
    {
        /// <summary>
        /// Blocks only when WaitForExit is true; otherwise it returns right after Start. Close
        /// releases this object's resources but leaves the started program running. Exceptions from
        /// Start reach the caller, because there is no try.
        /// </summary>
        public static void StartExtProcess(string process, string ProcessArgs, bool WaitForExit, bool hidden)
        {
            Process p = new Process();
            p.StartInfo.FileName = process;
            p.StartInfo.Arguments = ProcessArgs;
            if (hidden)
            {
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
            }
            else if (!hidden)
            {
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p.StartInfo.CreateNoWindow = false;
            }
            p.Start();
            if (WaitForExit)
            {
                p.WaitForExit();
            }
            p.Close();
        }
        
        /// <summary>
        /// Writes Input plus a newline to stdin and returns everything stdout held. Stderr is
        /// redirected and drained but not returned. Any exception, including a failed start, yields an empty
        /// string, so "" can mean failure or a program that printed nothing.
        /// </summary>
        public static string StartExtProcessWithInputAndGetOutput(string process, string ProcessArgs, bool hidden, string Input)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = process;
                p.StartInfo.Arguments = ProcessArgs;
                // Redirecting any stream requires UseShellExecute to be false, so the file name
                // must be an executable and not a document opened by association.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                if (hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                }
                else if (!hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    p.StartInfo.CreateNoWindow = false;
                }
                p.Start();
                StreamWriter writer = p.StandardInput;
                StreamReader reader = p.StandardOutput;
                StreamReader errorReader = p.StandardError;
                // Stderr is drained in the background so a child that fills the stderr pipe cannot
                // stall while this thread waits on stdout. The task's result is never read.
                var errorRead = errorReader.ReadToEndAsync();
                // The trailing newline lets programs that read a whole line get the answer. Stdin
                // is closed after this write.
                writer.Write(Input + Environment.NewLine);
                writer.Close();
                // Stdout is read to its end before WaitForExit so the child never blocks on a full
                // stdout pipe. ReadToEnd returns once the child closes its stdout.
                string Output = reader.ReadToEnd();
                p.WaitForExit();
                p.Close();
                reader.Close();
                return Output;
            }
            catch (Exception ex)
            {
                return String.Empty;
            }
        }
        
        /// <summary>
        /// Same flow as StartExtProcessWithInputAndGetOutput, except that stdin is not redirected
        /// and nothing is written to it. Any exception, including a missing executable, yields "".
        /// </summary>
        public static string StartExtProcessAndGetOutput(string process, string ProcessArgs, bool hidden)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = process;
                p.StartInfo.Arguments = ProcessArgs;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                if (hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                }
                else if (!hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    p.StartInfo.CreateNoWindow = false;
                }
                p.Start();
                StreamReader reader = p.StandardOutput;
                StreamReader errorReader = p.StandardError;
                var errorRead = errorReader.ReadToEndAsync();
                string Output = reader.ReadToEnd();
                p.WaitForExit();
                p.Close();
                reader.Close();
                return Output;
            }
            catch (Exception ex)
            {
                return String.Empty;
            }
        }
        
        /// <summary>
        /// Waits with no time limit. It maps exit code 0 to true, and any other code or any
        /// exception, such as a missing file, to false.
        /// </summary>
        public static bool BoolStartExtProcessAndGetReturnCode(string process, string ProcessArgs, bool hidden)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = process;
                p.StartInfo.Arguments = ProcessArgs;
                if (hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                }
                else if (!hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    p.StartInfo.CreateNoWindow = false;
                }
                p.Start();
                p.WaitForExit();
                int exitcode = p.ExitCode;
                if (p != null)
                {
                    p.Close();
                }
                if (exitcode == 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Returns the child's exit code after a wait with no time limit. A failed start also
        /// yields 1, so 1 cannot tell a launch failure from a program that exited with 1.
        /// </summary>
        public static int StartExtProcessAndGetReturnCode(string process, string ProcessArgs, bool hidden)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = process;
                p.StartInfo.Arguments = ProcessArgs;
                if (hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                }
                else if (!hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    p.StartInfo.CreateNoWindow = false;
                }
                p.Start();
                p.WaitForExit();
                int exitcode = p.ExitCode;
                if (p != null)
                {
                    p.Close();
                }
                return exitcode;
            }
            catch (Exception ex)
            {
                return 1;
            }
        }
        
        /// <summary>
        /// Timeout is in milliseconds, and -1 waits without limit. If the child is still running
        /// when the timeout elapses, reading ExitCode throws and the catch returns 1; the child
        /// keeps running after Close.
        /// </summary>
        public static int StartExtProcessWithTimeOutAndGetReturnCode(string process, string ProcessArgs, bool hidden, int Timeout)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = process;
                p.StartInfo.Arguments = ProcessArgs;
                if (hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                }
                else if (!hidden)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    p.StartInfo.CreateNoWindow = false;
                }
                p.Start();
                p.WaitForExit(Timeout);
                int exitcode = p.ExitCode;
                if (p != null)
                {
                    p.Close();
                }
                return exitcode;
            }
            catch (Exception ex)
            {
                return 1;
            }
        }
        
        /// <summary>
        /// Starts through the shell, so AppFileName can also be a file opened by its associated
        /// program. It never waits: the using block only disposes the returned Process object,
        /// which may be null when no new process is started. Empty arguments and an empty working
        /// directory are left unset. The catch rethrows, so every failure reaches the caller.
        /// </summary>
        public static void LaunchExtProcess(string AppFileName, string AppArgs, string AppWorkDir, bool Hidden)
        {
            var startInfo = new ProcessStartInfo();
            // CreateNoWindow has no effect when UseShellExecute is true, so visibility depends on
            // WindowStyle alone.
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = true;
            startInfo.FileName = AppFileName;
            if (Hidden)
            {
                if ((Hidden == true))
                {
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
            }
            else
            {
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
            }
            if ((!(String.IsNullOrEmpty(AppArgs))))
            {
                startInfo.Arguments = AppArgs;
            }
            if ((!(String.IsNullOrEmpty(AppWorkDir))))
            {
                startInfo.WorkingDirectory = AppWorkDir;
            }
            // start the process
            try
            {
                using (Process.Start(startInfo))
                {
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
