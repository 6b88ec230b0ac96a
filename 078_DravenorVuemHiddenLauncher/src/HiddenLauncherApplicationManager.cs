/*
 * Starts the program named by the first real command-line argument with a hidden window, passes
 * the remaining arguments on re-quoted, then exits. All of it runs in the private constructor when
 * the static singleton is first touched, and any failure to start is swallowed.
 */
using System;
using System.Diagnostics;
using System.Text;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.HiddenLauncher
{
    public sealed class HiddenLauncherApplicationManager : IDisposable
    {

        private static readonly HiddenLauncherApplicationManager HiddenLauncherStarter = new HiddenLauncherApplicationManager();
        private bool _isDisposing;

        public static HiddenLauncherApplicationManager GetHiddenLauncherApplicationManagerObject() { return HiddenLauncherStarter;}

        private HiddenLauncherApplicationManager()
        {
            try
            {
                var objCommandLineArgs = Environment.GetCommandLineArgs();
                var strArgs = string.Empty;
                // Index 0 is the launcher's own path, so fewer than two entries means there is no
                // target; the finally block still exits.
                if (objCommandLineArgs.Length < 2) 
                    return;
                for (var i = 2; i < objCommandLineArgs.Length; i++ )
                {
                    // Arguments from index 2 are rejoined with spaces, each quoted where needed so
                    // that it reaches the target whole.
                    strArgs += QuoteArgument(objCommandLineArgs[i]) + MiscUtils.Space(1);
                }
                if(!string.IsNullOrEmpty(strArgs))
                {
                    strArgs = MiscUtils.Left(strArgs, strArgs.Length - 1);
                }

                using (var objProcess = new Process())
                {
                    objProcess.StartInfo.FileName = objCommandLineArgs[1];
                    if (!string.IsNullOrEmpty(strArgs))
                    {
                        objProcess.StartInfo.Arguments = strArgs;
                    }
                    objProcess.StartInfo.CreateNoWindow = true;
                    objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    objProcess.StartInfo.UseShellExecute = true;
                    objProcess.Start();
                }
            }
            catch(Exception)
            {
                //do nothing
            }
            finally
            {
                // Runs on every path, including the early return and a failed start, so the
                // launcher always ends with exit code 0.
                Environment.Exit(0);
            }
        }

        private static string QuoteArgument(string arg)
        {
            // Non-empty arguments without spaces, tabs or quotes pass unchanged; an empty one
            // becomes "" so it is not lost.
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;
            var sb = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in arg)
            {
                if (c == '\\') { backslashes++; continue; }
                // Backslashes act as escapes only before a quote, so there each is doubled and one
                // more escapes the quote; elsewhere they are copied as counted.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so they cannot escape the closing quote, e.g. my
            // dir\ becomes "my dir\\".
            sb.Append('\\', backslashes * 2).Append('"');
            return sb.ToString();
        }

        public void Dispose()
        {
            if (!_isDisposing)
            {
                _isDisposing = true;
            }
        }
    }
}
